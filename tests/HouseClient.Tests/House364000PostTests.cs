using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class House364000PostTests
{
    private readonly SitesFixture sites;
    private readonly House364000Site site;

    public House364000PostTests(SitesFixture sites)
    {
        this.sites = sites;
        site = sites.Server.Site<House364000Site>();
    }

    private House364000Post LoggedIn()
    {
        House364000Post post = new House364000Post();
        SitesFixture.AnswerCaptchas(post, site);
        Assert.Null(SitesFixture.Login(post, SitesFixture.Password));
        return post;
    }

    [Fact]
    public void LoginWithTheCaptchaSucceeds()
    {
        Assert.True(LoggedIn().CheckLogin());
    }

    [Fact]
    public void PostStoresBothAreasAndTheThumbnailAndFindsTheId()
    {
        HouseData sale = sites.Sale();
        sale.Wymc = "丰泽区";

        HousePostStatus status = SitesFixture.Run(LoggedIn(), HousePostAction.Post, sale).Single();

        Assert.True(status.Success, status.Message);
        Assert.Equal("http://house.364000.com/show.php?contentid=" + status.DataRefId, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal(new[] { "出售", "89.5", "75", "2", "3", "全装", "万/套", "80001234" },
            new[] { "info[typeid]", "info[jzmj]", "info[symj]", "info[areaid]", "info[shi]", "info[zhuangxiu]", "info[unit]", "info[qq]" }.Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "水", "电" }, listing.Fields.GetValues("info[jcss][]"));
        Assert.Equal(new[] { listing.Fields["thumb"] }, listing.Photos.Select(p => p.Url));
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        House364000Post post = LoggedIn();
        HouseData sale = sites.Sale();
        sale.DataRefId = SitesFixture.Run(post, HousePostAction.Post, sale).Single().DataRefId;

        Assert.True(SitesFixture.Run(post, HousePostAction.Delete, sale).Single().Success);
        Assert.False(site.Listings.ContainsKey(sale.DataRefId));
        Assert.Equal("删除失败", SitesFixture.Run(post, HousePostAction.Delete, sale).Single().Message);
    }
}
