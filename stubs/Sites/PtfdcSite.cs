// Stand-in for the listing website www.ptfdc.com and its forum bbs.ptfdc.com, where members log in
// (PtfdcPost), which can't be reached here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sites
{
    public class PtfdcSite : Site
    {
        private const string Expired = "<html><body>会话已过期，请重新登录</body></html>";
        private const string Menu = "<div class='menu'><a href='index.php?m=member'>会员管理中心</a> <a href='index.php?m=message'>短信管理中心</a></div>";

        /// <summary>
        /// District 3396's sub-districts, and theirs, by parent id.
        /// </summary>
        private static readonly Dictionary<string, string[]> regions = new Dictionary<string, string[]>
        {
            { "3396", new[] { "3401:城厢区", "3402:荔城区", "3403:涵江区", "3404:秀屿区" } },
            { "3401", new[] { "3411:凤凰山", "3412:霞林" } },
            { "3402", new[] { "3421:镇海", "3422:拱辰" } },
            { "3403", new[] { "3431:涵东", "3432:涵西" } },
            { "3404", new[] { "3441:笏石", "3442:东庄" } }
        };

        /// <summary>
        /// The one-time codes that the forum's login hands to the main site.
        /// </summary>
        private readonly HashSet<string> logins = new HashSet<string>();

        public PtfdcSite(SiteServer server)
            : base(server, Encoding.GetEncoding("gb2312"), "bbs.ptfdc.com", "www.ptfdc.com")
        {
        }

        public override void Serve(Exchange x)
        {
            string op = x.Query["op"];
            if (x.Request.Url.Host == "bbs.ptfdc.com")
            {
                Forum(x);
            }
            else if (op == "checkcode")
            {
                WriteCaptcha(x);
            }
            else if (op == "get_linkage")
            {
                string[] children;
                regions.TryGetValue(x.Query["parent_id"] ?? string.Empty, out children);
                x.Write("[" + string.Join(",", (children ?? new string[0]).Select(r => r.Split(':'))
                    .Select(r => "{\"region_id\":" + Json(r[0]) + ",\"region_name\":" + Json(r[1]) + "}")) + "]");
            }
            else if (op == "sso_login")
            {
                x.Session.LoggedIn = logins.Remove(x.Query["code"] ?? string.Empty);
                x.Write(x.Session.LoggedIn ? "<script>location.href='index.php?m=member&siteid=1';</script>" : Expired);
            }
            else if (!x.Session.LoggedIn)
            {
                x.Write(Expired);
            }
            else if (x.Query["a"] == "swfupload")
            {
                Upload(x);
            }
            else
            {
                Member(x);
            }
        }

        private void Forum(Exchange x)
        {
            if (x.Query["loginsubmit"] == null)
            {
                x.Write("<html><body><form method='post' action='plugin.php?id=ssologin:member&mod=logging&action=login&loginsubmit=yes'>"
                    + "用户名<input name='username'>密码<input type='password' name='password'>" + Hidden("mod", string.Empty) + Hidden("inajax", "0") + "</form></body></html>");
                return;
            }
            string script;
            if (CheckAccount(x.Form["username"], x.Form["password"]))
            {
                string code = Guid.NewGuid().ToString("N");
                logins.Add(code);
                script = "succeedhandle_('', '欢迎您回来，" + x.Form["username"] + "，现在将转入登录前页面', {});"
                    + "setTimeout(\"window.location.href ='http://www.ptfdc.com/api.php?op=sso_login&code=" + code + "';\", 1000);";
            }
            else
            {
                script = "errorhandle_('登录失败，用户名或密码错误', {});";
            }
            x.Write("<?xml version=\"1.0\" encoding=\"gbk\"?><root><![CDATA[<script type=\"text/javascript\">" + script + "</script>]]></root>");
        }

        private void Upload(Exchange x)
        {
            string auth = AuthKey(x, x.Query["catid"]);
            if (x.Query["authkey"] != auth)
            {
                x.Write("<script>alert('参数错误');</script>");
            }
            else if (!x.Files.ContainsKey("Filedata"))
            {
                x.Write("<script>var swfu = new SWFUpload({upload_url:'index.php?m=attachment&c=attachments&a=swfupload&dosubmit=1',\r\n"
                    + "post_params:{\"SWFUPLOADSESSID\":" + Json(x.Session.Id) + ",\"module\":" + Json(x.Query["module"]) + ",\"catid\":" + Json(x.Query["catid"])
                    + ",\"dosubmit\":\"1\",\"swf_auth_key\":" + Json(auth) + "},\r\nfile_size_limit:2048});</script>");
            }
            else if (x.Form["SWFUPLOADSESSID"] != x.Session.Id)
            {
                x.Write("0,会话已过期");
            }
            else
            {
                Photo photo = AddPhoto(x, "Filedata", "http://www.ptfdc.com/uploadfile/house/");
                photo.Title = x.Form["Filename"];
                x.Write(photo.Id + "," + photo.Url + ",1," + photo.Title);
            }
        }

        private void Member(Exchange x)
        {
            string catid = x.Query["catid"];
            switch (x.Query["a"])
            {
                case "publish_house":
                    if (x.Form.Count == 0)
                    {
                        x.Write("<html><body>" + Menu + "<form action='/search.php'><input name='q'></form>" + ListingForm(catid, AuthKey(x, catid)) + "</body></html>");
                    }
                    else
                    {
                        Publish(x, catid);
                    }
                    break;
                case "published_house":
                    x.Write("<html><body>" + Menu + "<table>" + string.Concat(Newest(catid).Select(l =>
                        "<tr><td>" + l.Fields["info[title]"] + "</td><td><a href=\"index.php?m=member&c=content&a=edit_house&catid=" + catid + "&id=" + l.Id + "\"><font color=\"blue\">编辑</font></a> "
                        + "<a href=\"index.php?m=member&c=content&a=delete_house&catid=" + catid + "&id=" + l.Id + "\" onclick=\"return confirm('确定要删除吗？')\">删除</a></td></tr>"))
                        + "</table></body></html>");
                    break;
                case "delete_house":
                    Listing listing;
                    bool removed = Listings.TryGetValue(x.Query["id"] ?? string.Empty, out listing) && listing.Kind == catid && Listings.Remove(listing.Id);
                    x.Write(removed ? "<script>alert('删除成功');</script>" : "<script>alert('删除失败，信息不存在');</script>");
                    break;
                default:
                    x.Write("<html><body>" + Menu + "</body></html>");
                    break;
            }
        }

        private void Publish(Exchange x, string catid)
        {
            double price;
            string error = !CheckCode(x, x.Form["code"]) ? "验证码错误" : string.IsNullOrEmpty(x.Form["info[title]"]) ? "请填写房源标题"
                : !double.TryParse(x.Form["info[price]"], out price) ? "请填写价格" : null;
            if (error != null)
            {
                x.Write("<script>alert('" + error + "');history.back();</script>");
                return;
            }
            Listing listing = AddListing(catid, x.Form);
            listing.Photos.AddRange((x.Form.GetValues("photos_url[]") ?? new string[0]).Select(PhotoAt));
            x.Write("<html><body>" + Menu + "<font class='success'>房源已发布</font></body></html>");
        }

        private static string AuthKey(Exchange x, string catid)
        {
            return x.Session.Id.Substring(0, 8) + catid;
        }

        private static string ListingForm(string catid, string authKey)
        {
            bool sale = catid == "117";
            return "<form name='myform' action='index.php?m=member&c=content&a=publish_house&catid=" + catid + "&siteid=1' method='post' enctype='multipart/form-data'><table>"
                + "<tr><td>小区名称：</td><td><input name='info[xiaoqu]'></td></tr>"
                + "<tr><td>小区地址：</td><td><input name='info[address]'></td></tr>"
                + "<tr><td>区域选择：</td><td><select name='info[quyu]'><option value='0'>请选择</option></select><select name='info[pianqu]'><option value='0'>请选择</option></select></td></tr>"
                + "<tr><td>整套户型：</td><td><input name='info[shi]'>室<input name='info[ting]'>厅<input name='info[wei]'>卫 第<input name='info[floor]'>层 共<input name='info[floors]'>层</td></tr>"
                + "<tr><td>房屋情况：</td><td>" + Select("info[type]", "普通住宅", "别墅", "写字楼", "商铺") + Select("info[toward]", "东", "南", "西", "北", "南北", "东西")
                + Select("info[fitment]", "毛坯", "简装", "中装", "精装", "豪装") + (sale ? "<input name='info[area]'>平方米" : string.Empty) + "</td></tr>"
                + (sale ? "<tr><td>报价方式：</td><td><input name='info[price]'>万元 <input name='info[unitprice]'>元/平米</td></tr>"
                    : "<tr><td>出租方式：</td><td>" + Select("info[rent_type]", "整租", "合租") + Select("info[room]", "主卧", "次卧", "床位")
                    + Select("info[restrict]", "不限", "限男", "限女") + Select("info[payment]", "押1付1", "押1付3", "押2付3", "押1付6")
                    + "<input name='info[price]'>元/月 <input name='info[area]'>平方米</td></tr>")
                + "<tr><td>房屋性质：</td><td>" + Select("info[xingzhi]", "商品房", "经济适用房", "房改房") + Select("info[jiegou]", "砖混", "钢混", "框架") + "<input name='info[year]'>年</td></tr>"
                + (sale ? "<tr><td>房屋权证：</td><td>" + Hidden("info[zheng]", string.Empty) + Boxes("info[zheng][]", "房产证", "土地证", "商品房") + "</td></tr>"
                    : "<tr><td>房屋配置：</td><td>" + Hidden("info[peizhi]", string.Empty) + Boxes("info[peizhi][]", "床", "空调", "热水器", "宽带", "电视") + "</td></tr>")
                + "<tr><td>房源标题：</td><td><input name='info[title]'></td></tr>"
                + "<tr><td>关键词：</td><td><input name='info[keywords]'></td></tr>"
                + "<tr><td>摘要：</td><td><textarea name='info[description]'></textarea></td></tr>"
                + "<tr><td>图片：</td><td><input type='button' value='上传图片' onclick=\"javascript:flashupload('photos_images', '附件上传','photos',change_images,'10,gif|jpg|jpeg|png|bmp,1,,,1','content','"
                + catid + "','" + authKey + "')\"></td></tr>"
                + "<tr><td>联系人：</td><td><input name='info[linkman]'> 电话<input name='info[tel]'></td></tr>"
                + "<tr><td>验证码：</td><td><input name='code'><img src='/api.php?op=checkcode&m=admin&c=index&a=checkcode'></td></tr>"
                + "</table>" + Hidden("dosubmit", "1") + "</form>";
        }
    }
}
