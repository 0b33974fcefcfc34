/*
 * Automates publishing and deleting house listings on one real-estate site through a shared post
 * helper, with pages read and written in GB2312. Login fetches the first form of the login page,
 * fills in the credentials, posts it and follows the redirect in the reply before reporting
 * through LoginCallback. Publishing loads the sell or rent form and fills each table row by
 * matching its label text. It then uploads the images through the site's flash-upload endpoint and
 * either submits straight away or first asks the user for a captcha, whose answer returns through
 * InputImageCodeCallback. The curPage field carries the form between these steps, so SubmitPost
 * depends on PostHouseData having built it.
 */
using HousePostCommon.Model;
using Openlab.Utils;
using Openlab.Utils.Html;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;

namespace HouseClient
{
    /// <summary>
    /// http://www.ptfdc.com/
    /// </summary>
    public class PtfdcPost : HousePostBase
    {

        /// <summary>
        /// Form being filled and posted. LoginProc sets it to the login form, and PostHouseData
        /// replaces it with the publish form that SubmitPost later sends.
        /// </summary>
        HousePostWebPage curPage = null;
        string loginUrl = "http://bbs.ptfdc.com/plugin.php?id=ssologin:member&mod=logging&action=login";


        /// <summary>
        /// Publish form address used for any DataType other than Sell. It differs from sellUrl only
        /// in catid: 54 here and 117 there, the same pairing used for the published list and for
        /// deletion.
        /// </summary>
        string rentUrl;

        string sellUrl;

        /// <summary>
        /// Prefix for log entries; each logging call appends a method tag and then the page body.
        /// </summary>
        string Tag = "PtfdcPost.";

        /// <summary>
        /// The base class receives the GB2312 encoding. yzmName starts null, so no captcha is
        /// expected until PostHouseData finds a captcha row.
        /// </summary>
        public PtfdcPost()
            : base(Encoding.GetEncoding("GB2312"))
        {

            sellUrl = "http://www.ptfdc.com/index.php?m=member&c=content&a=publish_house&catid=117&siteid=1";
            rentUrl = "http://www.ptfdc.com/index.php?m=member&c=content&a=publish_house&catid=54&siteid=1";

            yzmName = null;
        }

        public override bool CheckLogin()
        {
            // Delegates to the base check, passing the sell form address and the member-area
            // marker text expected in its content.
            return base.CheckLogin(new string[] { this.sellUrl }, new string[] { "信管理中心" });
        }

        protected override void LoginProc()
        {
            // Only the first form on the login page is used. If no form html is found, failure is
            // reported through LoginCallback without posting anything.
            string html = this.PostHelper.DownloadString(loginUrl);
            string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 0);
            if (!string.IsNullOrEmpty(formHtml))
            {
                this.curPage = HousePostWebPage.Create(formHtml);
                this.curPage.SetValue("username", this.CurrentSiteUser.UserName);
                this.curPage.SetValue("password", this.CurrentSiteUser.Password);
                // mod and inajax are set explicitly next to the credentials, overriding whatever
                // values the downloaded form carried.
                this.curPage.SetValue("mod", "logging");
                this.curPage.SetValue("inajax", "1");
                SubmitLogin();
            }
            else
            {
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        void SubmitLogin()
        {
            // The form's action attribute, or an empty string if it has none, is resolved against
            // loginUrl. Success is recognised only by the welcome text appearing in the reply.
            string postUrl = GetContextUrl(loginUrl, curPage.Form.GetAttributeString("action", string.Empty));
            string reBody = string.Empty;

            this.PostHelper.PostForm(postUrl, this.loginUrl, this.curPage, null, ref reBody);
            if (reBody.Contains("'欢迎您回来，"))
            {
                // Any pending captcha callback is completed with true and cleared in both
                // branches, so it fires at most once per submission.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                string gotoUrl = string.Empty;
                // The redirect target is cut out of the setTimeout script in the reply. If that
                // pattern is missing, gotoUrl stays empty.
                CrawlHelper.TrySubString(reBody, "setTimeout(\"window.location.href ='", "'", ref gotoUrl);

                // Visits the redirect target, then the member centre with the redirect as referer.
                // An empty member page, or one showing the session-expired text, is fetched one
                // more time, and login is reported as successful whatever that retry returns.
                string htmlBody = this.PostHelper.DownloadString(gotoUrl, this.loginUrl);
                this.CurUrl = "http://www.ptfdc.com/index.php?m=member&siteid=1";
                htmlBody = this.PostHelper.DownloadString(CurUrl, gotoUrl);
                if (string.IsNullOrEmpty(htmlBody) || htmlBody.Contains("会话已过期"))
                {
                    htmlBody = this.PostHelper.DownloadString(CurUrl, gotoUrl);
                }

                this.LoginCallback(true, string.Empty);
            }
            else
            {
                string errMsg = GetErrorMsg(reBody, "LoginProc:");
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                // A reply about the security question is replaced by a message asking the user to
                // remove the question and log in again.
                if (errMsg.Contains("安全提问"))
                {
                    errMsg = "请去掉安全提问，重新登录！";
                }
                LoginCallback(false, errMsg);
            }
        }

        /// <summary>
        /// 发布房源
        /// </summary>
        protected override void PostHouseData()
        {
            //发布 房源
            this.CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            // Pauses 7000 ms before loading the form. yzmName is reset so that a captcha prompt
            // appears only when this particular form has a captcha row.
            Thread.Sleep(7000);
            yzmName = null;
            string body = PostHelper.DownloadString(this.CurUrl, "http://www.qzfclm.com/user/index.php");

            int count;
            int i;
            if (!string.IsNullOrEmpty(body))
            {

                // The member-centre marker shows the session is valid. Without it, GetErrorMessage
                // extracts a reason and PostNext moves on; an empty body is reported as a network
                // problem.
                if (body.Contains("管理中心"))
                {

                    // The publish form is taken from index 1, not index 0, of the forms on the
                    // page.
                    string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(formHtml);

                    IList<HtmlElement> inputs;
                    // Each table row is matched by its label text. The else-if chain means only
                    // the first matching label is handled for a row, and rows matching no label
                    // keep their form defaults.
                    foreach (HtmlElement el in curPage.Form.GetElementsByTagName("tr"))
                    {
                        string html = el.Text;
                        // Regular, non-breaking (U+00A0) and ideographic (U+3000) spaces are
                        // removed so labels match however the page pads them.
                        html = html.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (html.Contains("小区名称："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.AreaName, 50));
                        }
                        else if (html.Contains("小区地址："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Address, 80));
                        }
                        else if (html.Contains("区域选择："))
                        {
                            inputs = el.GetElementsByTagName("select");

                            // First-level lookup of areas under a fixed parent id. The first entry
                            // whose region_name contains Wymc fills the first select and supplies
                            // region_id for the second level.
                            string url = "http://www.ptfdc.com/api.php?op=get_linkage&act=ajax_select&keyid=3360&parent_id=3396";
                            string jsonBody = PostHelper.DownloadString(url, CurUrl);

                            string region_id = string.Empty;
                            // Only replies longer than six characters are decoded. A shorter reply
                            // leaves region_id empty, which also skips the second-level lookup
                            // below.
                            if (jsonBody.Length > 6)
                            {
                                ArrayList hts = JSON.JsonDecode(jsonBody) as ArrayList;
                                count = hts.Count;

                                for (i = 0; i < count; i++)
                                {
                                    Hashtable ht = hts[i] as Hashtable;
                                    if (ht == null)
                                    {
                                        continue;
                                    }
                                    string txt = ht["region_name"].ToString();
                                    if (CrawlHelper.ContainsString(txt, CurrentHouseData.Wymc))
                                    {
                                        region_id = ht["region_id"].ToString();
                                        curPage.SetFieldValue(inputs[0], region_id);
                                        break;
                                    }
                                }
                            }
                            // The second select is filled only when CommName is not empty and a
                            // first-level region matched. Its options are fetched with that
                            // region_id as the parent, and the first name containing CommName
                            // wins.
                            if (CurrentHouseData.CommName != ""
                                && !string.IsNullOrEmpty(region_id))
                            {

                                url = "http://www.ptfdc.com/api.php?op=get_linkage&act=ajax_select&keyid=3360&parent_id=" + region_id;
                                jsonBody = PostHelper.DownloadString(url, CurUrl);
                                if (jsonBody.Length > 6)
                                {
                                    ArrayList hts = JSON.JsonDecode(jsonBody) as ArrayList;
                                    count = hts.Count;

                                    for (i = 0; i < count; i++)
                                    {
                                        Hashtable ht = hts[i] as Hashtable;
                                        if (ht == null)
                                        {
                                            continue;
                                        }
                                        string txt = ht["region_name"].ToString();
                                        if (CrawlHelper.ContainsString(txt, CurrentHouseData.CommName))
                                        {
                                            curPage.SetFieldValue(inputs[1], ht["region_id"].ToString());
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (html.Contains("整套户型："))
                        {
                            inputs = el.GetElementsByTagName("input");

                            // Room, office and toilet counts go into the first three inputs. When
                            // the row has more than three inputs, the fourth and fifth receive
                            // ProFloor and FloorNum.
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseType.RoomCount.ToString());
                            curPage.SetFieldValue(inputs[1], CurrentHouseData.HouseType.OfficeCount.ToString());
                            curPage.SetFieldValue(inputs[2], CurrentHouseData.HouseType.ToiletCount.ToString());
                            if (inputs.Count > 3)
                            {
                                curPage.SetFieldValue(inputs[3], CurrentHouseData.HouseFloor.ProFloor.ToString());
                                curPage.SetFieldValue(inputs[4], CurrentHouseData.HouseFloor.FloorNum.ToString());
                            }
                        }
                        else if (html.Contains("房屋情况："))
                        {
                            inputs = el.GetElementsByTagName("select");

                            // The three selects in this row are set from SubTypeName,
                            // ShortHouseOri and ShortGanjiFitmentType, in that order. BuildArea
                            // goes into the first text input if one exists.
                            curPage.SetSelectByText(inputs[0], CurrentHouseData.SubTypeName, 0);
                            curPage.SetSelectByText(inputs[1], CurrentHouseData.ShortHouseOri, 0);
                            curPage.SetSelectByText(inputs[2], CurrentHouseData.ShortGanjiFitmentType, 0);
                            inputs = el.GetElementsByTagName("input");
                            if (inputs.Count > 0)
                            {
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                            }
                        }
                        else if (html.Contains("出租方式："))
                        {
                            inputs = el.GetElementsByTagName("select");
                            curPage.SetSelectByText(inputs[0], CurrentHouseData.RentData.RentTypeString, 0);
                            // Room and restriction selects are set only when the rent type is not
                            // the whole-unit value. The payment select at index 3 is set in every
                            // case, followed by price and area in the two inputs.
                            if (CurrentHouseData.RentData.RentTypeString != "整租")
                            {
                                curPage.SetSelectByText(inputs[1], CurrentHouseData.RentData.Room, 0);
                                curPage.SetSelectByText(inputs[2], CurrentHouseData.RentData.Restrict, 0);
                            }
                            curPage.SetSelectByText(inputs[3], CurrentHouseData.RentData.Payment.To58String(), 0);

                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                            curPage.SetFieldValue(inputs[1], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (html.Contains("报价方式："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            // The total price goes into the first input and a whole-number unit
                            // price into the second. For example, Price 120 and BuildArea 100 give
                            // 120*10000/100 = 12000. Any exception in that step is swallowed,
                            // leaving the second input unchanged.
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                            try
                            {
                                double unitPrice = CurrentHouseData.Price * 10000 / CurrentHouseData.BuildArea;
                                curPage.SetFieldValue(inputs[1], Math.Floor(unitPrice).ToString());
                            }
                            catch { }
                        }
                        else if (html.Contains("房屋性质："))
                        {
                            inputs = el.GetElementsByTagName("select");
                            // Jyxz and Jzjg choose the two selects. HouseAge goes into the first
                            // text input if there is one.
                            curPage.SetSelectByText(inputs[0], CurrentHouseData.Jyxz, 0);
                            curPage.SetSelectByText(inputs[1], CurrentHouseData.Jzjg, 0);
                            inputs = el.GetElementsByTagName("input");
                            if (inputs.Count > 0)
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());

                        }
                        else if (html.Contains("房屋权证："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            // The checkboxes are chosen by the text that follows them, starting
                            // from the second input of the row. The property-certificate row
                            // always includes its fixed certificate text along with Privilege.
                            curPage.SelectedCheckboxByNextText(inputs[1], new List<string>() { "房产证", CurrentHouseData.Privilege }, true);
                        }
                        else if (html.Contains("房屋配置："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByNextText(inputs[1], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (html.Contains("房源标题："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Title, 80));
                        }
                        else if (html.Contains("关键词："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Traffic);
                        }
                        else if (html.Contains("摘要："))
                        {
                            HtmlElement textArea = el.GetElementsByTagName("textarea")[0];
                            // The summary textarea gets ContentText passed through SubString with
                            // 120, and the contact row gets DisplayName then MobileNo.
                            curPage.SetFieldValue(textArea, CrawlHelper.SubString(CurrentHouseData.ContentText, 120));
                        }
                        else if (html.Contains("联系人："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], this.DisplayName);
                            curPage.SetFieldValue(inputs[1], this.MobileNo);
                        }
                        else if (html.Contains("验证码："))
                        {
                            inputs = el.GetElementsByTagName("input");
                            // Only the captcha field's name is recorded here. Whether yzmName ends
                            // up set decides, after the loop, between submitting directly and
                            // asking the user.
                            TextField tf = curPage.GetFieldByHtmlElement(inputs[0]);
                            if (tf != null)
                            {
                                yzmName = tf.FieldName;
                            }
                        }

                    }
                    //图片
                    List<HouseImage> imgs = CurrentHouseData.AllImages;

                    string uploadCall = string.Empty;
                    // Arguments of the flashupload call are split on '^' after quote-comma joins
                    // are turned into '^'. For example, 'x','y',1,'z' becomes 'x'^y',1^z', then
                    // 'x'^y^1^z', then x^y^1^z. Indexes 3, 5, 6 and 7 supply args, module, catid
                    // and authkey.
                    CrawlHelper.TrySubString(body, "flashupload(", ")\"", ref uploadCall);
                    uploadCall = uploadCall.Replace(" ", "").Replace(",'", "^").Replace("',", "^");
                    string[] uploadArgs = uploadCall.Replace("'", "").Split('^');
                    string args = uploadArgs[3];
                    string moduleid = uploadArgs[5];
                    string catid = uploadArgs[6];
                    string hash = uploadArgs[7];//authkey


                    string contextUrl = GetContextUrl(this.CurUrl,
                        "index.php?m=attachment&c=attachments&a=swfupload&args="
                            + args + "&module=" + moduleid + "&catid=" + catid + "&authkey=" + hash);

                    // The swfupload page is fetched only to read its post_params object, which
                    // holds the fields the upload endpoint expects.
                    string swfuploadPage = PostHelper.DownloadString(contextUrl);

                    string jsonString = string.Empty;


                    CrawlHelper.TrySubString(swfuploadPage, "post_params:", "},", ref jsonString);

                    // The slice ends before the closing brace of post_params, so one is appended
                    // to make the JSON an object again; a failed decode leaves postParams null and photo
                    // upload is skipped entirely.
                    Hashtable postParams = (Hashtable)JSON.JsonDecode(jsonString + "}");
                    if (postParams != null)
                    {

                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        // Every post_params entry is copied as a string. Upload and Filename are
                        // then added, and Filename is overwritten with each image's file name
                        // inside the loop.
                        headers["User-Agent"] = "Shockwave Flash";

                        Dictionary<string, string> param = new Dictionary<string, string>();
                        foreach (var key in postParams.Keys)
                        {
                            string name = key.ToString();
                            param.Add(name, postParams[name].ToString());
                        }
                        param.Add("Upload", "Submit Query");
                        param.Add("Filename", "");
                        foreach (var img in imgs)
                        {
                            param["Filename"] = Path.GetFileName(img.LocalImage);
                            // Each image is posted as Filedata to the swfupload address with the
                            // publish form as referer. Images whose reply is empty add no fields.
                            string reply = UploadImage(img,
                                       param,
                                       headers,
                                       contextUrl,
                                       this.CurUrl,
                                       "Filedata",
                                       "application/octet-stream");
                            if (!string.IsNullOrEmpty(reply))
                            {
                                // The reply is stripped of quotes and CRLF, then split on commas.
                                // For example, 5,/a/b.jpg,1,b.jpg adds /a/b.jpg as a photos_url[]
                                // field and b.jpg as a photos_alt[] field.
                                string text = reply.Replace("\"", "").Replace("\r\n", string.Empty);
                                string[] parts = text.Split(',');
                                TextField tf = new TextField("photos_url[]", parts[1]);
                                curPage.AddField(tf);
                                TextField tfalt = new TextField("photos_alt[]", parts[3]);
                                curPage.AddField(tfalt);
                            }
                        }

                    }
                    // With no captcha field the form goes straight to SubmitPost. Otherwise a
                    // fresh captcha image is shown, and the user's answer reaches SubmitPost
                    // through InputImageCodeCallback.
                    if (string.IsNullOrEmpty(yzmName))
                    {
                        SubmitPost(string.Empty);
                    }
                    else
                    {
                        this.UserInputImageCode(new InputImageCodeArgs(this, this.ReGetImageCode(), "请输入发布验证码"));
                    }
                }
                else
                {
                    string msg = GetErrorMessage(body, "PostHouseData:");
                    PostNext(msg);
                }


            }
            else
            {
                string msg = "请确认网络连接是否正确，并且检查服务是否打开";
                PostNext(msg);
            }

        }

        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // The callback is kept so that SubmitLogin or SubmitPost can report back to the
            // prompt. _isLogin chooses which submission the answer is for.
            InputImageCodeCallbackHandler = callback;
            if (!_isLogin)
            {
                SubmitLogin();
            }
            else
            {
                SubmitPost(imageCode);
            }
        }

        /// <summary>
        /// Name of the captcha input found on the publish form, or null when the form has none.
        /// Only its presence is used.
        /// </summary>
        string yzmName;

        //获取验证码
        public override Image ReGetImageCode()
        {
            // A random number is appended to the query so each request for a captcha image uses a
            // different address.
            string codeUrl = "http://www.ptfdc.com/api.php?op=checkcode&m=admin&c=index&a=checkcode&time="
                + new Random().Next().ToString();
            return PostHelper.GetImage(codeUrl, loginUrl, null);
        }

        string GetErrorMsg(string body, string tag)
        {
            // Tries the alert(' pattern and then the errorhandle_(' pattern. If neither yields
            // text, the whole body is logged and StringResource.FormError is returned.
            string errMsg = null;

            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            }

            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "errorhandle_('", "'", ref errMsg);
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                LogManager.Error(Tag + tag + body);
                errMsg = StringResource.FormError;
            }

            return errMsg;
        }

        string GetErrorMessage(string body, string flag)
        {
            string msg = null;

            // The body is always logged. The patterns are then tried in order: single-quoted
            // alert, double-quoted alert, the success font tag, and the 280px-wide block.
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            }
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "<font class='success'>", "</font>", ref msg);
            }
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "max-width:280px\">", "<", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                // A body shorter than 50 characters is returned as the message itself. Longer
                // bodies are parsed as HTML and searched row by row.
                if (body.Length < 50)
                {
                    msg = body;
                }
                else
                {
                    HtmlDocument doc = HtmlDocument.Create(body);
                    IList<HtmlElement> els = doc.GetElementsByTagName("tr");

                    bool check = false;
                    // A row containing the failure text raises the flag, and the first later row
                    // supplies the message with the system-message text removed. For example, rows
                    // [title, failure, reason] give "reason". If no row follows, FormError is
                    // used.
                    foreach (HtmlElement el in els)
                    {
                        string txt = el.Text;
                        txt = txt.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (txt.Contains("操作失败"))
                        {
                            check = true;
                            continue;
                        }
                        if (check)
                        {
                            msg = el.Text.Trim().Replace("系统消息","");
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = StringResource.FormError;
                    }
                }
            }
            return msg;
        }

        void SubmitPost(string imgCode)
        {
            // The answer goes into the field named "code" only when it is non-empty. The form is
            // then posted back to CurUrl through UploadImages after an 8000 ms pause.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("code", imgCode);
            }
            Thread.Sleep(8000);
            string postUrl = this.CurUrl;
            string htmlBody = null;
            this.PostHelper.UploadImages(postUrl,
                this.CurUrl,
                curPage,
                null,
                        ref htmlBody);

            if (!string.IsNullOrEmpty(htmlBody))
            {
                // On the published text, the matching published list is loaded. The first text
                // between "&id=" and a quote becomes the listing id, and it is reported with the
                // list address. If that page is empty, the id stays empty.
                if (htmlBody.Contains("已发布"))
                {
                    Thread.Sleep(200);
                    string publishedUrl = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? "http://www.ptfdc.com/index.php?m=member&c=content&a=published_house&catid=117&siteid=1" : "http://www.ptfdc.com/index.php?m=member&c=content&a=published_house&catid=54&siteid=1");
                    htmlBody = PostHelper.DownloadString(publishedUrl, postUrl);

                    string id = string.Empty;
                    if (!string.IsNullOrEmpty(htmlBody))
                    {
                        CrawlHelper.TrySubString(htmlBody, "&id=", "\"", ref id);
                    }
                    ItemPostStop(HousePostStatus.Create(true, publishedUrl, id));
                }
                else
                {
                    string msg = GetErrorMessage(htmlBody, "SubmitPost:");
                    // A captcha error either fails the pending callback so the user can retry, or
                    // opens a new prompt; in both cases the item waits for the new answer.
                    if (msg.Contains("验证码"))
                    {
                        if (this.InputImageCodeCallbackHandler != null)
                        {
                            this.InputImageCodeCallbackHandler(false, msg);
                            this.InputImageCodeCallbackHandler = null;
                        }
                        else
                        {
                            this.UserInputImageCode(new InputImageCodeArgs(this, this.ReGetImageCode(), "请输入发布验证码"));
                        }
                        return;
                    }
                    else if (this.InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    PostNext(msg);
                }
            }
            else
            {
                // An empty reply is reported as a network or service problem.
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        protected override bool RemoteDeleteHouseData()
        {
            // Without a CurDataRefId there is nothing to delete, so it returns false at once.
            // Otherwise an empty form is posted to the delete address, whose catid follows
            // DataType as in publishing.
            if (string.IsNullOrEmpty(CurDataRefId))
                return false;
            string deleteUrl = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                deleteUrl = "http://www.ptfdc.com/index.php?m=member&c=content&a=delete_house&catid=117&id=" + CurDataRefId;
            else
                deleteUrl = "http://www.ptfdc.com/index.php?m=member&c=content&a=delete_house&catid=54&id=" + CurDataRefId;
            string body = string.Empty;

            HousePostWebPage page = new HousePostWebPage();
            PostHelper.PostForm(deleteUrl, deleteUrl, page, null, ref body);
            // Success is read only from the success text in the reply; any other reply is logged
            // and treated as failure.
            if (body.Contains("成功"))
            {
                return true;
            }
            else
            {
                LogManager.Error(Tag + "RemoteDeleteHouseData:" + body);
                return false;
            }

        }

        protected override void DeleteHouseData()
        {
            // The remote result becomes either a stopped item with a success status or PostNext
            // with a failure message.
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true,
                    "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }

    }
}
