using System.Collections.Generic;
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class A0598PostTests : SiteTests<A0598Post, A0598Site>
{
    public A0598PostTests(SitesFixture sites)
        : base(sites)
    {
    }

    [Fact]
    public void LoginAsksForTheCaptchaAgainWhenItIsRefused()
    {
        List<string> refusals = new List<string>();
        A0598Post post = RefusingOnce(refusals);

        // A null answer from Login together with a true CheckLogin shows that the retry got in,
        // and the list shows exactly one refusal came before it.
        Assert.Null(Login(post, SitesFixture.Password));
        Assert.Equal(new[] { "验证码错误，请重新输入" }, refusals);
        Assert.True(post.CheckLogin());
    }

    [Fact]
    public void PostStoresTheSaleListingWithItsPhotos()
    {
        HouseData sale = sites.Sale();
        sale.Wymc = "三元区";

        HousePostStatus status = Run(LoggedIn(), HousePostAction.Post, sale);

        Assert.True(status.Success, status.Message);
        Assert.Equal("http://2s.a0598.com/view.asp?idno=" + status.DataRefId, status.Message);
        // The listing is looked up by the DataRefId the post reported, so a wrong id fails here
        // before any field is compared.
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("12", listing.Kind);
        Assert.Equal(new[] { "正祥城精装三房南北通透满五年唯一住房急售", "120", "89.5", "5", "2008" },
            new[] { "title", "price", "mianji", "floor", "niandai" }.Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "2", "3", "1", "3", "2", "1", "1" },
            new[] { "area", "zx", "wylx", "fx_s", "fx_t", "fx_w", "fx_y" }.Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "照片1", "照片2" }, listing.Photos.Select(p => p.Title));
    }
}
