/*
 * Tests login, post, delete and refresh of a sale listing for this site's class, with captchas
 * answered through the InputImageCode event and its callback.
 */
using System.Collections.Generic;
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class QzfcPostTests : SiteTests<QzfcPost, QzfcSite>
{
    public QzfcPostTests(SitesFixture sites)
        : base(sites)
    {
    }

    /// <summary>
    /// Stores the fixture sale under the chushou kind with its title in fmdata[subject], so delete
    /// and refresh do not depend on a post.
    /// </summary>
    private HouseData Posted()
    {
        return Stored(sites.Sale(), "chushou", "fmdata[subject]");
    }

    [Fact]
    public void LoginRefusesAWrongCaptchaThroughTheCallbackThenLogsIn()
    {
        QzfcPost post = new QzfcPost();
        List<string> answers = new List<string>();
        post.InputImageCode += e =>
        {
            // After a wrong code the callback can be called again: the first call reports False
            // with the site's message, and the second reports True with an empty message.
            post.InputImageCodeCallback("0", (ok, message) => answers.Add(ok + ":" + message));
            post.InputImageCodeCallback(site.LastCode, (ok, message) => answers.Add(ok + ":" + message));
        };

        Assert.Null(Login(post, SitesFixture.Password));
        Assert.Equal(new[] { "False:验证码错误", "True:" }, answers);
        Assert.True(post.CheckLogin());
    }

    [Fact]
    public void PostWithItsCaptchaStoresTheListingAndReturnsItsId()
    {
        HouseData sale = sites.Sale();
        sale.AreaName = "世茂云城";

        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, sale);

        Assert.True(status.Success, status.Message);
        Assert.Equal("http://www.qzfc.com/chushou/aid-" + status.DataRefId + ".html", status.Message);
        Listing listing = site.Listings[status.DataRefId];
        // fmdata[dj] is 120 times 10000 divided by the 89.5 area, which is 13407.8, with the
        // fraction dropped.
        Assert.Equal(new[] { "501", "世茂云城", "2", "13407", "1", "3", "4", "5" },
            new[] { "fmdata[pid]", "fmdata[lpmc]", "fmdata[ccid1]", "fmdata[dj]", "fmdata[yongtu][]", "fmdata[shi]", "fmdata[zxcd]", "fmdata[cx]" }.Select(n => listing.Fields[n]));
        Assert.Equal(2, listing.Photos.Count);
        // The thumbnail field holds the URL of the second stored photo.
        Assert.Equal(listing.Photos[1].Url, listing.Fields["fmdata[thumb]"]);
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        AssertDeletesOnce(LoggedIn(), Posted());
    }

    [Fact]
    public void RefreshReportsTheSitesAnswer()
    {
        QzfcPost post = LoggedIn();
        HouseData sale = Posted();

        Assert.True(Run(post, HousePostAction.Refresh, sale).Success);
        Assert.Equal(1, site.Listings[sale.DataRefId].Refreshed);
        // For an id the site does not hold, the site's own message is passed through.
        sale.DataRefId = "999";
        Assert.Equal("请选择文档", Run(post, HousePostAction.Refresh, sale).Message);
    }
}
