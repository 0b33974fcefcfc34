/*
 * Drives one listing site through its web forms: logging in, publishing a sale or rent listing,
 * and deleting or refreshing a listing by its site id. Each step downloads a page, parses a form
 * out of it into the shared curPage field, fills fields from CurrentHouseData, and posts the form
 * back through PostHelper. Publishing first resolves the estate by a JSON lookup or, failing that,
 * by zone and area selects. It then fills the form row by row, uploads up to six images and adds
 * their ids to the form before the final post. Outcomes go out through LoginCallback, ItemPostStop
 * or PostNext rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Openlab.Utils.Html;
using Openlab.Utils;

namespace HouseClient
{
    /// <summary>
    /// 厦门巡捕房
    /// </summary>
    public class CnHousePost : HousePostBase
    {
        /// <summary>
        /// Used as the page the login form is read from, and as the base for resolving both the
        /// form action and the redirect target.
        /// </summary>
        private string loginUrl = "http://fz.cnhouse.com/index.php?do=login";

        /// <summary>
        /// 当前页面
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Prefix for log entries from this class, e.g. "CnHousePost.LoginProc:" followed by the
        /// page text.
        /// </summary>
        private string Tag = "CnHousePost.";

        /// <summary>
        /// The sale and rent form pages. PostHouseData picks one into CurUrl by DataType, and
        /// CheckLogin probes the sale page. The final form action, the upload endpoint and the
        /// image info calls are all resolved against whichever page is in CurUrl.
        /// </summary>
        private string rentUrl = "http://fz.cnhouse.com/index.php?do=member&act=form&cn=rent";
        private string sellUrl = "http://fz.cnhouse.com/index.php?do=member&act=form&cn=sale";

        /// <summary>
        /// 小区编号
        /// </summary>
        private string areaId = string.Empty;

        /// <summary>
        /// Passes UTF-8 to the base class as this site's encoding.
        /// </summary>
        public CnHousePost()
            : base(Encoding.UTF8)
        {

        }

        /// <summary>
        /// 登录的业务逻辑处理
        /// </summary>
        protected override void LoginProc()
        {
            // An empty reply means the page could not be fetched; each branch below ends in
            // exactly one LoginCallback call, so the caller always hears back.
            string html = this.PostHelper.DownloadString(this.loginUrl);

            if (!string.IsNullOrEmpty(html))
            {
                // Takes the form at index 2 of the page; the username and userpass fields set next
                // must belong to that form.
                string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 2);

                curPage = HousePostWebPage.Create(formHtml);

                curPage.SetValue("username", this.CurrentSiteUser.UserName);
                curPage.SetValue("userpass", this.CurrentSiteUser.Password);

                // The action attribute may be relative, so it is resolved against loginUrl before
                // posting; the reply overwrites html.
                String actionUrl = curPage.Form.GetAttributeString("action", string.Empty);
                actionUrl = GetContextUrl(this.loginUrl, actionUrl);
                this.PostHelper.PostForm(actionUrl, curPage, ref html);

                if (!string.IsNullOrEmpty(html))
                {
                    string url = null;
                    // An accepted login answers with a script redirect whose target is the text
                    // between ".href='" and the next quote. A reply without it is logged in full
                    // and reported as a form error.
                    if (CrawlHelper.TrySubString(html, ".href='", "'", ref url))
                    {
                        // Only a redirect ending in do=member, compared in lower case, leads to
                        // the member page check; any other target is reported with LoginErrorUser.
                        if (url.ToLower().EndsWith("do=member"))
                        {
                            //在这里跳转
                            html = this.PostHelper.DownloadString(GetContextUrl(this.loginUrl, url));

                            // The member page is checked in order: not reached first, then not yet
                            // verified, then a personal account without publishing rights, and
                            // only otherwise a success.
                            if (string.IsNullOrEmpty(html))
                            {
                                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
                            }
                            else if (html.Contains("没有通过验证"))
                            {
                                LoginCallback(false, "您还没有通过验证，请登录巡捕房认证信息");
                            }
                            else if (html.Contains("委托经纪人"))
                            {
                                LoginCallback(false, "您是个人用户，不具有发布权限");
                            }
                            else
                            {
                                LoginCallback(true, string.Empty);
                            }
                        }
                        else
                        {
                            LoginCallback(false, StringResource.LoginErrorUser);
                        }
                    }
                    else
                    {
                        LogManager.Error(Tag + "LoginProc:" + html);
                        LoginCallback(false, StringResource.FormError);
                    }
                }
                else
                {
                    LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// 检测是否登录
        /// </summary>
        /// <returns></returns>
        public override bool CheckLogin()
        {
            // Passes the sale form page and its price label to the base overload, which decides
            // from them whether the session is logged in.
            return this.CheckLogin(sellUrl, "售价：");
        }

        /// <summary>
        /// 发布内容数据
        /// </summary>
        protected override void PostHouseData()
        {
            //在此处完成所有数据验证、从网站对应地方获取所需数据等工作。

            this.CurUrl = (this.CurrentHouseData.DataType == HouseDataType.Sell) ? this.sellUrl : this.rentUrl;

            string html = this.PostHelper.DownloadString(this.CurUrl);

            // The chosen form page must contain the area label "面积："; otherwise the form is not
            // filled and control drops to the checks after this block.
            if (!string.IsNullOrEmpty(html) && html.Contains("面积："))
            {
                // As at login, the form to fill is the one at index 2 of the page.
                string formHtml = HousePostWebPage.GetFormHtmlByIndex(html, 2);

                this.curPage = HousePostWebPage.Create(formHtml);

                // Must run after curPage is created, because it writes the estate name and then
                // either eeid or replacement zone and area selects into it.
                GetAreaInfo();

                //有效期30天
                curPage.SetValue("enddtdays", "30");

                //设置内容
                foreach (HtmlElement tr in this.curPage.Form.GetElementsByTagName("tr"))
                {
                    // Each table row is identified by its label text, and the first matching
                    // branch fills the row's inputs or selects by position. For example, the
                    // structure row is expected to hold four inputs taking RoomCount, OfficeCount,
                    // ToiletCount and BalconyCount in that order.
                    string text = tr.Text;

                    if (text.Contains("物业类型："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(itList[0], this.CurrentHouseData.SubTypeName, 0);
                    }
                    else if (text.Contains("面积："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(itList[0], this.CurrentHouseData.BuildArea.ToString());
                    }
                    else if (text.Contains("结构："))
                    {
                        //结构
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        HouseType itType = this.CurrentHouseData.HouseType;

                        curPage.SetFieldValue(itList[0], itType.RoomCount.ToString());
                        curPage.SetFieldValue(itList[1], itType.OfficeCount.ToString());
                        curPage.SetFieldValue(itList[2], itType.ToiletCount.ToString());
                        curPage.SetFieldValue(itList[3], itType.BalconyCount.ToString());
                    }
                    else if (text.Contains("租金："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        // The rent goes to the row's first input, and the payment method is chosen
                        // in the row's first select by its option text.
                        curPage.SetFieldValue(itList[0], this.CurrentHouseData.Price.ToString());
                        //付款方式
                        itList = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(itList[0], CurrentHouseData.RentData.Payment.ToGanjiString(), -1);
                    }
                    else if (text.Contains("售价："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(itList[0], this.CurrentHouseData.Price.ToString());

                        //价格方式
                        itList = tr.GetElementsByTagName("select");
                        // The price mode select is set to the option text "实收" for every sale
                        // listing.
                        curPage.SetSelectByText(itList[0], "实收", 1);
                    }
                    else if (text.Contains("楼层："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        // ProFloor goes to the first input and FloorNum to the second; FloorNum
                        // also drives the elevator flag below.
                        curPage.SetFieldValue(itList[0], this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(itList[1], this.CurrentHouseData.HouseFloor.FloorNum.ToString());

                        //电梯
                        bool have = false;
                        // Elevator flag: an apartment counts as having one when FloorNum exceeds 8
                        // (9 gives true, 8 gives false). An office or shop counts when any
                        // BaseService entry contains "梯", and every other subtype leaves the box
                        // unchecked.
                        if (CurrentHouseData.SubType == HouseDataSubType.Apartment)
                        {
                            if (this.CurrentHouseData.HouseFloor.FloorNum > 8)
                            {
                                have = true;
                            }
                        }
                        else if (CurrentHouseData.SubType == HouseDataSubType.Office)
                        {
                            have = CheckHaveText(CurrentHouseData.OfficeData.BaseService, "梯");
                        }
                        else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                        {
                            have = CheckHaveText(CurrentHouseData.ShopData.BaseService, "梯");
                        }

                        curPage.GetFieldByName("dianti").Checked = have;
                    }
                    else if (text.Contains("房屋情况："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("select");
                        // Both selects in the row are set: fitment by ShortGanjiFitmentType, then
                        // orientation. A one-character ShortHouseOri gets the prefix "朝" to match
                        // the option text, so "南" is looked up as "朝南".
                        curPage.SetSelectByText(itList[0], CurrentHouseData.ShortGanjiFitmentType, 1);

                        //朝向
                        curPage.SetSelectByText(itList[1], CurrentHouseData.ShortHouseOri.Length == 1 ? "朝" + CurrentHouseData.ShortHouseOri : CurrentHouseData.ShortHouseOri, 1);
                    }
                    else if (text.Contains("配套设施："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        // Ticks the checkboxes of this row whose following text appears in
                        // HouseHave, starting from the first input.
                        curPage.SelectedCheckboxByNextText(itList[0], this.CurrentHouseData.RentData.HouseHave);
                    }
                    else if (text.Contains("出租类型："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        // The rent type radios are searched from the first input, and the
                        // restriction radios from the fourth input onward.
                        curPage.SelectRadioByNextText(itList[0], this.CurrentHouseData.RentData.RentTypeString, 1);
                        curPage.SelectRadioByNextText(itList[3], this.CurrentHouseData.RentData.Restrict, 0);
                    }
                    else if (text.Contains("权证情况："))
                    {
                        // These four checkboxes are found by field name, not by position in the
                        // row; two are always ticked, and two follow IsResidence and
                        // IsOverFiveYear.
                        SelectCheckBox("luohu", this.CurrentHouseData.IsResidence);
                        SelectCheckBox("shzheng", true);
                        SelectCheckBox("tudi", true);
                        SelectCheckBox("year5", this.CurrentHouseData.IsOverFiveYear);
                    }
                    else if (text.Contains("标题："))
                    {
                        List<HtmlElement> itList = tr.GetElementsByTagName("input");
                        // The title is cut by CrawlHelper.SubString with a limit of 18 before it
                        // is entered.
                        curPage.SetFieldValue(itList[0], CrawlHelper.SubString(this.CurrentHouseData.Title, 18));
                    }
                }

                //设置描述
                curPage.SetValue("note", this.CurrentHouseData.Content);

                //上传图片
                List<HouseImage> imgList = this.CurrentHouseData.AllImages;
                // Only the first six images are uploaded; GetRange returns a new list and leaves
                // the source list as it was.
                if (imgList.Count > 6)
                {
                    imgList = imgList.GetRange(0, 6);
                }

                // The form URL's cn parameter selects the upload table, so the sale form yields
                // tab=sale and the rent form tab=rent.
                string type = HouseHelper.Instance.GetUrlParamByName(this.CurUrl, "cn");
                string uploadUrl = GetContextUrl(this.CurUrl, "/library/swfupload/upload.php?tab=" + type + "&tabid=");

                int imageIndex = 0;
                foreach (HouseImage img in imgList)
                {
                    // Each image is tried on its own: a failure is logged and skipped, and the
                    // listing is still posted with the images that went through.
                    try
                    {
                        Dictionary<string, string> form = new Dictionary<string, string>();
                        form["Filename"] = Path.GetFileName(img.LocalImage);
                        form["Upload"] = "Submit Query";

                        // Sent as a file field named Filedata, together with the file name and an
                        // Upload value.
                        string reply = UploadImage(img, form, null, uploadUrl, this.CurUrl, "Filedata", "application/octet-stream");
                        if (!string.IsNullOrEmpty(reply))
                        {
                            // The reply carries a prefix before its first colon, and the rest is
                            // decoded as JSON holding the new image's id and url. Without a colon,
                            // IndexOf gives -1, so the whole reply is decoded.
                            string result = reply.Substring(reply.IndexOf(":") + 1);

                            Hashtable obj = JSON.JsonDecode(result) as Hashtable;

                            string file_id = obj["id"].ToString();

                            // The id and url are added as repeated imgs[id][] and imgs[url][]
                            // fields, so the final form post carries every uploaded image; the GET
                            // between them calls the info endpoint for that image id.
                            curPage.AddField(new TextField("imgs[id][]", file_id));
                            this.PostHelper.DownloadString(GetContextUrl(this.CurUrl, "/ajax.php?do=info&cn=imgs&tab=" + type + "&id=" + file_id), this.CurUrl);
                            curPage.AddField(new TextField("imgs[url][]", obj["url"].ToString()));

                            //修改标题
                            HousePostWebPage reqPage = new HousePostWebPage();
                            // A separate form holding only the image title is posted to the image
                            // edit endpoint for this id.
                            reqPage.SetValue("title", img.Title);

                            this.PostHelper.PostForm("http://fz.cnhouse.com/member/member.code.php?do=imgs_edit&cn=" + type + "&id=" + file_id, this.CurUrl, reqPage, null, ref html);
                            // The first image is also marked main with ismain=1. imageIndex only
                            // advances when the body finishes without throwing, so if the first
                            // upload throws, the next image is marked main instead.
                            if (imageIndex == 0)
                            {
                                HousePostWebPage mainPage = new HousePostWebPage();
                                mainPage.SetValue("ismain", "1");

                                this.PostHelper.PostForm("http://fz.cnhouse.com/member/member.code.php?do=imgs_edit&cn=" + type + "&id=" + file_id, this.CurUrl, mainPage, null, ref html);
                            }
                        }
                        imageIndex++;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error(Tag + "UploadImage:", ex);

                    }
                }

                // Resolves the form's action against CurUrl and posts the whole form, which now
                // includes the image fields.
                string formUrl = GetContextUrl(this.CurUrl, this.curPage.Form.GetAttributeString("action", string.Empty));
                this.PostHelper.PostForm(formUrl, this.curPage, ref html);

                if (!string.IsNullOrEmpty(html))
                {
                    //{"succ":true,"id":"23523881","linkurl":"\/sale_23523881.html","note":"\u4fe1\u606f\u53d1\u5e03\u6210\u529f\uff01"}

                    //{"msg":"\u516c\u76ca\u4fe1\u606f\uff0c\u8bf7\u52ff\u53d1\u5e03\u865a\u5047\u4fe1\u606f\uff01","do":"save","cn":"sale","code":"noreal","type":"empty","id":"0"}
                    Hashtable obj = JSON.JsonDecode(html) as Hashtable;

                    // Success is taken from the raw text or from the decoded succ value. The
                    // site's id and the relative linkurl, resolved against CurUrl, are then
                    // reported through ItemPostStop.
                    if (html.Contains("\"succ\":true") || (obj != null && obj["succ"] != null && obj["succ"].ToString() == "true"))
                    {
                        string id = obj["id"].ToString();
                        string url = GetContextUrl(this.CurUrl, obj["linkurl"].ToString());

                        this.ItemPostStop(HousePostStatus.Create(true, url, id));
                    }
                    else
                    {
                        // On failure the message comes from note, or from msg when note is missing
                        // or empty; it stays null if neither is present.
                        string message = null;
                        if (obj != null && obj.ContainsKey("note"))
                        {
                            message = obj["note"].ToString();
                        }

                        if (string.IsNullOrEmpty(message) && obj != null && obj["msg"] != null)
                        {
                            message = obj["msg"].ToString();
                        }

                        this.PostNext(message);
                    }
                }
                else
                {
                    this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                }
                return;
            }

            // Reached only when the form page was empty or lacked the area label. A PostHelper.Url
            // containing "member" is reported as a personal account without publishing rights, and
            // anything else as a connection problem.
            if (this.PostHelper.Url.Contains("member"))
            {
                this.PostNext("您是个人用户，不具有发布权限");
            }
            else
            {
                this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Sets only the first checkbox among the fields with this name; other fields of that name
        /// are left untouched, and when nothing matches, nothing changes.
        /// </summary>
        private void SelectCheckBox(string name, bool value)
        {
            List<TextField> fList = this.curPage.GetFieldsByName(name);

            foreach (TextField item in fList)
            {
                if (item.FieldType == TextFieldType.Checkbox)
                {
                    item.Checked = value;
                    break;
                }
            }

        }

        /// <summary>
        /// 检测列表中是否有包含指定文本的项
        /// </summary>
        /// <param name="list"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool CheckHaveText(List<string> list, string text)
        {
            // Does a substring test per item and stops at the first hit. An empty list gives
            // false, and ["电梯"] with "梯" gives true.
            bool have = false;
            foreach (string item in list)
            {
                if (item.Contains(text))
                {
                    have = true;
                    break;
                }
            }

            return have;
        }

        /// <summary>
        /// 获取小区信息
        /// </summary>
        private void GetAreaInfo()
        {
            // Cleared first, so an estate id from an earlier listing cannot carry over.
            this.areaId = string.Empty;
            // Asks the site for estates matching AreaName; the reply is read as a JSON array of
            // objects with name and id.
            string url = "http://fz.cnhouse.com/ajax.php?do=opt&re=json&kf=id&l=10&cn=estate&kw=" + CurrentHouseData.AreaName;

            string html = this.PostHelper.DownloadString(url);

            bool have = false;
            // The estate name is set whether or not a match is found, so the form carries it
            // either way.
            curPage.SetValue("eename", CurrentHouseData.AreaName);
            // A reply of ten characters or fewer is treated as no match.
            if (!string.IsNullOrEmpty(html) && html.Length > 10)
            {
                ArrayList list = JSON.JsonDecode(html) as ArrayList;
                if (list != null)
                {
                    foreach (object item in list)
                    {
                        Hashtable estate = item as Hashtable;
                        if (estate != null)
                        {
                            //存在
                            if (CrawlHelper.EqualsString(estate["name"].ToString(), this.CurrentHouseData.AreaName))
                            {
                                this.areaId = estate["id"].ToString();
                                curPage.SetValue("eeid", this.areaId);

                                have = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Without a known estate, the location is given by zone and area selects instead. The
            // zone options are fetched, wrapped in a select named zone, and swapped into the form
            // in place of the page's own zone and area fields.
            if (!have)
            {
                url = GetContextUrl(this.CurUrl, "ajax.php?do=opt&&cn=zones&cityid=1");

                html = this.PostHelper.DownloadString(url);
                html = "<select name='zone'>" + html + "</select>";
                HtmlDocument optionsDocument = HtmlDocument.Create(html);

                this.curPage.Remove("zone");
                this.curPage.Remove("area");

                TextField field1 = TextField.Create(optionsDocument.GetElementsByTagName("select")[0]);
                this.curPage.AddField(field1);
                // The zone is picked by Wymc, and its resulting value keys the area list request,
                // so that request has to follow this selection.
                this.curPage.SetSelectByText(field1.Ele, this.CurrentHouseData.Wymc, 1);

                url = GetContextUrl(this.CurUrl, "ajax.php?do=opt&&cn=areas&zoneid=" + field1.FieldValue);

                html = this.PostHelper.DownloadString(url);
                html = "<select name='area'>" + html + "</select>";
                optionsDocument = HtmlDocument.Create(html);

                TextField field2 = TextField.Create(optionsDocument.GetElementsByTagName("select")[0]);
                this.curPage.AddField(field2);
                // The area is picked by CommName and the free-text address is filled in, because
                // no estate id identifies the place.
                this.curPage.SetSelectByText(field2.Ele, this.CurrentHouseData.CommName, 1);
                this.curPage.SetValue("addres", this.CurrentHouseData.Address);
            }
        }

        /// <summary>
        /// 在站点上删除数据
        /// </summary>
        /// <returns></returns>
        protected override bool RemoteDeleteHouseData()
        {
            // Without a site id nothing is sent and false is returned.
            if (!String.IsNullOrEmpty(this.CurDataRefId))
            {
                string url = string.Empty;

                // The cn parameter follows the listing type: sale for Sell, rent for every other
                // type.
                if (this.CurrentHouseData.DataType == HouseDataType.Sell)
                {
                    url = "http://fz.cnhouse.com/member/member.code.php?do=rmhouse&cn=sale&id=" + this.CurDataRefId;
                }
                else
                {
                    url = "http://fz.cnhouse.com/member/member.code.php?do=rmhouse&cn=rent&id=" + this.CurDataRefId;
                }

                string res = string.Empty;
                HousePostWebPage page = new HousePostWebPage();
                // An empty form is posted to the URL, and any reply containing ":true" counts as
                // deleted; any other reply is logged.
                this.PostHelper.PostForm(url, url, page, null, ref res);
                if (res.Contains(":true"))
                {
                    return true;
                }
                else
                {
                    LogManager.Error(Tag + "RemoteDeleteHouseData:" + res);
                }
            }
            return false;
        }

        /// <summary>
        /// 删除房源数据
        /// </summary>
        protected override void DeleteHouseData()
        {
            // Reports through the same pair as publishing: ItemPostStop on success, PostNext with
            // a message on failure.
            if (RemoteDeleteHouseData())
            {
                this.ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                this.PostNext("删除失败");
            }
        }

        /// <summary>
        /// 刷新房源数据
        /// </summary>
        protected override void RefreshHouseData()
        {
            // Uses the same URL scheme as deleting but with do=refresh; any reply containing
            // ":true" counts as refreshed.
            string url = string.Empty;

            if (this.CurrentHouseData.DataType == HouseDataType.Sell)
            {
                url = "http://fz.cnhouse.com/member/member.code.php?do=refresh&cn=sale&id=" + this.CurDataRefId;
            }
            else
            {
                url = "http://fz.cnhouse.com/member/member.code.php?do=refresh&cn=rent&id=" + this.CurDataRefId;
            }

            string res = string.Empty;
            // curPage is replaced by an empty form, so nothing left from an earlier publish is
            // sent.
            this.curPage = new HousePostWebPage();
            this.PostHelper.PostForm(url, url, this.curPage, null, ref res);
            if (res.Contains(":true"))
            {
                this.ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                this.PostNext("刷新失败");
            }
        }
    }
}
