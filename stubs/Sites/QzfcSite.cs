// Stand-in for the listing website www.qzfc.com (QzfcPost), which can't be reached here.
using System;
using System.Linq;
using System.Text;

namespace Sites
{
    public class QzfcSite : Site
    {
        private static readonly string[] estates =
        {
            "{\"aid\":\"501\",\"subject\":\"世茂云城\",\"ccid1\":\"2\",\"ccid2\":\"21\",\"address\":\"丰泽区东海大街\",\"dt\":\"118.62,24.88\",\"thumb\":\"/userfiles/loupan/501.jpg\"}",
            "{\"aid\":\"502\",\"subject\":\"中骏四季花都\",\"ccid1\":\"1\",\"ccid2\":\"11\",\"address\":\"鲤城区江南大街\",\"dt\":\"118.57,24.87\",\"thumb\":\"/userfiles/loupan/502.jpg\"}"
        };

        public QzfcSite(SiteServer server)
            : base(server, Encoding.GetEncoding("gbk"), "www.qzfc.com")
        {
        }

        public override void Serve(Exchange x)
        {
            string action = x.Query["action"];
            if (x.Path == "/login.php" && action == null)
            {
                x.Response.AppendHeader("Set-Cookie", "qVb_t_t=" + DateTime.Now.Ticks + "; path=/");
                x.Write("<html><body><form name='login' action='?action=login' method='post'>用户名<input name='username'>密码<input type='password' name='password'>"
                    + "验证码<input name='regcode'><img src='tools/regcode.php?verify=08login'>" + Hidden("verify", string.Empty) + "</form></body></html>");
            }
            else if (x.Path == "/login.php")
            {
                string error = !CheckCode(x, x.Form["regcode"]) ? "验证码错误" : !CheckAccount(x.Form["username"], x.Form["password"]) ? "用户名或密码错误" : null;
                x.Session.LoggedIn = error == null;
                x.Write(error == null ? "<div class='message'>登录成功</div>" : "<script>alert('" + error + "');history.back();</script>");
            }
            else if (x.Path == "/tools/regcode.php")
            {
                WriteCaptcha(x);
            }
            else if (x.Path == "/tools/ajax.php")
            {
                x.Write(x.Session.Code != null && x.Session.Code == x.Query["regcode"] ? string.Empty : "验证码错误");
            }
            else if (x.Path == "/etools/ajax.php")
            {
                x.Write("js_callback([" + string.Join(",", estates.Where(e => e.Contains("\"subject\":\"" + x.Query["keywords"] + "\""))) + "],'$_eZG')");
            }
            else if (!x.Session.LoggedIn)
            {
                x.Write("<div class='message'>请先登录</div>");
            }
            else if (x.Path == "/tools/upload.php")
            {
                x.Write("0|" + AddPhoto(x, "Filedata", "/userfiles/image/").Url);
            }
            else if (action == "chushouadd" || action == "chuzuadd")
            {
                string kind = action.Replace("add", string.Empty);
                if (x.Form.Count == 0)
                {
                    x.Write("<html><body>" + ListingForm(kind) + "</body></html>");
                }
                else
                {
                    Save(x, kind);
                }
            }
            else
            {
                Archives(x, action.Replace("archives", string.Empty));
            }
        }

        private void Save(Exchange x, string kind)
        {
            double price;
            string error = !CheckCode(x, x.Form["regcode"]) ? "验证码错误" : string.IsNullOrEmpty(x.Form["fmdata[subject]"]) ? "请填写标题"
                : !double.TryParse(x.Form["fmdata[zj]"], out price) ? "请填写价格" : null;
            if (error != null)
            {
                x.Write("<script>alert('" + error + "');history.back();</script>");
                return;
            }
            Listing listing = AddListing(kind, x.Form);
            listing.Photos.AddRange(Photos.Values.Where(p => x.Form["fmdata[content]"].Contains("\"" + p.Url + "\"")));
            x.Write("<div class='message'>发布成功，请等待审核</div>");
        }

        /// <summary>
        /// The member's valid listings of a kind, newest first, and the bulk delete and refresh.
        /// </summary>
        private void Archives(Exchange x, string kind)
        {
            if (x.Form.Count == 0)
            {
                x.Write("<html><body><table>" + string.Concat(Newest(kind)
                    .Select(l => "<tr><td><a href='http://www.qzfc.com/" + kind + "/aid-" + l.Id + ".html'>" + l.Fields["fmdata[subject]"] + "</a></td></tr>")) + "</table></body></html>");
                return;
            }
            string[] ids = x.Form.AllKeys.Where(k => k.StartsWith("selectid[")).Select(k => x.Form[k]).Where(id => Listings.ContainsKey(id) && Listings[id].Kind == kind).ToArray();
            foreach (string id in ids)
            {
                if (x.Form["arcdeal[delete]"] == "1")
                {
                    Listings.Remove(id);
                }
                else if (x.Form["arcdeal[readd]"] == "1")
                {
                    Listings[id].Refreshed++;
                }
            }
            x.Write(ids.Length > 0 ? "<table class='tabmain'><tr><td>提示信息</td></tr><tr><td>文档操作完成</td></tr></table>" : "<script>alert('请选择文档');</script>");
        }

        private static string ListingForm(string kind)
        {
            bool sale = kind == "chushou";
            return "<form name='fmdata' action='?action=" + kind + "add' method='post'><table>"
                + Row("标题", "<input name='fmdata[subject]'>")
                + Row("小区名称", "<input name='fmdata[lpmc]'>")
                + Row("区域", "<select name='fmdata[ccid1]'><option value='0'>请选择</option><option value='1'>鲤城区</option><option value='2'>丰泽区</option><option value='3'>洛江区</option></select>"
                    + "<select name='fmdata[ccid2]'><option value='0'>请选择</option></select>")
                + Row("地址", "<input name='fmdata[address]'>")
                + (sale ? string.Empty : Row("租赁方式", Select("fmdata[zlfs]", "整租", "合租") + Select("fmdata[fkfs]", "付1押1", "付3押1", "付6押1")))
                + Row("用途", Boxes("fmdata[yongtu][]", "公寓", "别墅", "写字楼", "商铺", "车库"))
                + Row("房龄", "<input name='fmdata[fl]'>")
                + Row("户型", Select("fmdata[shi]", "1", "2", "3", "4", "5") + "室" + Select("fmdata[ting]", "0", "1", "2", "3") + "厅" + Select("fmdata[wei]", "0", "1", "2", "3") + "卫"
                    + Select("fmdata[chu]", "0", "1", "2") + "厨" + Select("fmdata[yangtai]", "0", "1", "2", "3") + "阳台")
                + Row(sale ? "总价" : "租金", "<input name='fmdata[zj]'>" + (sale ? "万元" : "元/月"))
                + Row("面积", "<input name='fmdata[mj]'>平方米")
                + (sale ? Row("单价", "<input name='fmdata[dj]'>元/平米") : string.Empty)
                + Row("楼层", "第<input name='fmdata[szlc]'>层 共<input name='fmdata[zlc]'>层")
                + Row("装修程度", Radios("fmdata[zxcd]", "毛坯", "简装", "中档", "高档", "豪华"))
                + Row("朝向", Radios("fmdata[cx]", "东", "南", "西", "北", "南北", "东西"))
                + Row("房屋配套", Boxes("fmdata[ptss][]", "电梯", "车位") + Boxes("fmdata[fwpt][]", "床", "空调", "热水器", "宽带", "电视"))
                + Row("房源描述", "<textarea name='fmdata[content]'></textarea>")
                + Row("缩略图", "<input name='fmdata[thumb]'>")
                + Row("联系电话", "<input name='fmdata[lxdh]'>")
                + Row("联系人", "<input name='fmdata[lxr]'>")
                + Row("验证码", "<input name='regcode'><img src='tools/regcode.php'>")
                + "</table></form>";
        }
    }
}
