using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class House364000PostTests : SiteTests<House364000Post, House364000Site>
{
    public House364000PostTests(SitesFixture sites)
        : base(sites)
    {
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

        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, sale);

        Assert.True(status.Success, status.Message);
        Assert.Equal("http://house.364000.com/show.php?contentid=" + status.DataRefId, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal(new[] { "出售", "89.5", "75", "2", "3", "全装", "万/套", "80001234" },
            new[] { "info[typeid]", "info[jzmj]", "info[symj]", "info[areaid]", "info[shi]", "info[zhuangxiu]", "info[unit]", "info[qq]" }.Select(n => listing.Fields[n]));
        // info[jcss][] keeps both checked facilities as separate values.
        Assert.Equal(new[] { "水", "电" }, listing.Fields.GetValues("info[jcss][]"));
        // Exactly one photo is attached, and its url is the value sent in the thumb field.
        Assert.Equal(new[] { listing.Fields["thumb"] }, listing.Photos.Select(p => p.Url));
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        House364000Post post = LoggedIn();
        HouseData sale = sites.Sale();
        sale.DataRefId = Run(post, HousePostAction.Post, sale).DataRefId;

        AssertDeletesOnce(post, sale);
    }
}
