using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class CnHousePostTests
{
    private readonly SitesFixture sites;
    private readonly CnHouseSite site;

    public CnHousePostTests(SitesFixture sites)
    {
        this.sites = sites;
        site = sites.Server.Site<CnHouseSite>();
    }

    private CnHousePost LoggedIn()
    {
        CnHousePost post = new CnHousePost();
        Assert.Null(SitesFixture.Login(post, SitesFixture.Password));
        return post;
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        Assert.True(LoggedIn().CheckLogin());

        CnHousePost post = new CnHousePost();
        Assert.Equal(StringResource.LoginErrorUser, SitesFixture.Login(post, "wrong"));
        Assert.False(post.CheckLogin());
    }

    [Fact]
    public void PostStoresTheSaleListingWithItsPhotos()
    {
        HousePostStatus status = SitesFixture.Run(LoggedIn(), HousePostAction.Post, sites.Sale()).Single();

        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("http://fz.cnhouse.com/sale_" + listing.Id + ".html", status.Message);
        Assert.Equal("正祥城精装三房南北通透满五年唯一住房", listing.Fields["title"]);
        Assert.Equal("120", listing.Fields["price"]);
        Assert.Equal("89.5", listing.Fields["mianji"]);
        Assert.Equal("5", listing.Fields["floor"]);
        Assert.Equal("18", listing.Fields["floors"]);
        Assert.Equal("1", listing.Fields["dianti"]);
        Assert.Equal("1002", listing.Fields["eeid"]);
        Assert.Equal(new[] { "照片1", "照片2" }, listing.Photos.Select(p => p.Title));
        Assert.True(listing.Photos[0].Main);
        Assert.False(listing.Photos[1].Main);
    }

    [Fact]
    public void DeleteRemovesTheRentListingOnce()
    {
        CnHousePost post = LoggedIn();
        HouseData rent = sites.Rent();
        rent.DataRefId = SitesFixture.Run(post, HousePostAction.Post, rent).Single().DataRefId;
        Listing listing = site.Listings[rent.DataRefId];
        Assert.Equal(new[] { "2", "2" }, new[] { listing.Fields["zone"], listing.Fields["rtype"] });
        Assert.Equal("21", listing.Fields["area"]);
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("peitao[]"));

        Assert.True(SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Success);
        Assert.False(site.Listings.ContainsKey(rent.DataRefId));
        Assert.Equal("删除失败", SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Message);
    }

    [Fact]
    public void RefreshReportsSuccess()
    {
        CnHousePost post = LoggedIn();
        HouseData sale = sites.Sale();
        sale.DataRefId = SitesFixture.Run(post, HousePostAction.Post, sale).Single().DataRefId;

        HousePostStatus status = SitesFixture.Run(post, HousePostAction.Refresh, sale).Single();

        Assert.True(status.Success);
        Assert.Equal("刷新成功", status.Message);
    }
}
