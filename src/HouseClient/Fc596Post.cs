/*
 * Automates one listing site through a cookie-carrying form session. LoginProc posts the login
 * form, follows the script redirect in the reply, and stores the h_auth cookie through GetCookie.
 * PostHouseData loads the add form that matches the data type, fills it row by row by matching
 * label text against CurrentHouseData, and uploads up to five images whose returned urls become
 * extra fields. It then restores the h_auth cookie and posts the form after a one-minute pause,
 * and on success reads the listing id from the management page. Delete and refresh first load the
 * management page chosen by getMgrUrl and then post to it, and every outcome is reported through
 * LoginCallback, ItemPostStop or PostNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Openlab.Utils.Html;
using Openlab.Utils;
using System.IO;
using Openlab.Utils.Net;
using System.Threading;
using System.Web;

namespace HouseClient
{
    /// <summary>
    /// curPage is shared by LoginProc, PostHouseData and RefreshHouseData, and each of them
    /// replaces it. _h_auth carries a cookie value from login to the later listing post.
    /// </summary>
    public class Fc596Post :HousePostBase
    {
        /// <summary>
        /// Only the login form is fetched from here. The filled form is posted to login-new.php
        /// instead.
        /// </summary>
        string loginUrl = "http://www.596fc.com/member/login.php";
        HousePostWebPage curPage = null;
        string sCookies = string.Empty;
        String Tag = "Fc596Post.";
        public Fc596Post()
            : base(Encoding.GetEncoding("gb2312"))
        {
        }

        /// <summary>
        /// Reads the Set-Cookie header of whatever response BrowseModel holds last, so it must run
        /// straight after the request whose cookies are wanted. A cookie name containing "h_auth"
        /// is also copied into _h_auth. Names that are not yet known are added with path "/" and
        /// the site's www domain. Known names only get their value overwritten and keep their
        /// existing domain and path.
        /// </summary>
        private void GetCookie()
        {
            CookieCollection newCookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            foreach (Cookie newCookie in newCookies)
            {
                Cookie oldCookie = PostHelper.FindCookie("http://www.596fc.com/", newCookie.Name);
                if (CrawlHelper.ContainsString(newCookie.Name, "h_auth"))
                {
                    _h_auth = newCookie.Value;
                }

                if (oldCookie == null)
                {
                    PostHelper.SetCookie(new Cookie(newCookie.Name, newCookie.Value, "/", ".www.596fc.com"));
                }
                else
                {
                    oldCookie.Value = newCookie.Value;
                }
            }
        }

        protected override void LoginProc()
        {
            // The login page is downloaded first so that the form's existing fields are carried
            // into the post.
            string html = PostHelper.DownloadString(loginUrl);
            if (!string.IsNullOrEmpty(html))
            {
                // Only these four fields are overwritten. Every other field parsed from the login
                // page is posted back as it was found.
                curPage = HousePostWebPage.Create(html);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                curPage.SetValue("cookietime", "864000");
                curPage.SetValue("dosubmit", "登 录");

                string url = "http://www.596fc.com/member/login-new.php";
                // PostForm writes the response body back into html, which replaces the login page
                // markup.
                PostHelper.PostForm(url, curPage, ref html);

                if (!string.IsNullOrEmpty(html))
                {
                    if (html.Contains("登录成功"))
                    {
                        // GetCookie runs before the redirect download below because it reads the
                        // headers of the most recent response, which must still be the login post.
                        GetCookie();

                        string targeturl = string.Empty;

                        // The redirect target is the text between "redirect('" and "')" in the
                        // reply, resolved against the post url by GetContextUrl. The response to
                        // that download is not checked before success is reported.
                        CrawlHelper.TrySubString(html, "redirect('", "')", ref targeturl);

                        targeturl = GetContextUrl(url, targeturl);
                        PostHelper.DownloadString(targeturl);
                        
                        LoginCallback(true, string.Empty);
                    }
                    else
                    {
                        string errorTag = null;
                        // The error text is first cut from the "友好提示" title block up to the first
                        // "<li><a", then narrowed to its first <li> item. When the block is
                        // missing, the generic StringResource.FormError is reported and the whole
                        // page is logged.
                        CrawlHelper.TrySubString(html, @"<div id=""title"">友好提示", "<li><a", ref errorTag);
                        if (string.IsNullOrEmpty(errorTag))
                        {
                            errorTag = StringResource.FormError;
                                LogManager.Error(Tag + "LoginProc:" + html);
                        }
                        else
                        {
                            CrawlHelper.TrySubString(errorTag, "<li>", "</li>", ref errorTag);
                        }
                        LoginCallback(false, errorTag);
                    }
                }
                else
                {
                    // An empty reply to the login post and an empty login page (below) both report
                    // the same network message.
                    LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        

        /// <summary>
        /// The session counts as logged in when the sale add-form page shows the "小区名称：" label, the
        /// same marker PostHouseData checks before filling.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(sellUrl, "小区名称：");
        }
        string sellUrl = "http://www.596fc.com/house/frontmgr.php?action=add&type=4";

        string rentUrl = "http://www.596fc.com/house/frontmgr.php?action=add&type=1";
        protected override void PostHouseData()
        {
            // Sale data uses form type=4, rent data uses type=3 when RentTypeString is "合租" and
            // type=1 otherwise. getMgrUrl repeats this choice for the management list.
            if (CurrentHouseData.DataType == HouseDataType.SaleData)
                CurUrl = sellUrl;
            else
            {
                if (CurrentHouseData.RentData.RentTypeString == "合租")
                    CurUrl = "http://www.596fc.com/house/frontmgr.php?action=add&type=3";
                else
                    CurUrl = rentUrl;
            }
            string html = PostHelper.DownloadString(CurUrl);
            if (!string.IsNullOrEmpty(html))
            {
                // A page without the "小区名称：" label is treated as an error page and handed to
                // GetErrorMsg.
                if (html.Contains("小区名称："))
                {

                    curPage = HousePostWebPage.Create(html);


                    List<HtmlElement> eles = null;

                    // The dosubmit value is read from the page script that assigns
                    // document.form1.dosubmit.value, with an empty string when no such assignment
                    // is found.
                    string dosubmit = HouseHelper.Instance.GetValueByParamName(html, "document.form1.dosubmit.value", string.Empty);
                    curPage.SetValue("dosubmit", dosubmit);
                    foreach (HtmlElement ele in curPage.Form.GetElementsByTagName("tr"))
                    {
                        // Ordinary spaces, non-breaking spaces (char 160) and full-width spaces
                        // are removed before matching, so a row reading "小 区名称：" still matches
                        // "小区名称：". The whole row text is matched, so a row holding several labels
                        // takes the first branch in the order below.
                        string title = ele.Text.Replace(" ", "").Replace(Convert.ToChar(160).ToString(), "").Replace("　", "");
                        if (title.Contains("小区名称："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // The area name is passed through CrawlHelper.SubString with a limit
                            // of 6 before filling the first input.
                            curPage.SetFieldValue(eles[0], CrawlHelper.SubString(CurrentHouseData.AreaName, 6));
                        }
                        else if (title.Contains("详细地址：") || title.Contains("位置："))
                        {
                            eles = ele.GetElementsByTagName("select");
                            // When Wymc matches no option, SetSelectByText is given fallback index
                            // 1. The address goes into the row's first text input.
                            curPage.SetSelectByText(eles[0], CurrentHouseData.Wymc, 1);

                            eles = ele.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], CurrentHouseData.Address);
                        }
                        else if (title.Contains("户型："))
                        {
                            // The row must hold at least four selects, filled in order with the
                            // room, office, toilet and balcony counts.
                            eles = ele.GetElementsByTagName("select");
                            HouseType housetype = CurrentHouseData.HouseType;
                            // Room count uses fallback -1, which leaves the select as it is when no
                            // option matches; the other counts fall back to the first option.
                            curPage.SetSelectByText(eles[0], housetype.RoomCount.ToString(), -1);
                            curPage.SetSelectByText(eles[1], housetype.OfficeCount.ToString(), 0);
                            curPage.SetSelectByText(eles[2], housetype.ToiletCount.ToString(), 0);
                            curPage.SetSelectByText(eles[3], housetype.BalconyCount.ToString(), 0);
                        }
                        else if (title.Contains("楼层："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // The first input gets the listing's own floor (ProFloor) and the
                            // second gets FloorNum.
                            curPage.SetFieldValue(eles[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(eles[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (title.Contains("面积："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // The cast to int drops the fraction, so a BuildArea of 89.7 is posted
                            // as "89".
                            curPage.SetFieldValue(eles[0], ((int)(CurrentHouseData.BuildArea)).ToString());
                        }
                        else if (title.Contains("年份："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], CurrentHouseData.HouseAge.ToString());
                        }

                        else if (title.Contains("产权："))
                        {
                            // The first select is fixed to "商品房" and the second takes the payment
                            // method. The optional input, when present, also gets HouseAge.
                            eles = ele.GetElementsByTagName("select");
                           // Payment method is "按揭" only when the Mortgaged flag is set; any
                           // other value gives "一次性".
                           string payment= (CurrentHouseData.HouseExtType & HouseExtType.Mortgaged) == HouseExtType.Mortgaged ? "按揭" : "一次性";

                            curPage.SetSelectByText(eles[0], "商品房", -1);
                             curPage.SetSelectByText(eles[1], payment, 0);

                             eles = ele.GetElementsByTagName("input");

                             if (eles.Count > 0)
                             {
                                 curPage.SetFieldValue(eles[0], CurrentHouseData.HouseAge.ToString());
                             }

                        }
                        else if (title.Contains("价格："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // Price is posted as stored, and the unit select is set to "万元" with
                            // fallback index 1.
                            curPage.SetFieldValue(eles[0], CurrentHouseData.Price.ToString());
                            eles = ele.GetElementsByTagName("select");
                            curPage.SetSelectByText(eles[0], "万元", 1);
                        }
                        else if (title.Contains("租金："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], CurrentHouseData.Price.ToString());
                        }
                        else if (title.Contains("类型："))
                        {
                            eles = ele.GetElementsByTagName("select");
                           
                            string subTypeName =  CurrentHouseData.SubTypeName;

                            // Layouts differ by select count. With four or more selects, index 1
                            // is structure (Jzjg), then decoration and orientation at 2 and 3.
                            // With three selects, decoration and orientation sit at 1 and 2.
                            curPage.SetSelectByText(eles[0], subTypeName, -1); 
                            if (eles.Count > 3)
                            {
                                curPage.SetSelectByText(eles[1], CurrentHouseData.Jzjg, 1);
                                curPage.SetSelectByText(eles[2], CurrentHouseData.ShortGanjiFitmentType, 1);
                                curPage.SetSelectByText(eles[3], CurrentHouseData.ShortHouseOri, 1);
                            }
                            else
                            {
                                curPage.SetSelectByText(eles[1], CurrentHouseData.ShortGanjiFitmentType, 1);
                                curPage.SetSelectByText(eles[2], CurrentHouseData.ShortHouseOri, 1);
                            }
                        }
                        else if (title.Contains("房屋结构："))
                        {
                            eles = ele.GetElementsByTagName("select");
                            curPage.SetSelectByText(eles[0], CurrentHouseData.Jzjg, -1); 
                        }
                        else if (title.Contains("产权属性："))
                        {
                            eles = ele.GetElementsByTagName("select");
                            curPage.SetSelectByText(eles[0], CurrentHouseData.Privilege, -1);
                        }
                        else if (title.Contains("房屋装修："))
                        {
                            eles = ele.GetElementsByTagName("select");
                            string fitment = CurrentHouseData.ShortGanjiFitmentType;
                            // Maps the short decoration code onto this form's wording: "毛" stays
                            // "毛", "简" becomes "普通", "精" or "豪" become "高档", and any other value,
                            // null included, becomes "中档".
                            switch (fitment)
                            {

                                case "毛":
                                    fitment = "毛";
                                    break;
                                case "简":
                                    fitment = "普通";
                                    break;

                                case "精":
                                case "豪":
                                    fitment = "高档";
                                    break;
                                default:
                                    fitment = "中档";
                                    break;
                        
                            }
                            curPage.SetSelectByText(eles[0], fitment, 1);

                            // The second select takes the orientation and falls back to the first
                            // option.
                            curPage.SetSelectByText(eles[1], CurrentHouseData.ShortHouseOri, 0); 
                        
                        }
                        else if (title.Contains("基础："))
                        { 
                            // "水" and "电" are added to a copy of the house data's HouseHave list,
                            // so the stored data and later rows such as "配套：" stay as they were.
                            eles = ele.GetElementsByTagName("input");
                            List<string> houseHave = new List<string>(CurrentHouseData.RentData.HouseHave) { "水", "电" };
                            curPage.SelectedCheckboxByNextText(eles[0], houseHave);
                        }
                        else if (title.Contains("特色："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // Traffic is split on commas and at most three pieces are kept, posted
                            // as features_1 to features_3. For example "a,b,c,d" gives
                            // features_1=a, features_2=b, features_3=c and drops d.
                            var traffics = new List<string>(CurrentHouseData.Traffic.Split(new char[] { ',' }));
                            if (traffics.Count > 3)
                            {
                                traffics = traffics.GetRange(0, 3);
                            }
                            int i = 1;
                            foreach (var s in traffics)
                            {
                                curPage.SetValue("features_" + i.ToString(), s);
                                i++;
                            }

                        }
                        else if (title.Contains("配套：") || title.Contains("家电："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // This row uses the HouseHave list as stored, without the "水" and "电"
                            // added for the "基础：" row.
                            curPage.SelectedCheckboxByNextText(eles[0], CurrentHouseData.RentData.HouseHave);
                        }

                        else if (title.Contains("标题："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // The title is limited to 20 and the description below to 300 through
                            // CrawlHelper.SubString.
                            curPage.SetFieldValue(eles[0], CrawlHelper.SubString(CurrentHouseData.Title,20));
                        }
                        else if (title.Contains("房源描述：")||title.Contains("介绍：") )
                        {
                            eles = ele.GetElementsByTagName("textarea");
                            curPage.SetFieldValue(eles[0], CrawlHelper.SubString(CurrentHouseData.ContentText, 300));
                        }
                        else if (title.Contains("联系人："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            // The contact name and telephone come from HouseGlobal.CurrentUser,
                            // while the mobile number comes from MobileNo.
                            curPage.SetFieldValue(eles[0], HouseGlobal.CurrentUser.DisplayName);
                        }
                        else if (title.Contains("手机："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], MobileNo);
                        }
                        else if (title.Contains("电话："))
                        {
                            eles = ele.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], HouseGlobal.CurrentUser.Telephone);
                        }
                    }
                    List<HouseImage> imgs = this.CurrentHouseData.AllImages;

                    // Only the first five images of AllImages are uploaded, one request each and
                    // in list order, to /swfupload.php resolved against CurUrl.
                    if (imgs.Count > 5)
                    {
                        imgs = imgs.GetRange(0, 5);
                    }

                    string uri = GetContextUrl(CurUrl, "/swfupload.php");
                    foreach (HouseImage img in imgs)
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        // These are the multipart form fields sent with each file. Filename is the
                        // local file's name without its directory.
                        dic.Add("Upload", "Submit Query");
                        dic.Add("filetype", "*.jpg;*.jpeg");
                        dic.Add("keyid", "house");
                        dic.Add("type", "thumb");
                        dic.Add("save", "1");
                        dic.Add("Filename", System.IO.Path.GetFileName(img.LocalImage));

                        Dictionary<string, string> requestHeader = new Dictionary<string, string>();
                        requestHeader.Add("User-Agent", "Shockwave Flash");
                        // Each upload sends the file under the field name "Filedata" as
                        // application/octet-stream, with the "Shockwave Flash" user agent set
                        // above.
                        string ret = UploadImage(img, dic, requestHeader, uri, CurUrl, "Filedata", "application/octet-stream");
                        if (!string.IsNullOrEmpty(ret))
                        {
                            // The upload response is expected to be JSON with a "url" key. Each
                            // returned url becomes its own "house[imgs][]" field, so several
                            // photos post as repeated values of that name. A response that is not
                            // a JSON object, or that lacks "url", adds no photo.
                            Hashtable hs = JSON.JsonDecode(ret) as Hashtable;
                            if (hs != null && hs["url"] != null)
                            {
                                TextField f = new TextField("house[imgs][]", hs["url"].ToString());
                                curPage.AddField(f);
                            }
                        }
                    }
                    // The post target is the form's action attribute, or an empty string when the
                    // form has none.
                    string postUrl = curPage.Form.GetAttributeString("action", string.Empty);

                    // The h_auth value saved by GetCookie at login is set again under the
                    // .596fc.com domain just before the listing is posted.
                    PostHelper.SetCookie("/", ".596fc.com", "h_auth", _h_auth);


                    // After the row loop, the property and payment selects are set again by field
                    // name. This covers forms whose row label did not match "产权：".
                    TextField field = curPage.GetFieldByName("house[chanquan]");
                    if (field != null)
                    {
                        curPage.SetSelectByText(field.Ele, "商品房", -1);

                      string  payment= (CurrentHouseData.HouseExtType & HouseExtType.Mortgaged) == HouseExtType.Mortgaged ? "按揭" : "一次性";

                        TextField field2 = curPage.GetFieldByName("house[certificates]"); 
                        curPage.SetSelectByText(field2.Ele, payment, 0);
                       
                    }


                    Dictionary<string, string> header = new Dictionary<string, string>();
                    header["Accept"] = "text/html, application/xhtml xml, */*";
                    // Blocks the calling thread for 60 seconds before the post. KeepAlive is
                    // switched on only for this one request and turned off after it.
                    Thread.Sleep(60000);
                    PostHelper.BrowseModel.KeepAlive = true;
                    PostHelper.PostForm(postUrl, CurUrl, curPage,  header, ref html);
                    PostHelper.BrowseModel.KeepAlive = false;
                    if (!string.IsNullOrEmpty(html))
                    {
                        // Success is detected by "发布成功" in the reply. The management list is then
                        // loaded to find the new listing's id.
                        if (html.Contains("发布成功"))
                        {
                            string mgrUrl = getMgrUrl();
                            
                            
                            html = PostHelper.DownloadString(mgrUrl, CurUrl);
                            string url = null;
                            string id = null;
                            // When the list page reports "无权限进行此操作", the id lookup is skipped but
                            // success is still reported.
                            if (!html.Contains("无权限进行此操作"))
                            {
                                if (!string.IsNullOrEmpty(html))
                                {
                                    HtmlDocument doc = HtmlDocument.Create(html);
                                    foreach (HtmlElement ele in doc.GetElementsByTagName("a"))
                                    {
                                        // The first link whose text is exactly "刷新" is taken, and
                                        // its href's id parameter becomes the listing id.
                                        if (ele.Text == "刷新")
                                        {
                                            string href = ele.GetAttributeString("href", string.Empty);

                                            id = HouseHelper.Instance.GetUrlParamByName(href, "id");
                                            break;
                                        }

                                    }
                                }
                            }
                            // Success is reported whether or not an id was found. url is never
                            // assigned on this path, so it stays null.
                            ItemPostStop(HousePostStatus.Create(true, url, id));
                        }
                        else
                        {
                            // The tag passed to GetErrorMsg tells the two failure points apart in
                            // the error log.
                            string error = GetErrorMsg(html,"PostHouseData 2");

                            PostNext(error);

                        }
                    }
                    else
                    {
                        PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                    }
                }
                else
                {
                    string error = GetErrorMsg(html, "PostHouseData");

                    PostNext(error);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Builds a user-facing error from a failed page and always logs the body. If an element
        /// with id flash-message exists, its trimmed text is used, then replaced by the body's
        /// first &lt;li&gt;…&lt;/li&gt; text when TrySubString finds one. Otherwise FormError is
        /// set and the first alert('…') text is tried. A still-empty result falls back to the body
        /// itself in lower case when shorter than 60 characters, for example "error" stays "error",
        /// and then to FormError again.
        /// </summary>
        string GetErrorMsg(string body,string tag)
        {
              string error = null;
              HtmlDocument  doc = HtmlDocument.Create(body);
                 HtmlElement ele = doc.GetElementById("flash-message");

                 if (ele != null)
                 {
                     error = ele.Text.Trim();
                 }

                LogManager.Error(Tag + tag + ":" + body);
                if (string.IsNullOrEmpty(error))
                {
                    error = StringResource.FormError;
                        LogManager.Error(Tag + tag + ":" + body);

                    CrawlHelper.TrySubString(body, "alert('", "'", ref error);

                    if (string.IsNullOrEmpty(error) && body.Length < 60)
                    {
                        error = body.ToLower();
                    }

                    if (string.IsNullOrEmpty(error))
                    {
                        error = StringResource.FormError;
                    }
                }
                else
                {
                    CrawlHelper.TrySubString(body, "<li>", "</li>", ref error);

                }
                return error;
        }

        /// <summary>
        /// Set by GetCookie during login and written back as a cookie before the listing post.
        /// </summary>
        string _h_auth = string.Empty;

        /// <summary>
        /// Uses the same type choice as the add form (sale 4, shared rent 3, other rent 1) but
        /// points at the management list instead of the add form.
        /// </summary>
        string getMgrUrl()
        {
            string mgrUrl = string.Empty;

            if (CurrentHouseData.DataType == HouseDataType.SaleData)
                mgrUrl = "http://www.596fc.com/house/frontmgr.php?type=4";
            else
            {
                if (CurrentHouseData.RentData.RentTypeString == "合租")
                    mgrUrl = "http://www.596fc.com/house/frontmgr.php?type=3";
                else
                    mgrUrl = "http://www.596fc.com/house/frontmgr.php?type=1";
                
            }

            return mgrUrl;
        }

        /// <summary>
        /// Returns false at once without a CurDataRefId. Otherwise the management list is loaded
        /// with CurUrl before an empty form is posted to the delete url for that house id. Only a
        /// reply containing "删除成功" counts as deleted, and any other reply is logged.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            if (string.IsNullOrEmpty(CurDataRefId))
                return false;
            
            string mgrUrl = getMgrUrl();
            PostHelper.DownloadString(mgrUrl, CurUrl);

            string deleteUrl = "http://www.596fc.com/house/frontmgr.php?action=delete&houseid=" + CurDataRefId;

            string ret = string.Empty;
            HousePostWebPage postdata = new HousePostWebPage();
            PostHelper.PostForm(deleteUrl, deleteUrl, postdata, null, ref ret);
            if (ret.Contains("删除成功"))
            {

                return true;
            }
            else
            {
                LogManager.Error(Tag + "RemoteDeleteHouseData:" + ret);
                return false;
            }
        }

        protected override void DeleteHouseData()
        {
            // The boolean result becomes either a finished item or PostNext with "删除失败".
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", ""));
            }
            else
            {
                PostNext("删除失败");
            }
            
        }
        protected override void RefreshHouseData()
        {
            string mgrUrl = getMgrUrl();
            // The management list is loaded before the batch action is posted, the same order used
            // for deletion.
            PostHelper.DownloadString(mgrUrl, CurUrl);

            string refreshUrl = "http://www.596fc.com/house/frontmgr.php?action=multi";

            string ret = string.Empty;
            // This replaces the shared curPage with a new form that holds only the batch-refresh
            // fields. multi[] carries the single listing id.
            curPage = new HousePostWebPage();
            curPage.SetValue("multi[]", CurDataRefId);
            curPage.SetValue("page", "");
            curPage.SetValue("submulti", "批量刷新");

            PostHelper.PostForm(refreshUrl, refreshUrl, curPage, null, ref ret);
            // Success requires "刷新成功" in the reply. Otherwise the first alert('…') text is
            // reported, or "刷新失败" when none is found.
            if (ret.Contains("刷新成功"))
            {

                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string faultString = string.Empty;
                CrawlHelper.TrySubString(ret, "alert('", "'", ref  faultString);
                if (faultString == "")
                    faultString = "刷新失败";
                    PostNext(faultString);
            }
        }
    }

}
