// Stand-in for the listing website fz.cnhouse.com (CnHousePost), which can't be reached here.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sites
{
    public class CnHouseSite : Site
    {
        private static readonly Dictionary<string, string> estates = new Dictionary<string, string> { { "1001", "万达广场" }, { "1002", "正祥城" } };
        private static readonly string[] zones = { "鼓楼区", "台江区", "仓山区" };
        private static readonly string[][] areas = { new[] { "五一路", "东街口" }, new[] { "宝龙", "上下杭" }, new[] { "金山", "仓山万达" } };

        public CnHouseSite(SiteServer server)
            : base(server, Encoding.UTF8, "fz.cnhouse.com")
        {
        }

        public override void Serve(Exchange x)
        {
            string action = x.Query["do"];
            if (action == "login" && x.Path == "/index.php")
            {
                x.Write(Page(LoginForm));
            }
            else if (action == "login")
            {
                x.Session.LoggedIn = CheckAccount(x.Form["username"], x.Form["userpass"]);
                x.Write(x.Session.LoggedIn ? "<script>window.location.href='index.php?do=member';</script>"
                    : "<script>alert('用户名或密码错误');window.location.href='index.php?do=login';</script>");
            }
            else if (action == "opt")
            {
                Options(x);
            }
            else if (!x.Session.LoggedIn)
            {
                x.Write(Page(LoginForm));
            }
            else if (action == "member")
            {
                Member(x);
            }
            else
            {
                MemberAction(x);
            }
        }

        private void Member(Exchange x)
        {
            string kind = x.Query["cn"];
            if (x.Query["act"] == "form")
            {
                x.Write(Page(ListingForm(kind)));
                return;
            }
            x.Write("<html><body><h1>会员中心</h1>" + string.Concat(Listings.Values.Select(l => "<a href='/" + l.Kind + "_" + l.Id + ".html'>" + l.Fields["title"] + "</a>")) + "</body></html>");
        }

        private void Options(Exchange x)
        {
            switch (x.Query["cn"])
            {
                case "estate":
                    x.Write("[" + string.Join(",", estates.Where(e => e.Value.Contains(x.Query["kw"])).Select(e => "{\"id\":" + Json(e.Key) + ",\"name\":" + Json(e.Value) + "}")) + "]");
                    break;
                case "zones":
                    x.Write(string.Concat(zones.Select((z, i) => "<option value='" + (i + 1) + "'>" + z + "</option>")));
                    break;
                default:
                    x.Write(string.Concat(areas[int.Parse(x.Query["zoneid"]) - 1].Select((a, i) => "<option value='" + x.Query["zoneid"] + (i + 1) + "'>" + a + "</option>")));
                    break;
            }
        }

        /// <summary>
        /// Photo upload and edit, listing save, removal and refresh.
        /// </summary>
        private void MemberAction(Exchange x)
        {
            string action = x.Query["do"];
            Photo photo;
            if (x.Path == "/library/swfupload/upload.php")
            {
                photo = AddPhoto(x, "Filedata", "/upload/" + x.Query["tab"] + "/");
                x.Write("text:{\"id\":" + Json(photo.Id) + ",\"url\":" + Json(photo.Url) + "}");
            }
            else if (action == "info" || action == "imgs_edit")
            {
                photo = Photos[x.Query["id"]];
                photo.Title = x.Form["title"] ?? photo.Title;
                photo.Main |= x.Form["ismain"] == "1";
                x.Write("{\"id\":" + Json(photo.Id) + ",\"title\":" + Json(photo.Title) + "}");
            }
            else if (action == "save")
            {
                Save(x);
            }
            else if (action == "rmhouse" || action == "refresh")
            {
                Listing listing;
                bool found = Listings.TryGetValue(x.Query["id"], out listing) && listing.Kind == x.Query["cn"];
                if (found && action == "rmhouse")
                {
                    Listings.Remove(listing.Id);
                }
                else if (found)
                {
                    listing.Refreshed++;
                }
                x.Write(found ? "{\"succ\":true}" : "{\"succ\":false,\"msg\":\"信息不存在\"}");
            }
        }

        private void Save(Exchange x)
        {
            string kind = x.Query["cn"];
            double price;
            if (string.IsNullOrEmpty(x.Form["title"]) || !double.TryParse(x.Form["price"], out price) || price <= 0)
            {
                x.Write("{\"msg\":\"请填写标题和价格\",\"do\":\"save\",\"cn\":" + Json(kind) + ",\"id\":\"0\"}");
                return;
            }
            Listing listing = AddListing(kind, x.Form);
            listing.Photos.AddRange((x.Form.GetValues("imgs[id][]") ?? new string[0]).Select(id => Photos[id]));
            x.Write("{\"succ\":true,\"id\":" + Json(listing.Id) + ",\"linkurl\":\"\\/" + kind + "_" + listing.Id + ".html\",\"note\":\"信息发布成功！\"}");
        }

        private static string Page(string form)
        {
            return "<html><body><form action='/search.php'><input name='kw'></form><form action='/subscribe.php'><input name='email'></form>"
                + form + "</body></html>";
        }

        private const string LoginForm = "<form action='member/member.code.php?do=login' method='post'>用户名<input name='username'>密码<input type='password' name='userpass'><input type='submit' value='登录'></form>";

        private static string ListingForm(string kind)
        {
            bool sale = kind == "sale";
            return "<form action='member/member.code.php?do=save&cn=" + kind + "' method='post'><table>"
                + "<tr><td>标题：</td><td><input name='title'></td></tr>"
                + "<tr><td>物业类型：</td><td><input type='radio' name='wylx' value='1' checked>普通住宅<input type='radio' name='wylx' value='2'>别墅<input type='radio' name='wylx' value='3'>写字楼<input type='radio' name='wylx' value='4'>商铺</td></tr>"
                + "<tr><td>小区：</td><td><input name='eename'><input type='hidden' name='eeid'></td></tr>"
                + "<tr><td>区域：</td><td><select name='zone'><option value='0'>请选择</option></select><select name='area'><option value='0'>请选择</option></select><input name='addres'></td></tr>"
                + "<tr><td>面积：</td><td><input name='mianji'>平方米</td></tr>"
                + "<tr><td>结构：</td><td><input name='shi'>室<input name='ting'>厅<input name='wei'>卫<input name='yangtai'>阳台</td></tr>"
                + (sale ? "<tr><td>售价：</td><td><input name='price'>万元<select name='pricetype'><option value='1'>到手</option><option value='2'>实收</option></select></td></tr>"
                    : "<tr><td>租金：</td><td><input name='price'>元/月<select name='payment'><option value='0'>面议</option><option value='1'>押一付一</option><option value='3'>押一付三</option><option value='6'>押二付三</option></select></td></tr>")
                + "<tr><td>楼层：</td><td>第<input name='floor'>层 共<input name='floors'>层 <input type='checkbox' name='dianti' value='1'>电梯</td></tr>"
                + "<tr><td>房屋情况：</td><td><select name='zhuangxiu'><option value='1'>毛坯</option><option value='2'>简装</option><option value='3'>中装</option><option value='4'>精装</option><option value='5'>豪装</option></select>"
                + "<select name='chaoxiang'><option>朝东</option><option>朝南</option><option>朝西</option><option>朝北</option><option>南北</option><option>东西</option></select></td></tr>"
                + (sale ? "<tr><td>权证情况：</td><td><input type='checkbox' name='luohu' value='1'>可落户<input type='checkbox' name='shzheng' value='1'>房产证<input type='checkbox' name='tudi' value='1'>土地证<input type='checkbox' name='year5' value='1'>满五年</td></tr>"
                    : "<tr><td>配套设施：</td><td><input type='checkbox' name='peitao[]' value='1'>床<input type='checkbox' name='peitao[]' value='2'>空调<input type='checkbox' name='peitao[]' value='3'>热水器<input type='checkbox' name='peitao[]' value='4'>宽带</td></tr>"
                    + "<tr><td>出租类型：</td><td><input type='radio' name='rtype' value='1' checked>整租<input type='radio' name='rtype' value='2'>合租<input type='radio' name='rtype' value='3'>短租 "
                    + "<input type='radio' name='restrict' value='0' checked>不限<input type='radio' name='restrict' value='1'>限男<input type='radio' name='restrict' value='2'>限女</td></tr>")
                + "<tr><td>描述：</td><td><textarea name='note'></textarea></td></tr>"
                + "</table><input type='hidden' name='enddtdays' value='15'></form>";
        }
    }
}
