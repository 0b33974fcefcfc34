using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class Fc596PostTests : SiteTests<Fc596Post, Fc596Site>
{
    public Fc596PostTests(SitesFixture sites)
        : base(sites)
    {
    }

    /// <summary>
    /// A shared rental (合租) as the site holds it once posted, on its list type=3.
    /// </summary>
    private HouseData Posted()
    {
        return Stored(sites.Rent(), "3", "house[title]");
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        AssertLoginNeedsTheRightPassword("用户名或密码错误");
    }

    [Fact]
    public void PostOfASharedRentalFindsItsIdOnTheSharedRentalList()
    {
        HouseData rent = sites.Rent();
        rent.Wymc = "丰泽区";

        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, rent);

        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("3", listing.Kind);
        Assert.Equal(new[] { "东方花园", "丰泽区", "2500", "89", "3", "普通住宅", "精装", "南", "13905951234" },
            new[] { "house[xiaoqu]", "house[district]", "house[price]", "house[area]", "house[room]", "house[type]", "house[fitment]", "house[toward]", "house[mobile]" }
                .Select(n => listing.Fields[n]));
        // house[facilities][] is stored with one value per chosen facility.
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("house[facilities][]"));
        Assert.Equal(2, listing.Photos.Count);
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        AssertDeletesOnce(LoggedIn(), Posted());
    }

    [Fact]
    public void RefreshReportsTheSitesAnswer()
    {
        Fc596Post post = LoggedIn();
        HouseData rent = Posted();

        Assert.Equal("刷新成功", Run(post, HousePostAction.Refresh, rent).Message);
        Assert.Equal(1, site.Listings[rent.DataRefId].Refreshed);
        // The stub's ids count up from 101 per site, so 999 names no listing until hundreds of ids
        // have been used, and refreshing it must give the site's refusal text as the message.
        rent.DataRefId = "999";
        Assert.Equal("请选择要刷新的房源", Run(post, HousePostAction.Refresh, rent).Message);
    }
}
