/*
 * Tests login, a rental post and refresh for this site's class against its local site. The post
 * test checks how each listing value is named and written in the site's form.
 */
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class XmFishPostTests : SiteTests<XmFishPost, XmFishSite>
{
    public XmFishPostTests(SitesFixture sites)
        : base(sites)
    {
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        AssertLoginNeedsTheRightPassword("手机号或密码错误");
    }

    [Fact]
    public void PostOfARentalStoresItsAttributesAndPhotos()
    {
        HouseData rent = sites.Rent();
        rent.Wymc = "湖里区";
        rent.CommName = "五缘湾";

        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, rent);

        Assert.True(status.Success, status.Message);
        Assert.Equal("http://e.xiaoyu.com/item/stock?id=" + status.DataRefId, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("rent", listing.Kind);
        // Area 89.5 is sent as 89, three rooms and two halls as 三 and 二, and 朝南 as 南.
        Assert.Equal(new[] { "东方花园两房出租", "2", "22", "2500", "东方花园", "89", "三", "二", "5", "18", "南", "精装修", "合租", "押1付3", "限女" },
            new[] { "title", "area_id", "location_id", "价格", "小区", "面积", "房室", "房厅", "所在楼层", "总楼层", "房间朝向", "装修", "出租方式", "付款方式", "合租要求" }
                .Select(n => listing.Fields[n]));
        // Each facility is sent as its own value under the one name 配套.
        Assert.Equal(new[] { "空调", "宽带" }, listing.Fields.GetValues("配套"));
        Assert.Equal(2, listing.Photos.Count);
    }

    [Fact]
    public void RefreshRepostsTheListingFromTheAgentListAndFailsForOneNotThere()
    {
        XmFishPost post = LoggedIn();
        HouseData rent = Stored(sites.Rent(), "rent", "title");

        Assert.Equal("刷新成功", Run(post, HousePostAction.Refresh, rent).Message);
        Assert.Equal(1, site.Listings[rent.DataRefId].Refreshed);

        // An id missing from the agent list makes refresh fail.
        rent.DataRefId = "999999";
        Assert.Equal("刷新失败", Run(post, HousePostAction.Refresh, rent).Message);
    }
}
