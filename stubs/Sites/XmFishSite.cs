// Stand-in for the listing website www.xiaoyu.com, its broker pages on e.xiaoyu.com and the
// agent lists on hot.xmfish.com (XmFishPost), which can't be reached here: one store for the three.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Sites
{
    public class XmFishSite : Site
    {
        private const int PageSize = 10;
        private static readonly string[] districts = { "思明区", "湖里区", "集美区", "海沧区" };
        private static readonly string[][] locations = { new[] { "莲前", "厦港" }, new[] { "江头", "五缘湾" }, new[] { "杏林", "集美学村" }, new[] { "新阳", "嵩屿" } };

        /// <summary>
        /// The listing attributes, by the id that each field's value1 carries.
        /// </summary>
        private static readonly Dictionary<string, string> attributes = new Dictionary<string, string>
        {
            { "31", "价格" }, { "32", "小区" }, { "33", "类型" }, { "34", "价格描述" }, { "35", "面积" }, { "36", "房室" }, { "37", "房厅" }, { "38", "房卫" },
            { "39", "所在楼层" }, { "40", "总楼层" }, { "41", "建造年限" }, { "42", "详细地址" }, { "43", "房间朝向" }, { "44", "装修" }, { "45", "出租方式" },
            { "46", "付款方式" }, { "47", "合租要求" }, { "48", "配套" }
        };

        /// <summary>
        /// The login tokens, a cookie of the whole xiaoyu.com domain.
        /// </summary>
        private readonly HashSet<string> members = new HashSet<string>();
        private readonly string salt = Guid.NewGuid().ToString("N");

        public XmFishSite(SiteServer server)
            : base(server, Encoding.UTF8, "www.xiaoyu.com", "e.xiaoyu.com", "hot.xmfish.com")
        {
        }

        public override void Serve(Exchange x)
        {
            Cookie member = x.Request.Cookies["xy_member"];
            if (x.Request.Url.Host == "hot.xmfish.com")
            {
                Agent(x);
            }
            else if (x.Path == "/login")
            {
                x.Write("<html><body><form action='/search'><input name='q'></form><form action='/login/check' method='post'>手机号<input name='mobile'>密码<input type='password' name='password'></form></body></html>");
            }
            else if (x.Path == "/login/check")
            {
                if (!CheckAccount(x.Form["mobile"], x.Form["password"]))
                {
                    x.Write("<html><body><div class='regIgnore'>手机号或密码错误</div></body></html>");
                    return;
                }
                members.Add(x.Session.Id);
                x.Response.AppendHeader("Set-Cookie", "xy_member=" + x.Session.Id + "; domain=.xiaoyu.com; path=/");
                x.Write("<html><body>登录成功，跳转中请稍候...</body></html>");
            }
            else if (member == null || !members.Contains(member.Value))
            {
                x.Response.Redirect("http://www.xiaoyu.com/login");
            }
            else
            {
                Broker(x);
            }
        }

        private void Broker(Exchange x)
        {
            switch (x.Path)
            {
                case "/item/edit":
                    if (x.Form.Count == 0)
                    {
                        x.Write("<html><body><form action='/search'><input name='q'></form><form action='/item/edit' method='post'>"
                            + "<div class='control-group'><label>标题：</label><input name='title'></div>"
                            + "<div class='control-group'><label>分类：</label><span id='category'></span></div>"
                            + "<div class='control-group'><label>区域：</label><select name='area_id'><option value='0'>请选择</option>"
                            + string.Concat(districts.Select((d, i) => "<option value='" + (i + 1) + "'>" + d + "</option>")) + "</select></div>"
                            + "<textarea name='desc_html'></textarea></form></body></html>");
                    }
                    else
                    {
                        Save(x);
                    }
                    break;
                case "/item/category":
                    x.Write("<div class='control-group'><label>分类：</label><select name='category[]'><option value='19'>房产</option></select>"
                        + "<select name='category[]'><option value='20'>二手房</option><option value='23'>租房</option></select></div>");
                    break;
                case "/item/attribute":
                    x.Write(Attributes(x.Query["cid"] == "20"));
                    break;
                case "/item/location":
                    if (x.Request.Headers["X-Requested-With"] != "XMLHttpRequest")
                    {
                        x.Response.StatusCode = 400;
                        return;
                    }
                    int area = int.Parse(x.Query["area_id"]);
                    x.Write("<select name='location_id'><option value='0'>不限</option>"
                        + string.Concat(locations[area - 1].Select((l, i) => "<option value='" + area + (i + 1) + "'>" + l + "</option>")) + "</select>");
                    break;
                case "/upload.json":
                    x.Write("{\"result\":true,\"photo\":" + Json(AddPhoto(x, "picdata", "/upload/item/").Url).Replace("/", "\\/") + ",\"msg\":\"\"}");
                    break;
                case "/item/stock":
                    x.Write("<html><body>房源" + x.Query["id"] + (Listings.ContainsKey(x.Query["id"] ?? string.Empty) ? "已入库" : "不存在") + "</body></html>");
                    break;
            }
        }

        private void Save(Exchange x)
        {
            string[] categories = x.Form.GetValues("category[]") ?? new string[0];
            string[] values = x.Form.GetValues("attr[]") ?? new string[0];
            string error = string.IsNullOrEmpty(x.Form["title"]) ? "请填写标题" : !categories.Contains("19") || !(categories.Contains("20") || categories.Contains("23")) ? "请选择分类"
                : !values.Any(v => v.StartsWith("31:")) ? "请填写价格" : null;
            if (error != null)
            {
                x.Write("{\"result\":false,\"msg\":\"" + string.Concat(error.Select(c => "\\u" + ((int)c).ToString("x4"))) + "\"}");
                return;
            }
            Listing listing = AddListing(categories.Contains("20") ? "sale" : "rent", x.Form);
            foreach (string[] pair in values.Select(v => v.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && attributes.ContainsKey(p[0])))
            {
                listing.Fields.Add(attributes[pair[0]], pair[1]);
            }
            listing.Photos.AddRange(Enumerable.Range(1, 5).Select(i => x.Form["img" + i]).Where(url => url != null).Select(PhotoAt));
            x.Write("{\"result\":true,\"data\":{\"id\":\"" + listing.Id + "\"}}");
        }

        /// <summary>
        /// The broker's listings on hot.xmfish.com, paged when there is more than one page, and their repost.
        /// </summary>
        private void Agent(Exchange x)
        {
            if (x.Path == "/chanel/housebg/agentopr.html")
            {
                Listing listing = Listings.Values.FirstOrDefault(l => x.Form["p1"] == "repost" && Check(l) == x.Form["p2"]);
                if (listing != null)
                {
                    listing.Refreshed++;
                }
                x.Write(listing != null ? "{\"e\":true,\"m\":\"重新发布成功\"}" : "{\"e\":false,\"m\":\"参数错误\"}");
                return;
            }
            int page = int.Parse(x.Query["page"] ?? "1");
            List<Listing> all = Newest(null).ToList();
            int pages = (all.Count + PageSize - 1) / PageSize;
            x.Write("<html><body><ul>" + string.Concat(all.Skip((page - 1) * PageSize).Take(PageSize).Select(l =>
                "<li><a href='http://www.xiaoyu.com/house/" + l.Kind + "-" + l.Id + ".html'>" + l.Fields["title"] + "</a> <a href='javascript:;' class='repost' check=\"" + Check(l) + "\">重新发布</a></li>"))
                + "</ul>" + (pages > 1 ? "<a title='首页' href=''>首页</a> [Pages:" + page + "/" + pages + "]" : string.Empty) + "</body></html>");
        }

        private string Check(Listing listing)
        {
            return (salt + listing.Id).GetHashCode().ToString("x8");
        }

        private static string Attributes(bool sale)
        {
            return Group("价格：", Input("31"))
                + Group("小区：", Input("32"))
                + Group("类型：", AttributeSelect("33", "普通住宅", "别墅", "写字楼", "商铺"))
                + (sale ? Group("价格描述：", "<select class='select' name='attr[]' value1='34'><option value='1'>不满二</option><option value='2'>满五</option><option value='3'>满二</option></select>") : string.Empty)
                + Group("面积：", Input("35"))
                + Group("房室：", AttributeSelect("36", "一", "二", "三", "四", "五"))
                + Group("房厅：", AttributeSelect("37", "零", "一", "二", "三"))
                + Group("房卫：", AttributeSelect("38", "零", "一", "二", "三"))
                + Group("楼层：", "第" + Input("39") + "层 共" + Input("40") + "层")
                + Group("建造年限：", Input("41"))
                + Group("详细地址：", Input("42"))
                + Group("房间朝向：", AttributeSelect("43", "东", "南", "西", "北", "南北", "东西"))
                + Group("装修：", AttributeSelect("44", "毛坯", "简单装修", "中等装修", "精装修", "豪华装修"))
                + (sale ? string.Empty : Group("出租方式：", AttributeSelect("45", "整租", "合租"))
                    + Group("付款方式：", AttributeSelect("46", "押1付1", "押1付3", "押2付3"))
                    + Group("合租要求：", string.Concat(new[] { "不限", "限女", "限男" }.Select(t => "<input type='radio' name='attr[]' value1='47' value='" + t + "'>" + t)))
                    + Group("配套：", string.Concat(new[] { "床", "空调", "热水器", "宽带", "电视" }.Select(t => "<input type='checkbox' name='attr[]' value1='48' value='" + t + "'>" + t))));
        }

        private static string Group(string label, string content)
        {
            return "<div class='control-group'><label>" + label + "</label>" + content + "</div>";
        }

        private static string Input(string attribute)
        {
            return "<input name='attr[]' value1='" + attribute + "'>";
        }

        private static string AttributeSelect(string attribute, params string[] texts)
        {
            return "<select class='select' name='attr[]' value1='" + attribute + "'>" + string.Concat(texts.Select(t => "<option>" + t + "</option>")) + "</select>";
        }
    }
}
