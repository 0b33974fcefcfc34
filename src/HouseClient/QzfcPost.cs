/*
 * Automates logging in, posting, refreshing and deleting sale and rental house listings on one
 * property website by filling and submitting its HTML forms through PostHelper. Login downloads
 * the login page, merges its cookies and fills in the credentials. It then either submits at once
 * or shows the user a verification-code image, and InputImageCodeCallback sends the typed code to
 * SubmitLogin or SubmitPost depending on _isLogin. PostHouseData loads the sale or rental form,
 * looks up the estate, fills each row from CurrentHouseData, uploads up to five images and then
 * submits along the same path. The fields curPage, imgControlName and curArea carry state between
 * these calls, so a form must be loaded into curPage before either submit method runs.
 */
using Openlab.Utils;
using Openlab.Utils.Html;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace HouseClient
{
    /// <summary>
    /// Site-specific poster built on HousePostBase; the constructor passes the GBK encoding to the
    /// base class.
    /// </summary>
    public class QzfcPost : HousePostBase
    {
        /// <summary>
        /// Besides the login page, this URL is the base for resolving relative form actions and the
        /// scope under which cookies are looked up.
        /// </summary>
        private string loginUrl = "http://www.qzfc.com/login.php";
        /// <summary>
        /// Prefix for log entries, combined with a method tag such as "SubmitLogin".
        /// </summary>
        private string Tag = "QzfcPost.";
        /// <summary>
        /// The form currently being filled. LoginProc, PostHouseData, RemoteDeleteHouseData and
        /// RefreshHouseData each replace it, and SubmitLogin and SubmitPost post whatever it holds
        /// at that moment.
        /// </summary>
        private HousePostWebPage curPage = null;
        private string sellUrl = "http://www.qzfc.com/adminm.php?action=chushouadd";
        private string rentUrl = "http://www.qzfc.com/adminm.php?action=chuzuadd";
        /// <summary>
        /// Name of the verification-code field found in the posting form. It is reset to null at
        /// the start of each PostHouseData, and null means the post needs no code.
        /// </summary>
        private string imgControlName = null;
        /// <summary>
        /// First estate record returned by GetAreaInfo, or null. When it is set, the estate-name,
        /// region and address rows keep the values GetAreaInfo wrote, and its "thumb" entry fills
        /// the thumbnail row.
        /// </summary>
        private Hashtable curArea = null;
        public QzfcPost()
            : base(Encoding.GetEncoding("gbk"))
        { }

        /// <summary>
        /// Starts the login flow. It finishes through LoginCallback, either directly or after the
        /// user enters a code via InputImageCodeCallback.
        /// </summary>
        protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                // GetCookie reads the headers of the most recent response, so it has to run right
                // after the login page download and before any other request.
                GetCookie();
                curPage = HousePostWebPage.Create(body);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                // A "regcode" or "verify" field means the form wants a verification code. The
                // login then waits for the user's entry, which comes back through
                // InputImageCodeCallback.
                if (curPage.GetFieldByName("regcode") != null || curPage.GetFieldByName("verify") != null)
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
                // An empty or null page is reported as a connection problem rather than a login
                // failure.
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        /// <summary>
        /// Checks the typed code against the site's ajax endpoint before submitting anything. An
        /// empty reply counts as accepted; any returned text is passed to the callback as the
        /// error, and no submit happens, so the user can enter another code.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // Uses the same rule as ReGetImageCode: the "08login" value is sent only before login,
            // and the parameter is left empty while posting.
            var verify = _isLogin ? string.Empty : "08login";
            var result = PostHelper.DownloadString("http://www.qzfc.com/tools/ajax.php?action=regcode&verify=" + verify + "&regcode=" + imageCode);
            if (string.IsNullOrEmpty(result))
            {
                // The callback is told success before the submit runs, so at this point success
                // only means the code was accepted, not that the login or post worked.
                callback(true, string.Empty);
                if (!_isLogin)
                {
                    SubmitLogin(imageCode);
                }
                else
                {
                    SubmitPost(imageCode);
                }
            }
            else
            {
                callback(false, result);
            }
        }
        /// <summary>
        /// Parses the Set-Cookie header of the last response, scoped to that response's host. A
        /// cookie with the same name already stored under loginUrl has its value replaced in place;
        /// new names are added with path "/" on that host.
        /// </summary>
        private void GetCookie()
        {
            CookieCollection newCookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            foreach (Cookie newCookie in newCookies)
            {
                Cookie oldCookie = PostHelper.FindCookie(loginUrl, newCookie.Name);
                if (oldCookie == null)
                {
                    PostHelper.SetCookie(new Cookie(newCookie.Name, newCookie.Value, "/", PostHelper.BrowseModel.Response.ResponseUri.Host));
                }
                else
                {
                    oldCookie.Value = newCookie.Value;
                }
            }
        }
        /// <summary>
        /// Fetches a fresh verification image, using the login variant of the image URL until
        /// _isLogin is set.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string keyValue = null;
            if (_isLogin)
            {
                keyValue = "";
            }
            else
            {
                keyValue = "verify=08login&";
            }
            // The "t" parameter is the qVb_t_t cookie value with "1" appended, for example cookie
            // "abc" gives t=abc1. Without that cookie it is a random non-negative integer.
            var cookie = PostHelper.FindCookie(loginUrl, "qVb_t_t");
            string cvalue = null;
            if (cookie != null)
            {
                cvalue = cookie.Value + "1";
            }
            else
            {
                cvalue = _ran.Next().ToString();
            }
            var imgUrl = "http://www.qzfc.com/tools/regcode.php?" + keyValue + "t=" + cvalue;
            var result = PostHelper.GetImage(imgUrl, loginUrl, null);
            // Merges cookies set by the image response so the later code check and form submit
            // carry them.
            GetCookie();
            return result;
        }
        //验证是否通过手机号注册账号
        private bool CheckMobile()
        {
            var info = PostHelper.DownloadString(GetContextUrl(loginUrl, "/user_edit.asp"));
            HousePostWebPage checkPage = HousePostWebPage.Create(info);
            var mobile = checkPage.GetFieldByName("sj");
            if (mobile != null)
            {
                return CheckMobileNo(mobile.FieldValue);
            }
            else
                return true;
        }
        /// <summary>
        /// Callback form of ReGetImageCode; it downloads the image synchronously and then invokes
        /// the callback with it.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }
        /// <summary>
        /// Posts the login form held in curPage and reports the outcome through LoginCallback.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("regcode", imgCode);
            }
            // Before login the "verify" field is always forced to "08login", whatever value the
            // page supplied.
            if (!_isLogin)
                curPage.SetValue("verify", "08login");
            string result = null;
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            // An action that begins with "?" is only a query string for the login script, so
            // "?a=1" becomes loginUrl followed by "?a=1". Any other action is resolved relative to
            // loginUrl.
            if (url.StartsWith("?"))
            {
                url = loginUrl + url;//不是子url
            }
            else
            {
                url = GetContextUrl(loginUrl, url);
            }
            PostHelper.PostForm(url, curPage, ref result);
            if (!string.IsNullOrEmpty(result))
            {
                // Only a reply containing the login-success text counts as success. Any other
                // non-empty reply goes to GetErrorMessage for a readable reason.
                if (result.Contains("登录成功"))
                {
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    var message = GetErrorMessage(result, "SubmitLogin");
                    LoginCallback(false, message);
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        /// <summary>
        /// Logs the full body, then tries each source in order: a single-quoted alert text, a
        /// double-quoted alert text, the first div with class "message" or a class containing
        /// "tipm_botmsg", and the first table with class "tabmain". If none of them yields text it
        /// returns StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string flag)
        {
            string message = null;
            LogManager.Error(Tag + flag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref message);
            if (string.IsNullOrEmpty(message))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref message);
            if (string.IsNullOrEmpty(message))
            {
                HtmlDocument doc = HtmlDocument.Create(body);
                List<HtmlElement> divs = doc.GetElementsByTagName("div");
                foreach (var div in divs)
                {
                    if (div.CssClass == "message" || CrawlHelper.ContainsString(div.CssClass, "tipm_botmsg"))
                    {
                        message = div.Text.Trim();
                        break;
                    }
                }
                if (string.IsNullOrEmpty(message))
                {
                    divs = doc.GetElementsByTagName("table");
                    foreach (var div in divs)
                    {
                        if (div.CssClass == "tabmain")
                        {
                            // Removes the table's "提示信息" heading text so only the message itself
                            // remains.
                            message = div.Text.Replace("提示信息", "").Trim();
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(message))
                    message = StringResource.FormError;
            }
            return message;
        }
        /// <summary>
        /// Delegates to the base check with the sale form URL and the estate-name label.
        /// PostHouseData uses the same label to recognise a loaded form.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(sellUrl, "小区名称");
        }
        /// <summary>
        /// Posts the listing form in curPage. Success ends the item with the listing's URL and id;
        /// other outcomes go through the pending code handler and PostNext or DoNext.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            // An empty code means the form had no verification field, so imgControlName is not
            // used.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue(imgControlName, imgCode);
            }
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            // The query-string action replaces CurUrl's own query, so CurUrl "a.php?action=x" with
            // action "?y" gives "a.php?y". Any other action is resolved against loginUrl.
            if (url.StartsWith("?"))
            {
                if (CurUrl.IndexOf('?') > -1)
                {
                    CurUrl = CurUrl.Substring(0, CurUrl.IndexOf('?'));
                }
                url = CurUrl + url;//不是子url
            }
            else
            {
                url = GetContextUrl(loginUrl, url);
            }
            string html = null;
            PostHelper.PostForm(url, curPage, ref html);
            if (!string.IsNullOrEmpty(html))
            {
                // The message is extracted before the success test because that test also looks
                // inside it, for the text about review or about the record being added.
                var message = GetErrorMessage(html, "SubmitPost");

                if (html.Contains("发布成功")
                    || html.Contains("添加完成") || message.Contains("审核") || message.Contains("添加完成"))
                {
                    //获取房源地址
                    var type = CurrentHouseData.DataType == HouseDataType.Sell ? "?action=chushouarchives&valid=1" : "?action=chuzuarchives&valid=1";
                    // Opens the list of valid sale or rental records. The first link whose href
                    // contains "php?aid=" or ".html" is taken as the new listing, and the id is
                    // the text between "aid-" and the next dot, so ".../aid-123.html" gives "123".
                    // If no link matches, both URL and id stay null.
                    var listUrl = "http://www.qzfc.com/adminm.php"+type;
                    html = PostHelper.DownloadString(listUrl);
                    HtmlDocument document = HtmlDocument.Create(html);
                    string dataUrl = null;
                    string dataId = null;
                    foreach (var a in document.GetElementsByTagName("a"))
                    {
                        var href = a.GetAttributeString("href", string.Empty);
                        if (href.Contains("php?aid=") || href.Contains(".html"))
                        {
                            dataUrl = GetContextUrl(CurUrl, href);
                            CrawlHelper.TrySubString(dataUrl, "aid-", ".", ref dataId);
                            break;
                        }
                    }

                    ItemPostStop(HousePostStatus.Create(true, dataUrl, dataId));
                }
                else
                {
                    // A verification-code complaint is sent to the waiting handler as a failure,
                    // and the handler is then cleared. The item is not moved on here.
                    if (message.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, message);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        // In any other failure a waiting handler is first told its code was fine
                        // and cleared, and then PostNext receives the extracted message.
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        PostNext(message);
                    }
                }
            }
            else
            {
                // An empty reply from the submit goes to DoNext without any error message.
                DoNext();
            }
        }
        /// <summary>
        /// Loads the sale or rental form matching the item's DataType, fills it and submits it
        /// either directly or after a verification code is entered.
        /// </summary>
        protected override void PostHouseData()
        {
            // Cleared so a previous item's verification field cannot carry over into this post.
            imgControlName = null;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                CurUrl = sellUrl;
            }
            else
            {
                CurUrl = rentUrl;
            }
            string body = PostHelper.DownloadString(CurUrl);
            if (!string.IsNullOrEmpty(body))
            {
                // The estate-name label shows that the posting form loaded. Any other page is
                // treated as an error page and its message is passed to PostNext.
                if (body.Contains("小区名称"))
                {
                    curPage = HousePostWebPage.Create(body);
                    // GetAreaInfo writes into curPage, so it must run after curPage is created. It
                    // also must run before the row loop, because curArea decides which rows the
                    // loop leaves alone.
                    GetAreaInfo();
                    // Each row is matched by the text of its first cell, or by the whole row text
                    // when it has no cells. Only the first matching branch in this chain applies
                    // to a row.
                    foreach (var tr in curPage.Form.GetElementsByTagName("tr"))
                    {
                        string text = null;
                        var tds = tr.GetElementsByTagName("td");
                        if (tds.Count > 0)
                        {
                            text = tds[0].Text;
                        }
                        else
                        {
                            text = tr.Text;
                        }
                        if (text.Contains("标题"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Title);
                        }
                        else if (text.Contains("小区名称"))
                        {
                            if (curArea == null)
                            {
                                curPage.SetValue("fmdata[lpmc]", CurrentHouseData.AreaName);
                            }
                        }
                        else if (text.Contains("区域"))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            if (curArea == null)
                            {
                                // Picks the region option whose text matches Wymc. If there is a
                                // second select, its value is set to "0".
                                curPage.SetSelectByText(selects[0], CurrentHouseData.Wymc, 1);
                                if (selects.Count > 1)
                                {
                                    curPage.SetFieldValue(selects[1], "0");
                                }
                            }
                        }
                        else if (text.Contains("地址"))
                        {
                            //直接 address的值
                            var inputs = tr.GetElementsByTagName("input");
                            if (curArea == null)
                            {
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.Address);
                            }
                        }
                        else if (text.Contains("租赁方式"))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            curPage.SetSelectByText(selects[0], CurrentHouseData.RentData.RentTypeString, 1);
                            var payment = CurrentHouseData.RentData.Payment;
                            // The payment option text is built from two counts; for example PayNum
                            // 3 and DepositNum 1 give "付3押1".
                            curPage.SetSelectByText(selects[1], "付" + payment.PayNum + "押" + payment.DepositNum, 1);
                        }
                        else if (text.Contains("用途"))
                        {
                            // Maps the subtype name to the site's wording ("普通住宅" to "公寓", "车位" to
                            // "车库", anything else unchanged). The value SelectCheckBox picks is
                            // then written into the row's first input.
                            var radioButtons = tr.GetElementsByTagName("input");
                            string type = CurrentHouseData.SubTypeName;
                            switch (type)
                            {
                                case "普通住宅":
                                    type = "公寓";
                                    break;
                                case "车位":
                                    type = "车库";//根据需要转换
                                    break;
                            }
                            var value = SelectCheckBox(radioButtons, type);
                            curPage.SetFieldValue(radioButtons[0], value);
                        }
                        else if (text.Contains("房龄"))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            if (selects.Count > 0)
                            {
                                curPage.SetFieldValue(selects[0], CurrentHouseData.HouseAge.ToString());
                            }
                            else
                            {
                                var inputs = tr.GetElementsByTagName("input");
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                            }
                        }
                        else if (text.Contains("户型") && !text.Contains("户型图"))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            var houseType = CurrentHouseData.HouseType;
                            if (selects.Count > 0)
                            {
                                // The five selects are filled in order with the counts of rooms,
                                // halls, toilets, kitchens and balconies.
                                curPage.SetSelectByText(selects[0], houseType.RoomCount.ToString(), 0);
                                curPage.SetSelectByText(selects[1], houseType.OfficeCount.ToString(), -1);
                                curPage.SetSelectByText(selects[2], houseType.ToiletCount.ToString(), -1);
                                curPage.SetSelectByText(selects[3], houseType.CookroomCount.ToString(), -1);
                                curPage.SetSelectByText(selects[4], houseType.BalconyCount.ToString(), -1);
                            }
                        }
                        else if (text.Contains("总价") || text.Contains("租金") || text.Contains("租价"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                        }
                        else if (text.Contains("面积"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (text.Contains("单价"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The unit price is Price × 10000 / BuildArea, truncated to an
                            // integer, so Price 150 and BuildArea 100 give 15000.
                            curPage.SetFieldValue(inputs[0], ((int)(CurrentHouseData.Price * 10000 / CurrentHouseData.BuildArea)).ToString());
                        }
                        else if (text.Contains("楼层"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The first input takes ProFloor and the second takes FloorNum.
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(inputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (text.Contains("装修程度") || text.Contains("类型/属性"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            var value = CurrentHouseData.ShortGanjiFitmentType;
                            // The fitment value "精" is sent as "高". The code then chooses a radio
                            // by the text that follows it, or falls back to a select when the row
                            // has no inputs.
                            if (value == "精") value = "高";
                            if (inputs.Count > 0)
                            {
                                curPage.SelectRadioByNextText(inputs[0], value, 0);
                            }
                            else
                            {
                                var selects = tr.GetElementsByTagName("select");
                                curPage.SetSelectByText(selects[0], value, 0);
                            }
                        }
                        else if (text.Contains("朝向"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.ShortHouseOri, 0);
                        }
                        else if (text.Contains("房屋配套"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The third input takes the rental amenity list. The first input takes
                            // the office or shop service list, or the villa amenity list,
                            // depending on SubType.
                            curPage.SelectedCheckboxByNextText(inputs[2], CurrentHouseData.RentData.HouseHave);
                            if (CurrentHouseData.SubType == HouseDataSubType.Office)
                            {
                                curPage.SelectedCheckboxByNextText(inputs[0], CurrentHouseData.OfficeData.BaseService);
                            }
                            else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                            {
                                curPage.SelectedCheckboxByNextText(inputs[0], CurrentHouseData.ShopData.BaseService);
                            }
                            else if (CurrentHouseData.SubType == HouseDataSubType.Villa)
                            {
                                curPage.SelectedCheckboxByNextText(inputs[0], CurrentHouseData.VillaData.HaveList);
                            }
                        }
                        else if (text.Contains("房源描述"))
                        {
                            var inputs = tr.GetElementsByTagName("textarea");
                            if (inputs.Count > 0)
                            {
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.Content);
                            }
                            else
                            {
                                // With no textarea the description goes straight to
                                // "fmdata[content]". The value of that field is replaced again
                                // after the image uploads.
                                curPage.SetValue("fmdata[content]", CurrentHouseData.Content);
                            }
                        }
                        else if (text.Contains("缩略图"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            if (curArea != null)
                            {
                                // The thumbnail row is filled only from the estate record and is
                                // left alone when no estate was found.
                                curPage.SetFieldValue(inputs[0], curArea["thumb"].ToString());
                            }
                        }
                        else if (text.Contains("电话"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], MobileNo);
                        }
                        else if (text.Contains("联系人"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], HouseGlobal.CurrentUser.DisplayName);
                        }
                        else if (text.Contains("验证码"))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            var imgControl = curPage.GetFieldByHtmlElement(inputs[0]);
                            // Records the verification field's name so that SubmitPost can fill it
                            // once the user has typed the code.
                            imgControlName = imgControl.FieldName;
                        }
                    }

                    List<HouseImage> images = CurrentHouseData.AllImages;
                    // Only the first five images are uploaded.
                    if (images.Count > 5)
                    {
                        images = images.GetRange(0, 5);
                    }
                    var htmlBuilder = new StringBuilder();
                    foreach (var image in images)
                    {
                        var imgData = new Dictionary<string, string>();
                        imgData["wmid"] = "0";
                        var imageUploadUrl = "http://www.qzfc.com/tools/upload.php?action=upload&type=image";
                        // A successful upload replies "0|" followed by the stored path, and the
                        // path with that prefix removed is used. Each success overwrites
                        // "fmdata[thumb]", so the last uploaded image becomes the thumbnail;
                        // failed uploads are skipped.
                        var path = UploadImage(image, imgData, null, imageUploadUrl, CurUrl, "Filedata", "image/pjpeg");
                        if (!string.IsNullOrEmpty(path) && path.StartsWith("0|"))
                        {
                            htmlBuilder.Append("<img src=\"" + path.Substring(2) + "\" alt='" + image.Title + "' /><br />");
                            curPage.SetValue("fmdata[thumb]", path.Substring(2));
                        }
                    }
                    // The image tags are placed before the description text, replacing any value
                    // set for "fmdata[content]" earlier.
                    curPage.SetValue("fmdata[content]", htmlBuilder.ToString() + CurrentHouseData.Content);

                    // With no verification field the form is submitted at once. Otherwise the user
                    // is shown a code image, and InputImageCodeCallback continues with SubmitPost
                    // when _isLogin is set.
                    if (string.IsNullOrEmpty(imgControlName))
                    {
                        SubmitPost(string.Empty);
                    }
                    else
                    {
                        UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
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
        /// <summary>
        /// Only checkbox inputs are considered. It returns the value of the first one whose
        /// following text contains the given text, or else the first checkbox's value, and null
        /// when the list has no checkboxes.
        /// </summary>
        private string SelectCheckBox(List<HtmlElement> list, string text)
        {
            string firstValue = null;
            string matchedValue = null;
            foreach (var item in list)
            {
                if (item.GetAttributeString("type", string.Empty).ToLower() == "checkbox")
                {
                    if (string.IsNullOrEmpty(firstValue))
                    {
                        firstValue = item.GetAttributeString("value", string.Empty);
                    }
                    if (CrawlHelper.ContainsString(curPage.GetValidNextNode(item).NodeText, text))
                    {
                        matchedValue = item.GetAttributeString("value", string.Empty);
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(matchedValue))
            {
                matchedValue = firstValue;
            }
            return matchedValue;
        }

        /// <summary>
        /// Looks up the estate by AreaName. The reply wraps JSON in a callback, so the text between
        /// "js_callback(" and ",'$_eZG')" is decoded as an array, and only its first record is used
        /// to fill the estate id, name, region ids, address and "dt" fields.
        /// </summary>
        private void GetAreaInfo()
        {
            curArea = null;
            var jsData = PostHelper.DownloadString("http://www.qzfc.com/etools/ajax.php?action=ajaxloupan&keywords=" + CurrentHouseData.AreaName + "&callback=$_eZG");
            string jsonData = null;
            if (CrawlHelper.TrySubString(jsData, "js_callback(", ",'$_eZG')", ref jsonData))
            {
                ArrayList result = JSON.JsonDecode(jsonData) as ArrayList;
                // A reply that does not decode to an array leaves the loop empty, and curArea
                // stays null.
                foreach (var item in result ?? new ArrayList())
                {
                    var estate = item as Hashtable;
                    curArea = estate;
                    curPage.SetValue("fmdata[pid]", estate["aid"].ToString());
                    curPage.SetValue("fmdata[lpmc]", estate["subject"].ToString());
                    curPage.SetValue("fmdata[ccid1]", estate["ccid1"].ToString());
                    curPage.SetValue("fmdata[ccid2]", estate["ccid2"].ToString());
                    curPage.SetValue("fmdata[address]", estate["address"].ToString());
                    curPage.SetValue("fmdata[dt]", estate["dt"].ToString());
                    break;
                }
            }
        }
        /// <summary>
        /// For each image, loads the upload page, copies all its fields and posts the image under
        /// the field name "_file" plus a random number. The stored file name is read from the
        /// window.file("...") call and added to curPage as an "image" field.
        /// </summary>
        private void UploadImage()
        {
            List<HouseImage> images = CurrentHouseData.AllImages;
            foreach (var image in images)
            {
                var htmlContent = PostHelper.DownloadString("http://user.0597ok.com/upimg.asp");
                HousePostWebPage imgPage = HousePostWebPage.Create(htmlContent);
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (var item in imgPage.Fields)
                {
                    values[item.FieldName] = item.FieldValue;
                }
                // Gives a number from 0 to 999, so field names run from "_file0" to "_file999".
                var index = _ran.Next(0, 1000);
                var url = GetContextUrl(CurUrl, imgPage.Form.GetAttributeString("action", string.Empty));
                htmlContent = UploadImage(image, values, null, url, CurUrl, "_file" + index, "image/pjpeg");

                string fileName = null;
                if (CrawlHelper.TrySubString(htmlContent, "window.file(\"", "\"", ref fileName))
                {
                    curPage.AddField(new TextField("image", fileName));
                }
            }
        }
        /// <summary>
        /// Returns false without any request when CurDataRefId is empty. Otherwise it posts the
        /// delete flag with neutral filter values and selectid[id] = id, and succeeds only if the
        /// reply contains the "文档操作完成" text.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            if (string.IsNullOrEmpty(CurDataRefId)) return false;

            string url = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell) url = "http://www.qzfc.com/adminm.php?action=chushouarchives&page=1"; else url = "http://www.qzfc.com/adminm.php?action=chuzuarchives&page=1";
            string result = string.Empty;
            curPage = new HousePostWebPage();
            curPage.SetValue("arcdeal[delete]", "1");
            curPage.SetValue("bsubmit", "提交");
            curPage.SetValue("ccid1", "0");
            curPage.SetValue("ccid9", "0");
            curPage.SetValue("ccid12", "0");
            curPage.SetValue("ccid19", "0");
            curPage.SetValue("checked", "-1");
            curPage.SetValue("indays", "0");
            curPage.SetValue("keyword", "");
            curPage.SetValue("order", "0");
            curPage.SetValue("outdays", "0");
            curPage.SetValue("selectid[" + CurDataRefId + "]", CurDataRefId);
            curPage.SetValue("shi", "-1");
            curPage.SetValue("ting", "-1");
            curPage.SetValue("valid", "1");
            PostHelper.PostForm(url, url, curPage, null, ref result);
            if (result.Contains("文档操作完成")) { return true; }
            else { LogManager.Error(Tag + "RemoteDeleteHouseData:" + result); return false; }
        }

        /// <summary>
        /// Ends the item as a success when the remote delete works; otherwise PostNext receives
        /// "删除失败".
        /// </summary>
        protected override void DeleteHouseData()
        {
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        /// <summary>
        /// Posts the same management form as the delete, with the re-add flag "arcdeal[readd]"
        /// instead of the delete flag. Success is detected by the same "文档操作完成" text.
        /// </summary>
        protected override void RefreshHouseData()
        {
            string url = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell) url = "http://www.qzfc.com/adminm.php?action=chushouarchives&page=1"; else url = "http://www.qzfc.com/adminm.php?action=chuzuarchives&page=1";
            string result = string.Empty;
            curPage = new HousePostWebPage();
            curPage.SetValue("arcdeal[readd]", "1");
            curPage.SetValue("bsubmit", "提交");
            curPage.SetValue("ccid1", "0");
            curPage.SetValue("ccid9", "0");
            curPage.SetValue("ccid12", "0");
            curPage.SetValue("ccid19", "0");
            curPage.SetValue("checked", "-1");
            curPage.SetValue("indays", "0");
            curPage.SetValue("keyword", "");
            curPage.SetValue("order", "0");
            curPage.SetValue("outdays", "0");
            curPage.SetValue("selectid[" + CurDataRefId + "]", CurDataRefId);
            curPage.SetValue("shi", "-1");
            curPage.SetValue("ting", "-1");
            curPage.SetValue("valid", "1");
            PostHelper.PostForm(url, url, curPage, null, ref result);
            if (result.Contains("文档操作完成"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string message = string.Empty;
                // The failure message is taken first from an alert, then from the centred result
                // cell up to its "<br>". If neither gives text, the fallback "刷新失败" is used.
                CrawlHelper.TrySubString(result, "alert('", "'", ref message);
                if (string.IsNullOrEmpty(message)) CrawlHelper.TrySubString(result, "<td height=\"120\" align=\"center\" valign=\"middle\">", "<br>", ref message);
                if (string.IsNullOrEmpty(message)) message = "刷新失败";
                PostNext(message);
            }
        }
    }
}
