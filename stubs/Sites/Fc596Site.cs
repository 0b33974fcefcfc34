// Stand-in for the listing website www.596fc.com (Fc596Post), which can't be reached here.
using System.Linq;
using System.Net;
using System.Text;

namespace Sites
{
    public class Fc596Site : Site
    {
        private const string Denied = "<div id='flash-message'><ul><li>无权限进行此操作，请先登录</li></ul></div>";

        public Fc596Site(SiteServer server)
            : base(server, Encoding.GetEncoding("gb2312"), "www.596fc.com")
        {
        }

        public override void Serve(Exchange x)
        {
            Cookie auth = x.Request.Cookies["h_auth"];
            if (x.Path == "/member/login.php")
            {
                x.Write("<html><body><form name='login' action='login-new.php' method='post'>用户名<input name='username'>密码<input type='password' name='password'>"
                    + "<input type='hidden' name='cookietime' value='0'><input type='submit' name='dosubmit' value='登录'></form></body></html>");
            }
            else if (x.Path == "/member/login-new.php")
            {
                x.Session.LoggedIn = CheckAccount(x.Form["username"], x.Form["password"]);
                if (x.Session.LoggedIn)
                {
                    x.Response.AppendHeader("Set-Cookie", "h_auth=" + x.Session.Id + "; path=/");
                }
                x.Write(x.Session.LoggedIn ? "<div id=\"title\">提示信息</div><ul><li>登录成功</li></ul><script>redirect('/member/index.php');</script>"
                    : "<div id=\"title\">友好提示</div><div><ul><li>用户名或密码错误</li><li><a href='login.php'>返回重新登录</a></li></ul></div>");
            }
            else if (!x.Session.LoggedIn || auth == null || auth.Value != x.Session.Id)
            {
                x.Write(Denied);
            }
            else if (x.Path == "/swfupload.php")
            {
                x.Write("{\"url\":" + Json(AddPhoto(x, "Filedata", "/uploadfile/house/").Url) + "}");
            }
            else if (x.Path == "/house/frontmgr.php")
            {
                Manage(x);
            }
            else
            {
                x.Write("<h1>会员中心</h1>");
            }
        }

        private void Manage(Exchange x)
        {
            string type = x.Query["type"];
            switch (x.Query["action"])
            {
                case "add":
                    x.Write("<html><body>" + ListingForm(type) + "<script>document.form1.dosubmit.value='确定发布';</script></body></html>");
                    break;
                case "save":
                    Save(x, type);
                    break;
                case "delete":
                    x.Write(Listings.Remove(x.Query["houseid"] ?? string.Empty) ? "<script>alert('删除成功');</script>" : "<script>alert('房源不存在');</script>");
                    break;
                case "multi":
                    string[] ids = (x.Form.GetValues("multi[]") ?? new string[0]).Where(Listings.ContainsKey).ToArray();
                    foreach (string id in ids)
                    {
                        Listings[id].Refreshed++;
                    }
                    x.Write(ids.Length > 0 ? "<script>alert('刷新成功');</script>" : "<script>alert('请选择要刷新的房源');</script>");
                    break;
                default:
                    x.Write("<html><body><table>" + string.Concat(Newest(type).Select(l =>
                        "<tr><td>" + l.Fields["house[title]"] + "</td><td><a href='frontmgr.php?action=refresh&id=" + l.Id + "'>刷新</a> <a href='frontmgr.php?action=delete&houseid=" + l.Id + "'>删除</a></td></tr>"))
                        + "</table></body></html>");
                    break;
            }
        }

        private void Save(Exchange x, string type)
        {
            double price;
            string error = string.IsNullOrEmpty(x.Form["dosubmit"]) ? "非法提交"
                : string.IsNullOrEmpty(x.Form["house[title]"]) ? "请填写标题"
                : !double.TryParse(x.Form["house[price]"], out price) ? "请填写价格" : null;
            if (error != null)
            {
                x.Write("<div id='flash-message'><ul><li>" + error + "</li></ul></div>");
                return;
            }
            Listing listing = AddListing(type, x.Form);
            listing.Photos.AddRange((x.Form.GetValues("house[imgs][]") ?? new string[0]).Select(PhotoAt));
            x.Write("<script>alert('发布成功');location.href='frontmgr.php?type=" + type + "';</script>");
        }

        private static string ListingForm(string type)
        {
            bool sale = type == "4";
            return "<form name='form1' action='http://www.596fc.com/house/frontmgr.php?action=save&type=" + type + "' method='post'><table>"
                + "<tr><td>小区名称：</td><td><input name='house[xiaoqu]'></td></tr>"
                + "<tr><td>" + (sale ? "详细地址：" : "位置：") + "</td><td>" + Select("house[district]", "请选择", "鲤城区", "丰泽区", "洛江区", "晋江市") + "<input name='house[address]'></td></tr>"
                + "<tr><td>户型：</td><td>" + Select("house[room]", "1", "2", "3", "4", "5") + "室" + Select("house[hall]", "0", "1", "2", "3") + "厅"
                + Select("house[toilet]", "0", "1", "2", "3") + "卫" + Select("house[balcony]", "0", "1", "2", "3") + "阳台</td></tr>"
                + "<tr><td>楼层：</td><td>第<input name='house[floor]'>层 共<input name='house[floors]'>层</td></tr>"
                + "<tr><td>面积：</td><td><input name='house[area]'>平方米</td></tr>"
                + (sale ? "<tr><td>年份：</td><td><input name='house[year]'></td></tr>"
                    + "<tr><td>产权：</td><td>" + Select("house[chanquan]", "商品房", "经济适用房", "房改房") + Select("house[certificates]", "一次性", "按揭") + "</td></tr>"
                    + "<tr><td>价格：</td><td><input name='house[price]'>" + Select("house[priceunit]", "元/平米", "万元") + "</td></tr>"
                    + "<tr><td>类型：</td><td>" + Select("house[type]", "普通住宅", "别墅", "写字楼", "商铺") + Select("house[structure]", "砖混", "钢混", "框架")
                    + Select("house[fitment]", "毛坯", "简装", "中装", "精装", "豪装") + Select("house[toward]", "东", "南", "西", "北", "南北", "东西") + "</td></tr>"
                    + "<tr><td>基础：</td><td>" + Boxes("house[base][]", "水", "电", "煤气", "暖气") + "</td></tr>"
                    + "<tr><td>特色：</td><td><input name='features_1'><input name='features_2'><input name='features_3'></td></tr>"
                    : "<tr><td>租金：</td><td><input name='house[price]'>元/月</td></tr>"
                    + "<tr><td>类型：</td><td>" + Select("house[type]", "普通住宅", "别墅", "写字楼", "商铺") + Select("house[fitment]", "毛坯", "简装", "中装", "精装", "豪装")
                    + Select("house[toward]", "东", "南", "西", "北", "南北", "东西") + "</td></tr>"
                    + "<tr><td>配套：</td><td>" + Boxes("house[facilities][]", "床", "空调", "热水器", "宽带", "电视") + "</td></tr>")
                + "<tr><td>标题：</td><td><input name='house[title]'></td></tr>"
                + "<tr><td>房源描述：</td><td><textarea name='house[content]'></textarea></td></tr>"
                + "<tr><td>联系人：</td><td><input name='house[linkman]'></td></tr>"
                + "<tr><td>手机：</td><td><input name='house[mobile]'></td></tr>"
                + "<tr><td>电话：</td><td><input name='house[phone]'></td></tr>"
                + "</table><input type='hidden' name='dosubmit' value=''></form>";
        }
    }
}
