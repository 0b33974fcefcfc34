using System.Collections.Specialized;
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class PtfdcPostTests
{
    private readonly SitesFixture sites;
    private readonly PtfdcSite site;

    public PtfdcPostTests(SitesFixture sites)
    {
        this.sites = sites;
        site = sites.Server.Site<PtfdcSite>();
    }

    private PtfdcPost LoggedIn()
    {
        PtfdcPost post = new PtfdcPost();
        Assert.Null(SitesFixture.Login(post, SitesFixture.Password));
        return post;
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        Assert.True(LoggedIn().CheckLogin());

        PtfdcPost post = new PtfdcPost();
        Assert.Equal("登录失败，用户名或密码错误", SitesFixture.Login(post, "wrong"));
        Assert.False(post.CheckLogin());
    }

    [Fact]
    public void PostOfARentalWithItsCaptchaStoresItsFieldsAndPhotos()
    {
        PtfdcPost post = LoggedIn();
        SitesFixture.AnswerCaptchas(post, site);
        HouseData rent = sites.Rent();
        rent.Wymc = "荔城区";
        rent.CommName = "拱辰";
        rent.RentData.Room = "次卧";

        HousePostStatus status = SitesFixture.Run(post, HousePostAction.Post, rent).Single();

        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("54", listing.Kind);
        Assert.Equal(new[] { "东方花园两房出租", "3402", "3422", "3", "合租", "次卧", "限女", "押1付3", "2500", "89.5", "13905951234" },
            new[] { "info[title]", "info[quyu]", "info[pianqu]", "info[shi]", "info[rent_type]", "info[room]", "info[restrict]", "info[payment]", "info[price]", "info[area]", "info[tel]" }
                .Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("info[peizhi][]"));
        Assert.Equal(new[] { "photo1.jpg", "photo2.jpg" }, listing.Photos.Select(p => p.Title));
        Assert.Equal(new[] { "photo1.jpg", "photo2.jpg" }, listing.Fields.GetValues("photos_alt[]"));
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        PtfdcPost post = LoggedIn();
        HouseData rent = sites.Rent();
        rent.DataRefId = site.AddListing("54", new NameValueCollection { { "info[title]", rent.Title } }).Id;

        Assert.True(SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Success);
        Assert.False(site.Listings.ContainsKey(rent.DataRefId));
        Assert.Equal("删除失败", SitesFixture.Run(post, HousePostAction.Delete, rent).Single().Message);
    }
}
