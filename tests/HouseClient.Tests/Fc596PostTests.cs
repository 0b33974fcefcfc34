using System.Collections.Specialized;
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class Fc596PostTests
{
    private readonly SitesFixture sites;
    private readonly Fc596Site site;

    public Fc596PostTests(SitesFixture sites)
    {
        this.sites = sites;
        site = sites.Server.Site<Fc596Site>();
    }

    private Fc596Post LoggedIn()
    {
        Fc596Post post = new Fc596Post();
        Assert.Null(SitesFixture.Login(post, SitesFixture.Password));
        return post;
    }

    /// <summary>
    /// A shared rental (合租) as the site holds it once posted, on its list type=3.
    /// </summary>
    private HouseData Posted()
    {
        HouseData rent = sites.Rent();
        rent.DataRefId = site.AddListing("3", new NameValueCollection { { "house[title]", rent.Title } }).Id;
        return rent;
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        Assert.True(LoggedIn().CheckLogin());

        Fc596Post post = new Fc596Post();
        Assert.Equal("用户名或密码错误", SitesFixture.Login(post, "wrong"));
        Assert.False(post.CheckLogin());
    }

    [Fact]
    public void PostOfASharedRentalFindsItsIdOnTheSharedRentalList()
    {
        HouseData rent = sites.Rent();
        rent.Wymc = "丰泽区";

        HousePostStatus status = SitesFixture.Run(LoggedIn(), HousePostAction.Post, rent).Single();

        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("3", listing.Kind);
        Assert.Equal(new[] { "东方花园", "丰泽区", "2500", "89", "3", "普通住宅", "精装", "南", "13905951234" },
            new[] { "house[xiaoqu]", "house[district]", "house[price]", "house[area]", "house[room]", "house[type]", "house[fitment]", "house[toward]", "house[mobile]" }
                .Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("house[facilities][]"));
        Assert.Equal(2, listing.Photos.Count);
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        Fc596Post post = LoggedIn();
        HouseData rent = Posted();

        Assert.True(SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Success);
        Assert.False(site.Listings.ContainsKey(rent.DataRefId));
        Assert.Equal("删除失败", SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Message);
    }

    [Fact]
    public void RefreshReportsTheSitesAnswer()
    {
        Fc596Post post = LoggedIn();
        HouseData rent = Posted();

        Assert.Equal("刷新成功", SitesFixture.Run(post, HousePostAction.Refresh, rent).Single().Message);
        Assert.Equal(1, site.Listings[rent.DataRefId].Refreshed);
        rent.DataRefId = "999";
        Assert.Equal("请选择要刷新的房源", SitesFixture.Run(post, HousePostAction.Refresh, rent).Single().Message);
    }
}
