// Stand-in for the listing website m.a0598.com and its listing pages on 2s.a0598.com (A0598Post),
// which can't be reached here.
using System.Linq;
using System.Text;

namespace Sites
{
    public class A0598Site : Site
    {
        private const string UserId = "8001";
        private static readonly string[] types = { "12", "13", "14", "15", "19", "154" };

        public A0598Site(SiteServer server)
            : base(server, Encoding.GetEncoding("gb2312"), "m.a0598.com", "2s.a0598.com")
        {
        }

        public override void Serve(Exchange x)
        {
            switch (x.Path)
            {
                case "/login/index.asp":
                    x.Write("<html><body><form action='/search.asp'><input name='key'></form><form action='/reg.asp'><input name='mobile'></form>"
                        + "<form action='log_toopenwin.asp' method='post'>用户名<input name='ouser'>密码<input type='password' name='opass'>验证码<input name='vcode'><img src='/vcode_1/getcode.asp'></form></body></html>");
                    break;
                case "/vcode_1/getcode.asp":
                    WriteCaptcha(x);
                    break;
                case "/login/log_toopenwin.asp":
                    Login(x);
                    break;
                case "/view.asp":
                    Listing listing;
                    x.Write(Listings.TryGetValue(x.Query["idno"] ?? string.Empty, out listing) ? "<h1>" + listing.Fields["title"] + "</h1>" : "信息不存在");
                    break;
                default:
                    if (!x.Session.LoggedIn || (x.Form["sessionid"] ?? x.Query["sessionid"]) != x.Session.Id)
                    {
                        x.Write("<script>var pstr=\"登录超时，请重新登录\";alert(pstr);</script>");
                    }
                    else
                    {
                        Member(x);
                    }
                    break;
            }
        }

        private void Login(Exchange x)
        {
            string error = !CheckCode(x, x.Form["vcode"]) ? "验证码错误，请重新输入"
                : !CheckAccount(x.Form["ouser"], x.Form["opass"]) ? "用户名或密码错误" : null;
            if (error != null)
            {
                x.Write("<script>var pstr=\"" + error + "\";alert(pstr);history.back();</script>");
                return;
            }
            x.Session.LoggedIn = true;
            x.Write("<form name='openwin' action='/member/index.asp' method='post'>" + Hidden("sessionid", x.Session.Id) + Hidden("userid", UserId)
                + "</form><script>document.openwin.submit();</script>");
        }

        private void Member(Exchange x)
        {
            string session = Hidden("sessionid", x.Session.Id) + Hidden("uid", UserId);
            switch (x.Path)
            {
                case "/member/mp2s/post.asp":
                    x.Write("<html><body><h2>发布一条新信息</h2><form action='msgaddnofee.asp' method='post'>" + session + Hidden("idno", UserId) + "</form></body></html>");
                    break;
                case "/member/mp2s/msgaddnofee.asp":
                    x.Write("<html><body><form action='/search.asp'><input name='key'></form>" + ListingForm(session)
                        + string.Concat(types.Select(TypeRows)) + "</body></html>");
                    break;
                case "/member/editor/winuploadpicwithcallback.asp":
                    x.Write("<form action='exeuploadwininner.asp' method='post' enctype='multipart/form-data'>" + Hidden("userid", UserId) + Hidden("sessionid", x.Session.Id)
                        + "图片说明<input name='imgtitle'>" + Hidden("fullwidth", "0") + Hidden("fullheight", "0") + "<input type='file' name='srcfile'></form>");
                    break;
                case "/member/editor/exeuploadwininner.asp":
                    Photo photo = AddPhoto(x, "srcfile", "/upfiles/2s/");
                    photo.Title = x.Form["imgtitle"];
                    x.Write("<script>var subitems=new Array();subitems[0]=\"" + photo.Url + "\";subitems[4]=\"" + photo.Id + "\";parent.insertImage(subitems);</script>");
                    break;
                case "/member/mp2s/exeadd.asp":
                    double price;
                    if (string.IsNullOrEmpty(x.Form["title"]) || !double.TryParse(x.Form["price"], out price))
                    {
                        x.Write("<script>alert('请填写标题和价格');history.back();</script>");
                        return;
                    }
                    Listing listing = AddListing(x.Form["groupitems"], x.Form);
                    listing.Photos.AddRange((x.Form.GetValues("imgitems") ?? new string[0]).Select(id => Photos[id]));
                    x.Write("<script>parent.notify_complete_1(" + listing.Id + ",'信息发布成功');</script>");
                    break;
            }
        }

        private static string ListingForm(string session)
        {
            return "<form id='frm' name='frm' action='exeadd.asp' method='post'>" + session + Hidden("groupitems", string.Empty) + "<table>"
                + "<tr><td>标题：</td><td><input name='title'></td></tr>"
                + "<tr><td>区域：</td><td>" + Radios("area", "梅列区", "三元区", "永安市", "沙县") + "</td></tr>"
                + "<tr><td>装修程度：</td><td>" + Radios("zx", "毛坯", "一般装修", "精装修") + "</td></tr>"
                + "<tr><td>有效期至：</td><td><input name='enddate'></td></tr>"
                + "<tr><td>描述：</td><td><textarea name='hcontent'></textarea></td></tr></table></form>";
        }

        /// <summary>
        /// The rows of one kind of listing, which the page's script moves into the form.
        /// </summary>
        private static string TypeRows(string type)
        {
            return "<div id='info" + type + "' style='display:none'><table>"
                + "<tr><td>物业类型：</td><td>" + Radios("wylx", "普通住宅", "别墅", "写字楼", "商铺") + "</td></tr>"
                + "<tr><td>房型：</td><td>" + Select("fx_s", "1", "2", "3", "4", "5") + "室" + Select("fx_t", "0", "1", "2", "3") + "厅"
                + Select("fx_w", "0", "1", "2", "3") + "卫" + Select("fx_y", "0", "1", "2", "3") + "阳台</td></tr>"
                + "<tr><td>楼层：</td><td><input name='floor'></td></tr>"
                + "<tr><td>面积：</td><td><input name='mianji'>平方米</td></tr>"
                + "<tr><td>年份：</td><td><input name='niandai'></td></tr>"
                + (type == "13" || type == "19" ? "<tr><td>租金：</td><td><input name='price'>元/月" : "<tr><td>售价：</td><td><input name='price'>万元") + "</td></tr></table></div>";
        }
    }
}
