// Stand-in for the listing website house.364000.com (House364000Post), which can't be reached here.
using System.Linq;
using System.Text;

namespace Sites
{
    public class House364000Site : Site
    {
        private static readonly string[] areas = { "鲤城区", "丰泽区", "洛江区", "泉港区", "晋江市" };

        public House364000Site(SiteServer server)
            : base(server, Encoding.GetEncoding("gb2312"), "house.364000.com")
        {
        }

        public override void Serve(Exchange x)
        {
            if (x.Path == "/member/login.php" && x.Query["dosubmit"] == null)
            {
                x.Write("<html><body><form action='member/login.php?dosubmit=1' method='post'>用户名<input name='username'>密码<input type='password' name='password'>"
                    + "验证码<input name='checkcodestr'><img src='/checkcode.php'></form></body></html>");
            }
            else if (x.Path == "/member/login.php")
            {
                string error = !CheckCode(x, x.Form["checkcodestr"]) ? "验证码错误" : !CheckAccount(x.Form["username"], x.Form["password"]) ? "用户名或密码错误" : null;
                x.Session.LoggedIn = error == null;
                x.Write("<div class='point'><ul><li>" + (error ?? "登录成功") + "</li></ul></div>");
            }
            else if (x.Path == "/checkcode.php")
            {
                WriteCaptcha(x);
            }
            else if (x.Path == "/load.php")
            {
                x.Write(string.Concat(areas.Select((a, i) => "<option value=\"" + (i + 1) + "\">" + a + "</option>")));
            }
            else if (x.Path == "/show.php")
            {
                Listing listing;
                x.Write(Listings.TryGetValue(x.Query["contentid"] ?? string.Empty, out listing) ? "<h1>" + listing.Fields["info[title]"] + "</h1>" : "信息不存在");
            }
            else if (!x.Session.LoggedIn)
            {
                x.Write("<div class='point'><ul><li>请先登录</li></ul></div>");
            }
            else if (x.Path == "/upload_field.php")
            {
                Upload(x);
            }
            else
            {
                Manage(x);
            }
        }

        private void Upload(Exchange x)
        {
            if (x.Files.ContainsKey("thumb"))
            {
                x.Write("<script>window.opener.$(\"#thumb\").val(\"" + AddPhoto(x, "thumb", "/uploadfile/thumb/").Url + "\");alert(\"文件上传成功\");window.close();</script>");
                return;
            }
            x.Write("<form action='upload_field.php?dosubmit=1' method='post' enctype='multipart/form-data'>" + Hidden("uploadtext", x.Query["uploadtext"])
                + Hidden("fieldid", x.Query["fieldid"]) + "<input type='file' name='thumb'><input type='submit' name='dosubmit' value='上传'></form>");
        }

        private void Manage(Exchange x)
        {
            switch (x.Query["action"])
            {
                case "add":
                    if (x.Form.Count == 0)
                    {
                        x.Write("<html><body><form action='/search.php'><input name='q'></form>" + ListingForm + "</body></html>");
                        return;
                    }
                    double price;
                    string error = string.IsNullOrEmpty(x.Form["info[title]"]) ? "请填写标题" : !double.TryParse(x.Form["info[price]"], out price) ? "请填写价格"
                        : string.IsNullOrEmpty(x.Form["thumb"]) ? "请上传缩略图" : null;
                    if (error == null)
                    {
                        Listing listing = AddListing(x.Form["info[typeid]"], x.Form);
                        listing.Photos.AddRange(Photos.Values.Where(p => p.Url == x.Form["thumb"]));
                    }
                    x.Write("<div class='point'><ul><li>" + (error ?? "发布成功") + "</li></ul></div>");
                    break;
                case "delete":
                    x.Write(Listings.Remove(x.Query["contentid"] ?? string.Empty) ? "<script>alert(\"删除成功\");</script>" : "<script>alert(\"信息不存在\");</script>");
                    break;
                default:
                    x.Write("<html><body><table>" + string.Concat(Newest(null).Select(l =>
                        "<tr><td><a href='show.php?contentid=" + l.Id + "'>" + l.Fields["info[title]"] + "</a></td><td><a href='manage.php?action=delete&contentid=" + l.Id + "'>删除</a></td></tr>"))
                        + "</table></body></html>");
                    break;
            }
        }

        private static string Input(string name)
        {
            return "<input name='" + name + "'>";
        }

        private static string Labelled(string name, params string[] texts)
        {
            return string.Concat(texts.Select(t => "<label><input type='checkbox' name='" + name + "' value='" + t + "'>" + t + "</label>"));
        }

        private static readonly string ListingForm = "<form action='manage.php?action=add&catid=33&dosubmit=1' method='post' enctype='multipart/form-data'><table>"
            + Row("类　别：", Select("info[typeid]", "出售", "出租"))
            + Row("标题：", Input("info[title]"))
            + Row("缩略图：", "<input name='thumb' id='thumb'> <a href=\"javascript:openwinx('upload_field.php?uploadtext=thumb&modelid=18&catid=33&fieldid=632','upload','350','350')\">上传图片</a>")
            + Row("截止时间：", Input("info[endtime]"))
            + Row("房型几室：", Select("info[shi]", "不限", "1", "2", "3", "4", "多"))
            + Row("房型几厅：", Select("info[ting]", "0", "1", "2", "3"))
            + Row("房型几卫：", Select("info[wei]", "0", "1", "2", "3"))
            + Row("房型阳台：", Select("info[yangtai]", "0", "1", "2", "3"))
            + Row("所在楼层：", "第" + Input("info[floor]") + "层 共" + Input("info[floors]") + "层")
            + Row("所在区域：", "<input type='hidden' name='info[areaid]' value='0'>")
            + Row("物业地址：", Input("info[address]"))
            + Row("建筑面积：", Input("info[jzmj]") + "平方米")
            + Row("使用面积：", Input("info[symj]") + "平方米")
            + Row("装潢程度：", Select("info[zhuangxiu]", "毛坯", "一般", "简装", "全装", "精装"))
            + Row("房产类型：", Select("info[fclx]", "普通住宅", "别墅", "写字楼", "商铺"))
            + Row("建成时间：", Input("info[jcsj]"))
            + Row("出售价格/租金：", Input("info[price]"))
            + Row("价格单位：", Select("info[unit]", "元/平米", "万/套", "元/月"))
            + Row("基础设施：", Labelled("info[jcss][]", "水", "电", "煤气", "电梯", "车位"))
            + Row("室内设施：", Labelled("info[snss][]", "空调", "宽带", "热水器", "家具"))
            + Row("小区名：", Input("info[xqm]"))
            + Row("联系人：", Input("info[lxr]"))
            + Row("手机/电话：", Input("info[tel]"))
            + Row("QQ：", Input("info[qq]"))
            + "</table></form>";
    }
}
