/*
 * Automates a house-listing website for an agent account: it logs in, publishes a listing and
 * refreshes an existing one. LoginProc fills and posts the site's login form. PostHouseData builds
 * one composite form from the edit page plus category and attribute fragments fetched separately,
 * fills it row by row from CurrentHouseData, uploads images and posts it. RefreshHouseList pages
 * through the agent's list until it finds the listing and reposts it. LoginProc, PostHouseData and
 * RefreshHouseList each replace curPage, which ReBindValue and UploadImages then read and write.
 * Outcomes go to the base callbacks LoginCallback, ItemPostStop and PostNext, with GetErrorMsg
 * turning an unexpected response into the message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Openlab.Utils.Html;
using Openlab.Utils;
using System.IO;

// 小鱼网
namespace HouseClient
{
    public class XmFishPost : HousePostBase
    {
        /// <summary>
        /// Passes UTF-8 to the base constructor as this poster's encoding.
        /// </summary>
        public XmFishPost()
            : base(Encoding.UTF8)
        {
        }

        #region 上架

        /// <summary>
        /// Serves both as the page that is downloaded and as the referer for the login post.
        /// </summary>
        private string loginUrl = "http://www.xiaoyu.com/login";

        /// <summary>
        /// 当前页面
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Prefix for the log entries that GetErrorMsg writes, followed by the caller's own tag.
        /// </summary>
        string Tag = "XmFishPost.";

        protected override void LoginProc()
        {
            // The login page is its own referer. An empty download skips straight to the
            // network-error branch at the end.
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                // Takes the form at index 1 of the page and rebuilds curPage from it, discarding
                // any earlier form state.
                string html = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                curPage = HousePostWebPage.Create(html);
                curPage.SetValue("mobile", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);

                string action = curPage.Form.GetAttributeString("action", string.Empty);
                // Resolves the form's action attribute against the login URL, so a relative action
                // still posts to the right host.
                action = GetContextUrl(loginUrl, action);
                // body is passed by ref, so the downloaded page is replaced by the post response
                // and the checks below test the response.
                PostHelper.PostForm(action, loginUrl, curPage, null, ref body);

                // Success is detected only by text: either the login-success phrase or the
                // redirecting-please-wait phrase counts.
                if (body.Contains("登录成功") || body.Contains("跳转中请稍候"))
                {
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    // This marker identifies the security-question page, which gets a fixed
                    // explanatory message instead of a scraped one.
                    if (body.Contains("login-htm-action-safecv"))
                    {
                        LoginCallback(false, "您设置了安全答案，用ID的注册邮箱发送邮件至support@xmfish.com，发送：小鱼网的登录名称，并说明忘记安全问题，请求清除。");
                    }
                    else
                    {
                        string errorMsg = GetErrorMsg(body, "LoginProc:");
                        LoginCallback(false, errorMsg);
                    }
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        string sellUrl = "http://e.xiaoyu.com/item/edit";

        public override bool CheckLogin()
        {
            // Delegates to the base check with the edit page and the word for "title", the same
            // text PostHouseData looks for to confirm the edit form loaded.
            return CheckLogin(sellUrl, "标题");
        }

        /// <summary>
        /// Tries seven sources in a fixed order, and the first non-empty one wins: a div with class
        /// regIgnore, the element with id pwd_err, the first h5, a span with class f14, a
        /// single-quoted alert, a double-quoted alert, then a JSON msg value. For a JSON-only reply
        /// such as the sample below, every HTML lookup comes back empty and the msg branch supplies
        /// the text.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string errormsg = null;
            HtmlDocument doc = HtmlDocument.Create(body);

            foreach (HtmlElement he in doc.GetElementsByTagName("div"))
            {
                if (CrawlHelper.ContainsString(he.CssClass, "regIgnore"))
                {
                    errormsg = he.Text.Trim();
                    // Only the first matching div is used.
                    break;
                }
            }

            if (string.IsNullOrEmpty(errormsg))
            {
                HtmlElement he = doc.GetElementById("pwd_err");
                if (he != null)
                {
                    errormsg = he.Text.Trim();
                }
            }

            if (string.IsNullOrEmpty(errormsg))
            {
                List<HtmlElement> divList = doc.GetElementsByTagName("h5");
                if (divList != null && divList.Count > 0)
                {
                    // Only the first h5 on the page is read, even when there are several.
                    errormsg = divList[0].Text.Trim();
                }
            }

            if (string.IsNullOrEmpty(errormsg))
            {
                foreach (HtmlElement he in doc.GetElementsByTagName("span"))
                {
                    if (CrawlHelper.ContainsString(he.CssClass, "f14"))
                    {
                        errormsg = he.Text.Trim();
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(errormsg))
            {
                // TrySubString fills errormsg with the text between the opening alert call and the
                // next matching quote.
                CrawlHelper.TrySubString(body, "alert('", "'", ref errormsg);
            }
            if (string.IsNullOrEmpty(errormsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errormsg);
            }

            // {"result":false,"msg":"\u8bf7\u5148\u767b\u5f55"}
            if (string.IsNullOrEmpty(errormsg))
            {
                // The end delimiter is the quote plus closing brace, so this only matches when msg
                // is the last key of the object. The value is then passed through
                // ConvertUnionToGB2312.
                if (CrawlHelper.TrySubString(body, "msg\":\"", "\"}", ref errormsg))
                {
                    errormsg = CrawlHelper.ConvertUnionToGB2312(errormsg);
                }
            }

            // Logs the whole response on every call, before the fallback, so each failing response
            // is recorded even when a message was found.
            LogManager.Error(Tag + tag + body);
            // The generic form error is used only when all seven lookups came back empty.
            if (string.IsNullOrEmpty(errormsg))

                errormsg = StringResource.FormError;
            return errormsg;

        }

        /// <summary>
        /// Walks an element tree depth-first. An element that maps to a form field is collected and
        /// its children are not visited; any other element is searched recursively.
        /// </summary>
        private void BuilderTextFields(HtmlElement he)
        {
            TextField field = curPage.GetFieldByHtmlElement(he);
            if (field != null)
            {
                tfList.Add(field);
            }
            else
            {
                foreach (HtmlNode node in he.Nodes)
                {
                    if (node is HtmlElement)
                    {
                        BuilderTextFields(node as HtmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// Target list for BuilderTextFields.
        /// </summary>
        List<TextField> tfList = null;
        /// <summary>
        /// 发布操作
        /// </summary>
        protected override void PostHouseData()
        {
			// Blocks the calling thread for ten seconds before the first request of a publish.
			System.Threading.Thread.Sleep(10000); 

            // CurUrl is the edit page. It is the base for every relative URL below and the referer
            // for the requests.
            CurUrl = sellUrl;
            string result = PostHelper.DownloadString(CurUrl, CurUrl);
            // The title label only appears when the edit form loaded. Otherwise control falls to
            // the branch that decides between the not-an-agent message and a scraped error.
            if (result.Contains("标题"))
            {
                string html = HousePostWebPage.GetFormHtmlByIndex(result, 1);
                // curPage is rebuilt from the edit page's form at index 1, replacing the login
                // form.
                curPage = HousePostWebPage.Create(html);

                // Chooses the category fragment: cid=0 for a sale, cid=23 for a rental.
                string url = CurrentHouseData.DataType == HouseDataType.出售 ? "/item/category?cid=0&item_id=0" : "/item/category?cid=23&item_id=0";
                url = GetContextUrl(CurUrl, url);
                string body = PostHelper.DownloadString(url);
                HtmlDocument doc = HtmlDocument.Create(body);
                // Each fragment div is appended to the form's nodes so the control-group walk
                // below also sees it. Its selects become fields; if it has no select, its inputs
                // do instead, so a div holding both registers only the selects.
                foreach (HtmlElement html_div in doc.GetElementsByTagName("div"))
                {
                    curPage.Form.Nodes.Add(html_div);
                    List<HtmlElement> htmlList = html_div.GetElementsByTagName("select");
                    if (htmlList.Count > 0)
                    {
                        foreach (HtmlElement he in htmlList)
                        {
                            TextField field = TextField.Create(he);
                            if (field != null)
                            {
                                curPage.AddField(field);
                            }
                        }
                    }
                    else
                    {
                        htmlList = html_div.GetElementsByTagName("input");
                        foreach (HtmlElement he in htmlList)
                        {
                            TextField field = TextField.Create(he);
                            if (field != null)
                            {
                                curPage.AddField(field);
                            }
                        }
                    }
                }

                // The attribute fragment is merged the same way: cid=20 for a sale, cid=25 for a
                // rental.
                url = CurrentHouseData.DataType == HouseDataType.出售 ? "/item/attribute?cid=20&id=" : "/item/attribute?cid=25&id=";
                url = GetContextUrl(CurUrl, url);
                body = PostHelper.DownloadString(url);
                doc = HtmlDocument.Create(body);
                foreach (HtmlElement html_div in doc.GetElementsByTagName("div"))
                {
                    curPage.Form.Nodes.Add(html_div);
                    List<HtmlElement> htmlList = html_div.GetElementsByTagName("select");
                    if (htmlList.Count > 0)
                    {
                        foreach (HtmlElement he in htmlList)
                        {
                            TextField field = TextField.Create(he);
                            if (field != null)
                            {
                                curPage.AddField(field);
                            }
                        }
                    }
                    else
                    {
                        htmlList = html_div.GetElementsByTagName("input");
                        foreach (HtmlElement he in htmlList)
                        {
                            TextField field = TextField.Create(he);
                            if (field != null)
                            {
                                curPage.AddField(field);
                            }
                        }
                    }
                }

                // Drops every category[] field the fragments contributed and posts an explicit
                // list instead: always 19, then 20 for a sale or 23 for a rental.
                curPage.Remove("category[]");
                curPage.AddField(new TextField("category[]", "19"));


                curPage.AddField(new TextField("category[]", CurrentHouseData.DataType == HouseDataType.出售 ? "20" : "23"));
                // Rentals get a third category[] value. It is 25 by default, 43 for a villa and 44
                // for an office, and IsOtherHouse forces 45 whatever the subtype. For example, a
                // villa rental posts 19, 23, 43, but the same villa marked as other posts 19, 23,
                // 45.
                if (CurrentHouseData.DataType == HouseDataType.出租)
                {
                    string id = "25";
                    switch (CurrentHouseData.SubType)
                    {
                        case HouseDataSubType.普通住宅:
                            break;
                        case HouseDataSubType.别墅:
                            id = "43";
                            break;
                        case HouseDataSubType.写字楼:
                            id = "44";
                            break;
                    }

                    if (CurrentHouseData.IsOtherHouse)
                    {
                        id = "45";
                    }

                    curPage.AddField(new TextField("category[]", id));
                }

                // Only control-group divs are rows. A row is named by its first label, or by the
                // div's whole text when it has none, and that name picks which house field fills
                // the row's first control.
                foreach (HtmlElement html_div in curPage.Form.GetElementsByTagName("div"))
                {
                    if (!CrawlHelper.ContainsString(html_div.CssClass, "control-group"))
                        continue;

                    string title = null;
                    List<HtmlElement> labelList = html_div.GetElementsByTagName("label");
                    if (labelList.Count > 0)
                    {
                        title = labelList[0].Text;
                    }
                    else
                    {
                        title = html_div.Text;
                    }
                    // Strips ordinary, non-breaking and ideographic spaces, so a label laid out
                    // with spacing between its characters still matches the compact names tested
                    // below.
                    title = title.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                    if (title.Contains("标题："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        // The title is cut to 30 characters by CrawlHelper.SubString.
                        curPage.SetFieldValue(eList[0], CrawlHelper.SubString(CurrentHouseData.Title, 30));
                    }
                    else if (title.Contains("分类："))
                    {
                    }
                    else if (title.Contains("区域："))
                    {
                        // 选择城市
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        // Picks the district by the Wymc text. Its selected value then drives a
                        // request, marked with the X-Requested-With header, that returns the
                        // sub-area select.
                        curPage.SetSelectByText(eList[0], CurrentHouseData.Wymc, 1);
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        headers["X-Requested-With"] = "XMLHttpRequest";
                        string location = string.Empty;
                        string html2 = null;
                        PostHelper.DownloadString("http://e.xiaoyu.com/item/location?area_id=" + curPage.GetFieldByHtmlElement(eList[0]).FieldValue + "&location=0", CurUrl, headers, ref html2, ref location);
                        // When the sub-area response is empty, no sub-area field is added and the
                        // post goes out without it.
                        if (!string.IsNullOrEmpty(html2))
                        {
                            HtmlDocument doc2 = HtmlDocument.Create(html2);
                            // The first select of the response becomes a new form field and is
                            // chosen by CommName.
                            HtmlElement he2 = doc2.GetElementsByTagName("select")[0];
                            curPage.AddField(TextField.Create(he2));
                            curPage.SetSelectByText(he2, CurrentHouseData.CommName, 1);
                        }
                    }
                    else if (title.Contains("价格："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        curPage.SetFieldValue(eList[0], CurrentHouseData.Price.ToString());
                        // ReBindValue runs after the value is set because it prefixes the value
                        // that is already there.
                        ReBindValue(eList);
                    }
                    else if (title.Contains("小区："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        curPage.SetFieldValue(eList[0], CurrentHouseData.AreaName);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("类型："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CurrentHouseData.SubTypeName, 1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("价格描述："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        // Sets the option by value rather than by text: "2" when the house is over
                        // five years old, otherwise "3".
                        curPage.SetFieldValue(eList[0], CurrentHouseData.IsOverFiveYear ? "2" : "3");
                        ReBindValue(eList);
                    }
                    else if (title.Contains("面积："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        // The cast truncates the building area, so 89.7 is posted as "89".
                        curPage.SetFieldValue(eList[0], ((int)CurrentHouseData.BuildArea).ToString());
                        ReBindValue(eList);
                    }
                    else if (title.Contains("房室："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        // The room count goes through CrawlHelper.CovertIntToToUpper before it is
                        // matched against the option text. The hall and bathroom rows below do the
                        // same.
                        curPage.SetSelectByText(eList[0], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.RoomCount), -1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("房厅："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.OfficeCount), -1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("房卫："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.ToiletCount), -1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("楼层："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        // The first input takes the house's own floor, and a second input, when
                        // present, takes the building's total floors.
                        curPage.SetFieldValue(eList[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        if (eList.Count > 1)
                        {
                            curPage.SetFieldValue(eList[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        ReBindValue(eList);
                    }
                    else if (title.Contains("共几层："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        curPage.SetFieldValue(eList[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        ReBindValue(eList);
                    }
                    else if (title.Contains("建造年限："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        curPage.SetFieldValue(eList[0], CurrentHouseData.HouseAge.ToString());
                        ReBindValue(eList);
                    }
                    else if (title.Contains("详细地址："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        curPage.SetFieldValue(eList[0], CurrentHouseData.Address);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("房间朝向："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CurrentHouseData.ShortHouseOri, 1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("装修："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CurrentHouseData.ShortGanjiFitmentType, 1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("出租方式："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        curPage.SetSelectByText(eList[0], CurrentHouseData.RentData.RentTypeString, 1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("付款方式："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("select");
                        // The payment option is matched by the text To58String produces.
                        curPage.SetSelectByText(eList[0], CurrentHouseData.RentData.Payment.To58String(), -1);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("合租要求："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        // Chooses the radio button whose following text matches Restrict.
                        curPage.SelectRadioByNextText(eList[0], CurrentHouseData.RentData.Restrict, 0);
                        ReBindValue(eList);
                    }
                    else if (title.Contains("配套：") || title.Contains("设备情况："))
                    {
                        List<HtmlElement> eList = html_div.GetElementsByTagName("input");
                        if (eList.Count > 0)
                        {
                            // Any exception thrown while ticking facility boxes is discarded, so
                            // publishing continues with whatever boxes were set.
                            try
                            {
                                curPage.SelectedCheckboxByNextText(eList[0], CurrentHouseData.RentData.HouseHave);
                            }
                            catch
                            { }
                            ReBindValue(eList);
                        }
                    }
                }
                // xiaoqu is set from AreaName whether or not a community row was found above.
                curPage.SetValue("xiaoqu", CurrentHouseData.AreaName);

                // Fills img1 to img5 in curPage before the final value rewriting and the submit.
                UploadImages();

                // Fields whose element class is exactly "select" get their value1 attribute and a
                // colon prepended. For example, value1 "12" with value "3" posts as "12:3".
                // ReBindValue returns early for dropdowns, which leaves them to this loop.
                foreach (TextField tmpField in curPage.Fields)
                {
                    if (tmpField.Ele != null && tmpField.Ele.CssClass == "select")
                    {
                        tmpField.FieldValue = tmpField.Ele.GetAttributeString("value1", string.Empty) + ":" + tmpField.FieldValue;
                    }
                }

                // The description is set after the prefix loop, so it is never rewritten.
                curPage.SetValue("desc_html", CurrentHouseData.Content);

                string saveUrl = "/item/edit";
                saveUrl = GetContextUrl(CurUrl, saveUrl);

                // Pauses another ten seconds before the submit.
                System.Threading.Thread.Sleep(10000);

                curPage.AddField(new TextField("deal", "2"));
                curPage.AddField(new TextField("deal", "2"));
                // result is overwritten with the save response.
                PostHelper.PostForm(saveUrl, CurUrl, curPage, null, ref result);

                // Success is judged from the JSON text. The listing id is read from the sample
                // shape below and turns into a stock-page URL built relative to PostHelper.Url.
                if (result.Contains("\"result\":true"))
                {
                    //{"result":true,"data":{"id":"3515773"}}
                    string id = null;
                    string waitUrl = null;
                    if (CrawlHelper.TrySubString(result, "\"id\":\"", "\"", ref id))
                    {
                        waitUrl = GetContextUrl(PostHelper.Url, "/item/stock?id=" + id);
                    }
                    // When no id can be extracted, waitUrl and id stay null but the post is still
                    // reported as a success.
                    ItemPostStop(HousePostStatus.Create(true, waitUrl, id));
                }
                else
                {
                    string errorMsg = GetErrorMsg(result, "PostHouseData 1:");
                    PostNext(errorMsg);
                }
            }
            else
            {
                // When the edit page did not load and the last URL has this prefix, the account is
                // told it is not an agent account. Any other failure uses a scraped message.
                if (PostHelper.Url.StartsWith("http://www.xmfish.com/"))
                {
                    PostNext("您的小鱼网账号不是经纪人，请注册经纪人账号");
                }
                else
                {
                    string errorMsg = GetErrorMsg(result, "PostHouseData:");
                    PostNext(errorMsg);
                }
            }
        }

        /// <summary>
        /// Prefixes each control's value with its value1 attribute and a colon. Each row must call
        /// it only once, because a second pass would add a second prefix.
        /// </summary>
        private void ReBindValue(List<HtmlElement> list)
        {
            {
                // When the row's first control maps to a dropdown field, nothing changes; the
                // exact-class loop in PostHouseData may prefix it later.
                TextField tmpField = curPage.GetFieldByHtmlElement(list[0]);
                if (tmpField.FieldType == TextFieldType.下拉列表)
                {
                    return;
                }
            }
            foreach (HtmlElement item in list)
            {
                TextField tmpField = curPage.GetFieldByHtmlElement(item);
                // Radio buttons and checkboxes are rewritten only when checked. For example, a
                // checked box with value "1" and value1 "7" becomes "7:1", while an unchecked one
                // keeps "1".
                if (tmpField.FieldType == TextFieldType.选择单个 || tmpField.FieldType == TextFieldType.选择多个)
                {
                    if (tmpField.Checked)
                    {
                        string value = item.GetAttributeString("value1", string.Empty);
                        if (!string.IsNullOrEmpty(value))
                        {
                            tmpField.FieldValue = value + ":" + tmpField.FieldValue;
                        }
                    }
                }
                else
                {
                    // Any other control is rewritten whenever its value1 attribute is non-empty.
                    string value = item.GetAttributeString("value1", string.Empty);
                    if (!string.IsNullOrEmpty(value))
                    {
                        tmpField.FieldValue = value + ":" + tmpField.FieldValue;
                    }
                }
            }
        }

        private void GetAreaInfo()
        {
            string url = "http://www.xiaoyu.com/house/match?callback=success_jsonpCallback&c=" + CurrentHouseData.AreaName + "&_=1398437387982";

            string body = PostHelper.DownloadString(url);
            if (!string.IsNullOrEmpty(body))
            {
                string jsonStr = null;
                if (CrawlHelper.TrySubString2(body, "_jsonpCallback(", ")", ref jsonStr))
                {
                    ArrayList list = JSON.JsonDecode(jsonStr) as ArrayList;
                    Dictionary<string, string> itemDict = new Dictionary<string, string>();
                    foreach (object item in list)
                    {
                        Hashtable ht = item as Hashtable;
                        string areaName = ht["name"].ToString();
                        string areaId = ht["id"].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        void UploadImages()
        {
            // Each image is posted as a multipart upload under the file field picdata, typed
            // application/octet-stream.
            string postUrl = "http://e.xiaoyu.com/upload.json";

            Dictionary<string, string> postFields = new Dictionary<string, string>();

            List<HouseImage> imagelist = CurrentHouseData.AllImages;
            // Only the first five images are uploaded.
            if (imagelist.Count > 5)
            {
                imagelist = imagelist.GetRange(0, 5);
            }
            int index = 1;
            foreach (HouseImage image in imagelist)
            {
                // The same dictionary is reused, and every key is overwritten for each image.
                postFields["Filename"] = Path.GetFileName(image.LocalImage);
                postFields["param1"] = "上传";
                postFields["pictitle"] = Path.GetFileName(image.LocalImage);
                postFields["Upload"] = "Submit Query";

                string msg = UploadImage(image, postFields, null, postUrl,
                    "http://e.xiaoyu.com/js/photo/imageUploader.swf", "picdata", "application/octet-stream");

                //{"result":true,"photo":"\/upload\/item\/2014-03\/19196570906176296.jpg","msg":""}

                string img = null;
                // The reply escapes slashes as backslash-slash, so removing the backslashes yields
                // a plain path before it is stored as img1, img2 and so on.
                if (CrawlHelper.TrySubString(msg, "\"photo\":\"", "\"", ref img))
                {
                    img = img.Replace("\\", "");
                    curPage.SetValue("img" + index, img);
                }
                // index advances even when an upload fails, so names follow image positions. If
                // the second upload fails, img2 is never set and the third image still fills img3.
                index++;
            }
        }

        private string GetHouseType()
        {
            string houseType = CurrentHouseData.SubTypeName;
            HouseType tmpHouseType = CurrentHouseData.HouseType;
            if (CurrentHouseData.SubType == HouseDataSubType.普通住宅)
            {
                if (tmpHouseType.RoomCount == 1)
                {
                    if (tmpHouseType.OfficeCount == 0)
                    {
                        houseType = "单间";
                    }
                    else
                    {
                        houseType = "一室一厅";
                    }
                }
                else if (tmpHouseType.RoomCount == 2)
                {
                    if (tmpHouseType.OfficeCount < 2)
                    {
                        houseType = "两室一厅";
                    }
                    else
                    {
                        houseType = "两室两厅";
                    }
                }
                else if (tmpHouseType.RoomCount >= 3)
                {
                    if (tmpHouseType.OfficeCount < 2)
                    {
                        houseType = "三室一厅";
                    }
                    else if (tmpHouseType.OfficeCount == 2)
                    {
                        houseType = "三室两厅";
                    }
                    else
                    {
                        houseType = "三室三厅";
                    }
                }
            }

            return houseType;

        }

        #endregion

        #region 下架

        protected override void RefreshHouseData()
        {
            // Starts the search for the listing at the first page of the agent's list.
            RefreshHouseList(1);
        }

        /// <summary>
        /// Searches the list one page per call, recursing to the next page until the listing is
        /// found or the last page is passed.
        /// </summary>
        void RefreshHouseList(int currentPage)
        {
            string url = "http://hot.xmfish.com/chanel/housebg/agenthome2.html?t=2"; // 二手房
            // Page numbers below 1 are clamped to 1, and the page parameter is only appended
            // beyond the first page.
            if (currentPage < 1) currentPage = 1;

            if (currentPage > 1) url += "&page=" + currentPage.ToString();
            string str = PostHelper.DownloadString(url, url);
            string part = string.Empty;
            // The listing's row is located by CurDataRefId appearing in the page.
            if (str.Contains(CurDataRefId))
            {
                // Takes the text from the listing's link suffix up to the repost label, then pulls
                // the check attribute from it. The repost request needs that token.
                CrawlHelper.TrySubString(str, "-" + CurDataRefId + ".html", "重新发布", ref part);

                string check = string.Empty;
                CrawlHelper.TrySubString(part, "check=\"", "\"", ref check);

                string repostUrl = "http://hot.xmfish.com/chanel/housebg/agentopr.html";

                // The repost form is built from scratch with three fields; nothing is taken from a
                // downloaded form.
                curPage = new HousePostWebPage();
                curPage.SetValue("p1", "repost");
                curPage.SetValue("p2", check);
                curPage.SetValue("rpc", "2");

                PostHelper.PostForm(repostUrl, repostUrl, curPage, null, ref str);
                if (!string.IsNullOrEmpty(str))
                {
                    string result = string.Empty;
                    // Reads the value after the "e" key up to the next comma. Anything containing
                    // true counts as a refresh, and any other value reports a failure.
                    CrawlHelper.TrySubString(str, "\"e\":", ",", ref result);
                    if (result.Contains("true"))
                    {
                        ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
                    }
                    else
                    {
                        PostNext("刷新失败");
                    }
                }
                else
                {
                    PostNext("刷新失败");
                }
            }
            else
            {
                // <a title="首页" href="">首页</a> [Pages:9/9]
                CrawlHelper.TrySubString(str, "[Pages:", "]", ref part);

                // The pager text between "[Pages:" and "]" has the form current/total. The part
                // after the slash is the last page number, for example 9 from the sample above.
                // Without a pager the split yields one part and the total defaults to 1.
                string[] pages = part.Split('/');
                int iMax = pages.Length > 1 ? int.Parse(pages[1]) : 1;
                // With nine pages, page 3 recurses to page 4, while page 9 ends with a refresh
                // failure because the listing was never found.
                if (currentPage < iMax)
                {
                    RefreshHouseList(currentPage + 1);
                }
                else
                {
                    PostNext("刷新失败");
                }
            }
        }

        #endregion
    }
}
