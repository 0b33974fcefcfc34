/*
 * Logs in to a house-listing site, fills and submits its listing form, and deletes posted
 * listings, all through the base class's PostHelper requests and callbacks. Login loads the login
 * form into curPage, fills the credentials, and either submits at once or first asks the user for
 * an image code; InputImageCodeCallback later resumes that same curPage, so LoginProc must run
 * before it. Posting reloads curPage with the listing form and fills each field by matching the
 * label text of every table row. It may upload a thumbnail, then posts the form and reads the new
 * listing's id from the manage page. Deletion posts to a delete URL built from that id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Threading;

using Openlab.Utils.Html;
using Openlab.Utils;

namespace HouseClient
{
    public class House364000Post : HousePostBase
    {
        /// <summary>
        /// Prefix for LogManager entries written by this class, followed by a flag naming the step.
        /// </summary>
        private string Tag = "House364000Post.";
        
        /// <summary>
        /// 当前页面对象
        /// </summary>
        private HousePostWebPage curPage = null;
        /// <summary>
        /// Used both to fetch the login form and as the base for resolving the form's action; it is
        /// fetched again after a successful login.
        /// </summary>
        private string loginUrl = "http://house.364000.com/member/login.php";
        /// <summary>
        /// The add-listing form page; PostHouseData loads it, and CheckLogin probes it for the same
        /// label text that PostHouseData uses to recognise the form.
        /// </summary>
        private string SellUrl = "http://house.364000.com/manage.php?action=add&catid=33";

        /// <summary>
        /// Passes GB2312 to the base class; this class never uses the encoding directly.
        /// </summary>
        public House364000Post(): base(Encoding.GetEncoding("gb2312")) { }

        /// <summary>
        /// Loads the login page into curPage and fills username and password before any submit. An
        /// empty response ends login through LoginCallback with a network message.
        /// </summary>
        protected override void LoginProc()
        {
            var body = PostHelper.DownloadString(loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                curPage = HousePostWebPage.Create(body);
                curPage.SetValue("username",CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                // A checkcodestr field means the site wants an image code: the user is shown a
                // freshly fetched image, and SubmitLogin runs later from InputImageCodeCallback
                // with the typed code.
                if (curPage.GetFieldByName("checkcodestr") != null)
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
        /// Fetches the code image, passing the image URL as its own referer.
        /// </summary>
        public override Image ReGetImageCode()
        {
            var imgUrl = "http://house.364000.com/checkcode.php";
            return PostHelper.GetImage(imgUrl, imgUrl, null);
        }

        /// <summary>
        /// Stores the caller's callback so SubmitLogin can report a successful code entry, then
        /// submits with the typed code.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            SubmitLogin(imageCode);
        }

        /// <summary>
        /// Needs curPage already holding the filled login form from LoginProc. An empty code leaves
        /// checkcodestr untouched, which is the path for forms that have no code field.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("checkcodestr", imgCode);
            }
            string body = null;
            string action = curPage.Form.GetAttributeString("action", string.Empty);
            // The form action is prefixed with '/' before being resolved against loginUrl. The
            // posting action in PostHouseData is resolved without that prefix.
            action = GetContextUrl(loginUrl, "/" + action);
            PostHelper.PostForm(action, curPage, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("登录成功"))
                {
                    // Only the success path invokes and clears the image-code callback; failures
                    // are reported through LoginCallback alone, and the stored handler is left in
                    // place.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty); InputImageCodeCallbackHandler = null;
                    }

                    //调用首页以添加COOKIE
                    PostHelper.DownloadString(loginUrl);
                    LoginCallback(true, string.Empty);//通知登录成功
                }
                else
                {
                    var error = string.Empty;
                    // The failure text is whatever sits inside the first <li> of the response; if
                    // there is none, error stays empty.
                    CrawlHelper.TrySubString(body, "<li>", "</li>", ref error);
                    LoginCallback(false, error);//通知登录失败
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");//通知登录成功失败
            }
        }

        #region 登录验证
        /// <summary>
        /// Hands the sell form URL and the label text "标题" to the base check, the same text
        /// PostHouseData looks for in that page.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(SellUrl, "标题");
        }
        #endregion

        #region 异常信息
        /// <summary>
        /// Turns a failed response into a user message by trying several patterns in order, and
        /// logs the whole body under the flag first. The first &lt;li&gt; text is stripped of a few
        /// exact font and link tags, then it falls back to an alert("...") argument, then a
        /// 'msg':'...' value. If none of these match, a body shorter than 50 characters is returned
        /// as-is; for example, a 12-character reply is shown verbatim, while a 3000-character page
        /// yields StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string message = null;
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "<li>", "</li>", ref message);
            if (!string.IsNullOrEmpty(message))
            {
                message = message.Replace("<font color='red'>", "");
                message = message.Replace("</font>", "");
                message = message.Replace("<a href='/member/upgrade.php'>", "");
                message = message.Replace("</a>", "");
            }
            if (string.IsNullOrEmpty(message))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref message);
            }
            if (string.IsNullOrEmpty(message))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref message);
            }
            if (string.IsNullOrEmpty(message))
            {
                if (body.Length >= 50)
                {
                    message = StringResource.FormError;
                }
                else
                {
                    message = body;
                }
            }
            return message;
        }
        #endregion

        #region 发布
        /// <summary>
        /// Fills and submits one listing from CurrentHouseData and always ends through ItemPostStop
        /// or PostNext. A page without the label text is treated as an error page. This can happen
        /// when the session is not logged in.
        /// </summary>
        protected override void PostHouseData()
        {
            string saveImg = string.Empty;
            Thread.Sleep(300);
            //要发布的表单页面
            CurUrl = SellUrl;
            string body = PostHelper.DownloadString(CurUrl);
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("标题"))
                {
                    //截取出公共Form上传数据
                    string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(formHtml);
                    // Rows are matched by label text, and every branch ends with continue, so only
                    // the first matching label in this order fills a row. Each branch writes only
                    // the first input or select of its row, except the floor row.
                    foreach (var item in curPage.Form.GetElementsByTagName("tr"))
                    {                        
                        string title = item.Text;
                        // Plain, no-break and ideographic spaces are removed so a spaced label
                        // such as "标 题" still matches "标题".
                        title = title.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (title.Contains("类别"))
                        {
                            List<HtmlElement> eleList= item.GetElementsByTagName("select");
                            var val = CurrentHouseData.DataType == HouseDataType.SecondHand ? "出售" : "出租";
                            curPage.SetSelectByText(eleList[0], val, 0);
                            continue;
                        }
                        if (title.Contains("标题"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.Title);
                            continue;
                        }
                        if (title.Contains("缩略图"))
                        {
                            // The thumbnail row's openwinx('...') argument is kept only as a sign
                            // that the form offers a thumbnail; the upload block below checks it
                            // and then replaces it with a fixed upload page URL.
                            CrawlHelper.TrySubString(item.HTML, "openwinx('", "'", ref saveImg);
                            continue;
                        }
                        if (title.Contains("截止时间"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            // Deadline is a week ahead in yyyy-MM-dd; run on the 3rd of a month,
                            // it sets the 10th.
                            curPage.SetFieldValue(eleList[0], DateTime.Now.AddDays(7).ToString("yyyy-MM-dd"));
                            continue;
                        }
                        if (title.Contains("房型几室"))
                        {
                            List<HtmlElement> eleList= item.GetElementsByTagName("select");
                            string val = "";
                            // Room counts 1 to 4 select that digit, 5 or more select "多", and 0 or
                            // negative select "不限"; for example, 3 picks "3" and 6 picks "多".
                            if (CurrentHouseData.HouseType.RoomCount > 0 && CurrentHouseData.HouseType.RoomCount < 5)
                                val = CurrentHouseData.HouseType.RoomCount.ToString();
                            else
                                if (CurrentHouseData.HouseType.RoomCount > 4)
                                    val = "多";
                                else
                                    val = "不限";
                            curPage.SetSelectByText(eleList[0], val, 0);                            
                            continue;
                        }
                        if (title.Contains("房型几厅"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("select");
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.HouseType.OfficeCount.ToString(), 0);
                            continue;
                        }
                        if (title.Contains("房型几卫"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("select");
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.HouseType.ToiletCount.ToString(), 0);
                            continue;
                        }
                        if (title.Contains("房型阳台"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("select");
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.HouseType.BalconyCount.ToString(), 0);
                            continue;
                        }
                        if (title.Contains("所在楼层"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            // The first input takes ProFloor; a second input, when the row has
                            // one, takes FloorNum.
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            if(eleList.Count > 1) curPage.SetFieldValue(eleList[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                            continue;
                        }
                        if (title.Contains("所在区域"))
                        {
                            List<HtmlElement> eleList= item.GetElementsByTagName("input");
                            // Fills the region input with the option value that getWymc finds by
                            // matching names, which costs one extra request per post.
                            curPage.SetFieldValue(eleList[0], getWymc());
                            continue;
                        }
                        if (title.Contains("物业地址"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.Address);
                            continue;
                        }
                        if (title.Contains("建筑面积"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.BuildArea.ToString());
                            continue;
                        }
                        if (title.Contains("使用面积"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.UseArea.ToString());
                            continue;
                        }
                        if (title.Contains("装潢程度"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("select");
                            string fitment = CurrentHouseData.ShortGanjiFitmentType;
                            // Maps the short fitment codes to this site's option texts, for
                            // example "中档" becomes "简装". Any code not listed is passed through
                            // unchanged as the option text.
                            switch (fitment)
                            {
                                case "毛":
                                    fitment = "毛坯";
                                    break;
                                case "简":
                                    fitment = "一般";
                                    break;
                                case "中档":
                                    fitment = "简装";
                                    break;
                                case "精":
                                    fitment = "全装";
                                    break;
                                case "豪":
                                    fitment = "精装";
                                    break;
                            }
                            curPage.SetSelectByText(eleList[0], fitment, 0);
                            continue;
                        }
                        if (title.Contains("房产类型"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("select");
                            curPage.SetSelectByText(eleList[0], CurrentHouseData.SubTypeName, 0);
                            continue;
                        }
                        if (title.Contains("建成时间"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.HouseAge.ToString());
                            continue;
                        }
                        // One row serves both the rent and the sale price, depending on which form
                        // variant the label shows.
                        if (title.Contains("租金") || title.Contains("出售价格"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], CurrentHouseData.Price.ToString());
                            continue;
                        }
                        if (title.Contains("价格单位"))
                        {
                            List<HtmlElement> eleList= item.GetElementsByTagName("select");
                            // Second-hand listings pick the per-unit sale price unit; every other
                            // type picks the monthly rent unit.
                            var val = CurrentHouseData.DataType == HouseDataType.SecondHand ? "万/套" : "元/月";
                            curPage.SetSelectByText(eleList[0], val, 1);                            
                            continue;
                        }
                        if (title.Contains("基础设施"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            // 水 and 电 are added to a copy of the listing's HouseHave list, so the
                            // caller's data stays as it was.
                            List<string> houseHave = new List<string>(CurrentHouseData.RentData.HouseHave) { "水", "电" };
                            curPage.SelectedCheckboxByParentText(eleList[0], houseHave);
                            if (CurrentHouseData.SubType == HouseDataSubType.SingleStore)
                            {
                                curPage.SelectedCheckboxByParentText(eleList[0], CurrentHouseData.OfficeData.BaseService);
                            }
                            else if (CurrentHouseData.SubType == HouseDataSubType.Office)
                            {
                                curPage.SelectedCheckboxByParentText(eleList[0], CurrentHouseData.OfficeData.BaseService);
                            }
                            continue;
                        }
                        if (title.Contains("室内设施"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            // The indoor row gets the listing's HouseHave items without the added
                            // water and electricity.
                            curPage.SelectedCheckboxByParentText(eleList[0], CurrentHouseData.RentData.HouseHave);
                            continue;
                        }
                        if (title.Contains("小区名"))
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0],CurrentHouseData.AreaName);
                            continue;
                        }
                        if (title.Contains("联系人"))//联系人
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            // Contact name and phone come from the poster's properties, and QQ
                            // comes from the global current user, not from the listing.
                            curPage.SetFieldValue(eleList[0], DisplayName);
                            continue;
                        }
                        if (title.Contains("手机/电话"))//手机
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], MobileNo);
                            continue;
                        }
                        if (title.Contains("QQ"))//qq
                        {
                            List<HtmlElement> eleList = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eleList[0], HouseGlobal.CurrentUser.OICQ);
                            continue;
                        }
                    }
                    
                    //要POST的ACTION URL
                    var action = curPage.Form.GetAttributeString("action", string.Empty);
                    action = GetContextUrl(CurUrl, action);

                    //上传缩略图(第一张作为缩略图)
                    var images = CurrentHouseData.AllImages;
                    // The upload runs only when the listing has images and the form showed a
                    // thumbnail row; the first image in AllImages is used.
                    if (images.Count > 0 && !string.IsNullOrEmpty(saveImg))
                    {
                        HouseImage firstImage = images[0];
                        saveImg = GetContextUrl(CurUrl, "upload_field.php?uploadtext=thumb&modelid=18&catid=33&fieldid=632");
                        string thumbBody = PostHelper.DownloadString(saveImg);
                        HousePostWebPage thumbWebPage = HousePostWebPage.Create(thumbBody);
                        // The page's own file field is removed so that its other fields can be
                        // copied as plain parameters; the image is then sent under the name
                        // "thumb" as image/pjpeg.
                        thumbWebPage.Remove("thumb");

                        Dictionary<string, string> param = new Dictionary<string, string>();
                        foreach (var field in thumbWebPage.Fields)
                        {
                            param[field.FieldName] = field.FieldValue;
                        }

                        string thumbAction = thumbWebPage.Form.GetAttributeString("action", string.Empty);
                        thumbAction = GetContextUrl(saveImg, thumbAction);
                        string thumbResultBody = UploadImage(firstImage, param, null, thumbAction, saveImg, "thumb", "image/pjpeg");
                        if (thumbResultBody.Contains("文件上传成功"))
                        {
                            string thumbPath = string.Empty;
                            // The stored path is read from the val("...") call in the upload reply
                            // and placed in the main form's thumb field. A failed upload stops the
                            // post before the form is sent.
                            CrawlHelper.TrySubString(thumbResultBody, "val(\"", "\"", ref thumbPath);
                            curPage.SetValue("thumb", thumbPath);
                        }
                        else
                        {
                            PostNext("非法上传的文件");
                            return;
                        }
                    }

                    // Posts the filled form to the resolved action; body is overwritten with the
                    // reply.
                    PostHelper.UploadImages(action, CurUrl, curPage, null, ref body);

                    if (body.Contains("发布成功"))
                    {
                        string dataUrl = null, dataRefId = null;

                        // After success, the manage list is loaded and the first link in page
                        // order containing show.php?contentid= is taken as the new listing. If
                        // none is found, success is still reported, with a null URL and id.
                        string todayJoinPath = "http://house.364000.com/manage.php?action=manage&catid=33&status=99";
                        body = PostHelper.DownloadString(todayJoinPath);
                        var webPage = HtmlDocument.Create(body);
                        foreach (var node in webPage.GetElementsByTagName("a"))
                        {
                            string href = node.GetAttributeString("href", string.Empty);
                            if (href.IndexOf("show.php?contentid=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                dataUrl = GetContextUrl(CurUrl, href);
                                dataRefId = HouseHelper.Instance.GetUrlParamByName(dataUrl, "contentid");
                                break;
                            }
                        }

                        ItemPostStop(HousePostStatus.Create(true,dataUrl,dataRefId));
                    }
                    else
                    {
                        // Distinct flags separate a rejected submit from an unexpected form page
                        // in the log.
                        var message = GetErrorMessage(body, "PostHouseData 2");
                        PostNext(message);
                    }
                }
                else
                {
                    var message = GetErrorMessage(body, "PostHouseData");
                    PostNext(message);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
		#endregion

        /// <summary>
        /// Returns the site's option value for the listing's Wymc name, or "0" when nothing
        /// matches. The downloaded option list is split at each closing option tag, and the text
        /// after the last '&gt;' in each piece is taken as its label. A piece matches when either
        /// its label or Wymc contains the other; for example, label "AB" matches Wymc "ABC". An
        /// empty label or an empty Wymc matches the first piece tried, because IndexOf("") returns
        /// 0.
        /// </summary>
        private string getWymc()
        {
            string url = "http://house.364000.com/load.php?field=areaid&id=0&value=areaid";
            string body = PostHelper.DownloadString(url);
            body = body.Replace("</option>", "|");
            string[] values = body.Split('|');
            string currentVal = string.Empty;
            string source = string.Empty;
            string text = CurrentHouseData.Wymc;
            string value = string.Empty;
            for (int i = 0, len = values.Length; i < len; )
            {  
                source = values[i];
                currentVal = source.Substring(source.LastIndexOf(">")+1);
                if (currentVal.IndexOf(text) > -1 || text.IndexOf(currentVal) > -1)
                {
                    CrawlHelper.TrySubString(source,"value=\"","\"", ref value);
                    break;
                }
                i++;
            }
            // Covers both no matching option and a matched piece without a value attribute.
            if (value == "") value = "0";
            return value;
        }

        /// <summary>
        /// 删除房源
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            // Without a stored remote id there is nothing to address, so no request is made.
            if (string.IsNullOrEmpty(CurDataRefId)) return false;

            var url = "http://house.364000.com/manage.php?action=delete&contentid="+ CurDataRefId;
            
            string body = string.Empty;
            // An empty form is posted, so the id in the query string is the only data sent.
            // Success is judged only by the reply containing "成功".
            var form = new HousePostWebPage();
            PostHelper.PostForm(url, url, form, null, ref body);

            if (!string.IsNullOrEmpty(body) && body.Contains("成功"))
            {
                return true;
            }

            LogManager.Error(Tag + "RemoteDeleteHouseData:" + body);

            return false;
        }

        protected override void DeleteHouseData()
        {
			// Reports the outcome of RemoteDeleteHouseData: success ends the item with a success
			// status, and failure moves on through PostNext.
			if (RemoteDeleteHouseData())
			{
				ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
			}
			else
			{
				PostNext("删除失败");
			}
        }
    }
}
