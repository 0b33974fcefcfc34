using System.Linq;
using System.Net;
using System.Net.Sockets;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class CnHousePostTests : SiteTests<CnHousePost, CnHouseSite>
{
    public CnHousePostTests(SitesFixture sites)
        : base(sites)
    {
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        AssertLoginNeedsTheRightPassword(StringResource.LoginErrorUser);
    }

    [Fact]
    public void AnUnreachableSiteIsReportedNotThrown()
    {
        // The default proxy is process-wide, so the old one is kept here and put back in finally
        // for the tests that follow.
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        // Binding to port 0 lets the system pick a free port, and stopping the listener right
        // after leaves that port closed, so nothing answers through the proxy set here.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
        closed.Stop();
        try
        {
            // The failed connection must come back as Login's message rather than as an exception.
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", Login(new CnHousePost(), SitesFixture.Password));
        }
        finally
        {
            WebRequest.DefaultWebProxy = proxy;
        }
    }

    [Fact]
    public void PostStoresTheSaleListingWithItsPhotos()
    {
        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, sites.Sale());

        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        // Unlike the A0598 test, the expected url is built from the stored listing's Id, read back
        // through the reported DataRefId.
        Assert.Equal("http://fz.cnhouse.com/sale_" + listing.Id + ".html", status.Message);
        Assert.Equal(new[] { "正祥城精装三房南北通透满五年唯一住房", "120", "89.5", "5", "18", "1", "1002" },
            new[] { "title", "price", "mianji", "floor", "floors", "dianti", "eeid" }.Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "照片1", "照片2" }, listing.Photos.Select(p => p.Title));
        // Only the first photo is marked main.
        Assert.Equal(new[] { true, false }, listing.Photos.Select(p => p.Main));
    }

    [Fact]
    public void DeleteRemovesTheRentListingWhoseZoneAndAreaWerePicked()
    {
        CnHousePost post = LoggedIn();
        HouseData rent = sites.Rent();
        rent.DataRefId = Run(post, HousePostAction.Post, rent).DataRefId;
        Listing listing = site.Listings[rent.DataRefId];
        Assert.Equal(new[] { "2", "21", "2" }, new[] { "zone", "area", "rtype" }.Select(n => listing.Fields[n]));
        // peitao[] is sent once per checked box, so the stored field holds two values.
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("peitao[]"));

        AssertDeletesOnce(post, rent);
    }

    [Fact]
    public void RefreshKeepsTheListingAndReportsSuccess()
    {
        CnHousePost post = LoggedIn();
        HouseData sale = sites.Sale();
        sale.DataRefId = Run(post, HousePostAction.Post, sale).DataRefId;

        HousePostStatus status = Run(post, HousePostAction.Refresh, sale);

        Assert.True(status.Success);
        Assert.Equal("刷新成功", status.Message);
        Assert.Equal(1, site.Listings[sale.DataRefId].Refreshed);
    }
}
