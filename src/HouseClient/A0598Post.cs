/*
 * Logs into a classified-housing site and posts one listing through its HTML forms, working inside
 * the login and posting flow of HousePostBase. LoginProc fetches the login form and fills in the
 * credentials. It then either asks the user for a captcha, whose reply reaches SubmitLogin through
 * InputImageCodeCallback, or submits straight away. A successful login stores sessionId and
 * userId, which CheckLogin, PostHouseData and UploadPic all send back to the site. PostHouseData
 * opens the member post page, moves on to the sell form, fills its rows by matching label text,
 * uploads up to five images whose returned ids become extra fields, then submits and reports the
 * result. curPage is shared mutable state that each step replaces, so images must be uploaded only
 * after the final listing form has been built.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;

using Openlab.Utils;
using Openlab.Utils.Html;
using HouseCommon.Model;
using HouseCommon.Utils;
using HousePostCommon.Model;

namespace HouseClient
{
    /// <summary>
    /// Site-specific poster; the site's pages are read and written in gb2312, which the constructor
    /// passes to the base class.
    /// </summary>
    public class A0598Post : HousePostBase
    {
        /// <summary>
        /// Form currently being filled; LoginProc, CheckLogin, PostHouseData and UploadPic each
        /// replace or extend it, so it only holds meaning for the step in progress.
        /// </summary>
        private HousePostWebPage curPage;
        private string loginUrl;
        private string sellUrl;
        private string Tag;
        /// <summary>
        /// Both ids stay null until SubmitLogin succeeds; CheckLogin and PostHouseData send them as
        /// they are, so calling those before login posts null values.
        /// </summary>
        private string userId = null;
        private string sessionId = null;
        /// <summary>
        /// Numbers the per-image upload fields starting from 1; PostHouseData resets it for every
        /// listing.
        /// </summary>
        private int imageCount = 0;

        public A0598Post()
            : base(Encoding.GetEncoding("gb2312"))
        {
            loginUrl = "http://m.a0598.com/login/index.asp";
            curPage = null;
            Tag = "A0598Post.";
            sellUrl = "http://m.a0598.com/member/mp2s/msgaddnofee.asp";
            CodeMinLength = 1;
        }

        /// <summary>
        /// Posts the stored ids to the member post page and counts the session as valid only if the
        /// reply contains the new-post marker text; an empty reply counts as logged out.
        /// </summary>
        public override bool CheckLogin()
        {
            curPage = new HousePostWebPage();
            curPage.SetValue("idno", userId);
            curPage.SetValue("sessionid", sessionId);
            curPage.SetValue("uid", userId);
            string html = null;
            PostHelper.PostForm("http://m.a0598.com/member/mp2s/post.asp", curPage, ref html);
            if (string.IsNullOrEmpty(html) || !html.Contains("发布一条新"))
            {
                return false;
            }

            return true;
        }

        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // The handler must be stored before SubmitLogin runs, because SubmitLogin reports the
            // captcha outcome through it and then clears it.
            InputImageCodeCallbackHandler = callback;
            SubmitLogin(imageCode);
        }

        /// <summary>
        /// Starts login: an empty download ends login at once with a network message, otherwise the
        /// login form is filled and submitted now or after captcha entry.
        /// </summary>
        protected override void LoginProc()
        {
            string html = PostHelper.DownloadString(loginUrl);
            if (!string.IsNullOrEmpty(html))
            {
                // Takes the form at index 2 of the login page; if the page gains or loses a form
                // before it, the wrong form is filled.
                string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 2);
                curPage = HousePostWebPage.Create(formHtml);
                curPage.SetValue("ouser", CurrentSiteUser.UserName);
                curPage.SetValue("opass", CurrentSiteUser.Password);
                // The presence of a vcode field is the only test for whether a captcha must be
                // entered first.
                if (curPage.GetFieldByName("vcode") != null)
                {
                    UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    SubmitLogin(string.Empty);
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// 根据网站地址，获取验证码等
        /// </summary>
        /// <returns>Image 图片对象</returns>
        public override Image ReGetImageCode()
        {
            // A random number is appended so each request gets a fresh image rather than a cached
            // one.
            string inputImageUrl = "http://m.a0598.com/vcode_1/getcode.asp?code=" + _ran.Next().ToString();
            return PostHelper.GetImage(inputImageUrl, loginUrl, null);
        }

        public override void ReGetImageCode(Action<Image> callback)
        {
            // Runs synchronously: the callback is invoked with the new image before this method
            // returns.
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Posts the login form; imgCode is empty when no captcha field exists, and then vcode is
        /// left untouched.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("vcode", imgCode);
            }

            string postResult = null;
            string postUrl = "http://m.a0598.com/login/log_toopenwin.asp";
            PostHelper.PostForm(postUrl, curPage, ref postResult);
            if(!string.IsNullOrEmpty(postResult))
            {
                // A reply mentioning "sessionid" is the only sign of success; any other non-empty
                // reply is treated as a login error.
                if (CrawlHelper.ContainsString(postResult, "sessionid"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        // The captcha prompt is told the code was accepted before the ids are read
                        // and the login result is reported.
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    HousePostWebPage webPage = HousePostWebPage.Create(postResult);
                    // The session and user ids are taken from the values of the sessionid and
                    // userid fields in the reply page.
                    sessionId = webPage.GetFieldByName("sessionid").FieldValue;
                    userId = webPage.GetFieldByName("userid").FieldValue;
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    // The site's error text is read from the pstr parameter; when it is missing,
                    // the raw reply is logged and a generic form error is used instead.
                    string err = HouseHelper.Instance.GetValueByParamName(postResult, "pstr", string.Empty);
                    if (string.IsNullOrEmpty(err))
                    {
                        LogManager.Error(Tag + "SubmitLogin:" + postResult);
                        err = StringResource.FormError;
                    }
                    // Captcha errors go back to the captcha prompt with false so the user can
                    // retry, and LoginCallback is not called; every other error closes the prompt
                    // as accepted and ends login as failed.
                    if (err.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, err);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        LoginCallback(false, err);
                    }
                }
            }
            else
            {
                // An empty reply hands control to the base class's DoNext rather than reporting a
                // login result.
                DoNext();
            }
        }

        /// <summary>
        /// Builds and submits one listing for CurrentHouseData; every exit path calls either
        /// ItemPostStop or PostNext.
        /// </summary>
        protected override void PostHouseData()
        {
            // Restarts image field numbering at 1 for this listing.
            imageCount = 0;
            curPage = new HousePostWebPage();
            curPage.SetValue("idno", userId);
            curPage.SetValue("sessionid", sessionId);
            curPage.SetValue("uid", userId);
            string html = null;
            PostHelper.PostForm("http://m.a0598.com/member/mp2s/post.asp", curPage, ref html);
            if (!string.IsNullOrEmpty(html))
            {
                if (html.Contains("发布一条新"))
                {
                    // The post page itself is parsed as a form and posted to the sell URL; html is
                    // overwritten with the sell form page.
                    curPage = HousePostWebPage.Create(html);
                    PostHelper.PostForm(sellUrl, curPage, ref html);
                    // UploadPic derives both its upload address and its referrer from CurUrl, so
                    // it must be set before any image is uploaded.
                    CurUrl = sellUrl;
  
                    if (html.Contains("标题："))
                    {
                        //查找信息表单
                        bool getForm = false;
                        // i walks form indexes from 1, while j caps the search at ten forms; for
                        // example, if the form with id "frm" is third, forms 1, 2 and 3 are parsed
                        // and the loop stops with curPage on form 3.
                        int i = 1;
                        for (int j = 0; j < 10; j++)
                        {
                            string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, i);
                            if (string.IsNullOrEmpty(formHtml))
                            {
                                break;
                            }
                            i++;
                            curPage = HousePostWebPage.Create(formHtml);
                            if (CrawlHelper.EqualsString(curPage.Form.Id, "frm"))
                            {
                                getForm = true;
                                break;
                            }
                        }

                        if (getForm)
                        {
                            // The block "info" plus CurType (for example "info13") is looked up in
                            // the whole page and appended to the form's nodes so its fields travel
                            // with the form.
                            HtmlDocument doc = HtmlDocument.Create(html);
                            string curType = CurType;
                            HtmlElement divInfo = doc.GetElementById("info" + curType);
                            if (divInfo != null)
                            {
                                curPage.Form.Nodes.Add(divInfo);
                            }

                            // The page is rebuilt from the modified form so that its fields are
                            // read again with the appended block included.
                            curPage = new HousePostWebPage(curPage.Form);
                            curPage.SetValue("groupitems", curType);

                            // Rows are recognized by their label text, and only the first matching
                            // branch is applied to each row, so the order of these tests decides
                            // which label wins.
                            foreach (HtmlElement child in curPage.Form.GetElementsByTagName("tr"))
                            {
                                string childInnerText = child.Text;
                                if (childInnerText.Contains("标题："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    // The title is cut to 25 characters before being placed in the
                                    // row's first input.
                                    curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Title, 25));
                                }
                                else if (childInnerText.Contains("梅列区") && childInnerText.Contains("三元区"))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.Wymc, 0);
                                }
                                else if (childInnerText.Contains("房型："))
                                {
                                    List<HtmlElement> selects = child.GetElementsByTagName("select");
                                    HouseType hType = CurrentHouseData.HouseType;
                                    // The four selects are filled in order from the room, office,
                                    // toilet and balcony counts, each matched by its displayed
                                    // text.
                                    curPage.SetSelectByText(selects[0], hType.RoomCount.ToString(), -1);
                                    curPage.SetSelectByText(selects[1], hType.OfficeCount.ToString(), -1);
                                    curPage.SetSelectByText(selects[2], hType.ToiletCount.ToString(), -1);
                                    curPage.SetSelectByText(selects[3], hType.BalconyCount.ToString(), -1);
                                }
                                else if (childInnerText.Contains("装修程度："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    string fitmentType = CurrentHouseData.ShortGanjiFitmentType;
                                    // Maps the fitment short name to the site's radio labels: "简"
                                    // and "中" become "一", "豪" becomes "精", and any other value is
                                    // used unchanged.
                                    switch (fitmentType)
                                    {
                                        case "简":
                                        case "中":
                                            fitmentType = "一";
                                            break;
                                        case "豪":
                                            fitmentType = "精";
                                            break;
                                        default:
                                            break;
                                    }
                                    curPage.SelectRadioByNextText(inputs[0], fitmentType, 0);
                                }
                                else if (childInnerText.Contains("物业类型："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.SubTypeName, 0);
                                }
                                else if (childInnerText.Contains("楼层："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                                }
                                else if (childInnerText.Contains("面积："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                                }
                                else if (childInnerText.Contains("年份："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                                }
                                else if (childInnerText.Contains("售价：") || childInnerText.Contains("租金："))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                                }
                                else if (childInnerText.Contains("有效期"))
                                {
                                    List<HtmlElement> inputs = child.GetElementsByTagName("input");
                                    // Some forms show the validity row without an input, so the
                                    // row is skipped unless one exists; otherwise it is set to 30
                                    // days after the server time in yyyy-MM-dd form.
                                    if (inputs.Count > 0)
                                    {
                                        curPage.SetFieldValue(inputs[0], HouseGlobal.SrvDateTime.AddDays(30).ToString("yyyy-MM-dd"));
                                    }
                                }
                            }

                            curPage.SetValue("hcontent", CurrentHouseData.ContentText);
                            List<HouseImage> imgs = CurrentHouseData.AllImages;
                            // Only the first five images are uploaded; any beyond that are dropped
                            // for this listing.
                            if (imgs.Count > 5)
                            {
                                imgs = imgs.GetRange(0, 5);
                            }

                            foreach (HouseImage img in imgs)
                            {
                                // Each upload adds fields to curPage, so this has to run after the
                                // form is complete and before the final post.
                                UploadPic(img);
                            }

                            string uploadPostUrl = "http://m.a0598.com/member/mp2s/exeadd.asp";
                            PostHelper.PostForm(uploadPostUrl, curPage, ref html);
                            if (!string.IsNullOrEmpty(html))
                            {
                                string err = null;
                                // Success is recognized by a notify_complete_1( ... ); call in the
                                // reply, and the post id is the text up to the first comma, which
                                // is used to build the view URL.
                                if (CrawlHelper.TrySubString(html, "notify_complete_1(", ");", ref err))
                                {
                                    string postId = null;
                                    CrawlHelper.TrySubString(html, "notify_complete_1(", ",", ref postId);
                                    string postUrl = "http://2s.a0598.com/view.asp?idno=" + postId;
                                    ItemPostStop(HousePostStatus.Create(true, postUrl, postId));
                                }
                                else
                                {
                                    LogManager.Error(Tag + "PostHouseData 4:" + html);
                                    // Any other reply is logged and reported with the
                                    // posting-limit message.
                                    PostNext("发布已达上限");
                                }
                            }
                            else
                            {
                                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                            }
                        }
                        else
                        {
                            LogManager.Error(Tag + "PostHouseData 3:" + html);
                            PostNext(StringResource.FormError);
                        }
                    }
                    else
                    {
                        LogManager.Error(Tag + "PostHouseData 2:" + html);
                        PostNext(StringResource.FormError);
                    }
                }
                else
                {
                    string err = HouseHelper.Instance.GetValueByParamName(html, "pstr", string.Empty);
                    if (string.IsNullOrEmpty(err))
                    {
                        LogManager.Error(Tag + "PostHouseData:" + html);
                        err = StringResource.FormError;
                    }
                    PostNext(err);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Opens the upload dialog with the session ids, fills in the title and the image's pixel
        /// size, posts the file, and on success adds the returned entry to curPage.
        /// </summary>
        private void UploadPic(HouseImage img)
        {
            string uploadInitUrl = "http://m.a0598.com/member/editor/winuploadpicwithcallback.asp?userid=" + userId + "&sessionid=" + sessionId;
            string uploadInitHtml = PostHelper.DownloadString(uploadInitUrl);
            HousePostWebPage uploadFormWeb = HousePostWebPage.Create(uploadInitHtml);
            uploadFormWeb.SetValue("imgtitle", img.Title);
            Image imgObj = ImageDeal.GetImageFromFile(img.LocalImage);
            uploadFormWeb.SetValue("fullwidth", imgObj.Width.ToString());
            uploadFormWeb.SetValue("fullheight", imgObj.Height.ToString());
            // The image is loaded only to read its size and is disposed at once so the file is
            // released before upload.
            imgObj.Dispose();

            // Every field from the upload dialog is copied; the capacity of 2 is only the starting
            // size.
            Dictionary<string, string> parameters = new Dictionary<string, string>(2);
            foreach (TextField field in uploadFormWeb.Fields)
            {
                parameters[field.FieldName] = field.FieldValue;
            }

            uploadInitUrl = GetContextUrl(CurUrl, "/member/editor/exeuploadwininner.asp");
            // The file is sent as field "srcfile" with type image/pjpeg to an address resolved
            // against CurUrl, with CurUrl also passed along.
            string uploadHtml = UploadImage(img, parameters, null, uploadInitUrl, CurUrl, "srcfile", "image/pjpeg");
            // The reply is read for subitems[0], the stored image URL, and subitems[4], the entry
            // id; if either is missing, the image is skipped without adding fields or counting it.
            string uploadImgUrl =  HouseHelper.Instance.GetValueByParamName(uploadHtml, "subitems[0]", string.Empty);
            string imgEntryItems =  HouseHelper.Instance.GetValueByParamName(uploadHtml, "subitems[4]", string.Empty);
            if (!string.IsNullOrEmpty(uploadImgUrl) && !string.IsNullOrEmpty(imgEntryItems))
            {
                // Example: a second successful image with entry id 57 adds sfiletitle57, fileurl57
                // and similar fields, plus uploadfileid2 = 57 and uploadfileurl2.
                imageCount++;
                curPage.AddField(new TextField("sfiletitle" + imgEntryItems, img.Title));
                curPage.AddField(new TextField("groupfileid" + imgEntryItems, "undefined"));
                curPage.AddField(new TextField("flagnewfile" + imgEntryItems, "undefined"));
                // imgitems and entryitems_uploadfile are added under the same name for every
                // image, unlike the other fields, which carry a number suffix.
                curPage.AddField(new TextField("imgitems", imgEntryItems));
                curPage.AddField(new TextField("fileurl" + imgEntryItems, uploadImgUrl));
                curPage.AddField(new TextField("entryitems_uploadfile", uploadImgUrl));
                curPage.AddField(new TextField("uploadentryid" + imageCount.ToString(), string.Empty));
                curPage.AddField(new TextField("uploadfileid" + imageCount.ToString(), imgEntryItems));
                curPage.AddField(new TextField("uploadfiletitle" + imageCount.ToString(), img.Title));
                curPage.AddField(new TextField("uploadfileurl" + imageCount.ToString(), uploadImgUrl));
                curPage.AddField(new TextField("uploadfiletype" + imageCount.ToString(), "1"));
            }
        }

        /// <summary>
        /// Chooses the type code used both for groupitems and for the "info" block id. Residential
        /// subtypes (below Office) give "12" for sell data whose RentType is Rent, "14" for other
        /// sell data and "13" for non-sell data. Shop gives "15" for sell and "19" otherwise, and
        /// every other subtype gives "154".
        /// </summary>
        private string CurType
        {
            get
            {
                if (CurrentHouseData.SubType < HouseDataSubType.Office)
                {
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        if(CurrentHouseData.RentData.RentType == RentType.Rent)
                        {
                            return "12";
                        }
                        else
                        {
                            return "14";
                        }
                    }
                    else
                    {
                        return "13";
                    }
                }
                else
                {
                    if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                    {
                        if (CurrentHouseData.DataType == HouseDataType.Sell)
                        {
                            return "15";
                        }
                        else
                        {
                            return "19";
                        }
                    }
                    else
                    {
                        return "154";
                    }
                }
            }
        }
    }
}
