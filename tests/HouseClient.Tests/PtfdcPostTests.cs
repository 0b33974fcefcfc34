/*
 * Runs this site's class through the shared test base against its local test site. It covers login
 * with the right and a wrong password, a rental post whose first captcha answer is refused, and
 * deletion. The post test reads the stored form by field name, showing how listing data lands in
 * the site's form.
 */
using System.Collections.Generic;
using System.Linq;

using HouseClient;
using HousePostCommon.Model;
using Sites;
using Xunit;

[Collection("Sites")]
public class PtfdcPostTests : SiteTests<PtfdcPost, PtfdcSite>
{
    public PtfdcPostTests(SitesFixture sites)
        : base(sites)
    {
    }

    [Fact]
    public void LoginSucceedsWithTheRightPasswordOnly()
    {
        AssertLoginNeedsTheRightPassword("登录失败，用户名或密码错误");
    }

    [Fact]
    public void PostOfARentalRetriesARefusedCaptchaAndStoresItsFieldsAndPhotos()
    {
        HouseData rent = sites.Rent();
        rent.Wymc = "荔城区";
        rent.CommName = "拱辰";
        rent.RentData.Room = "次卧";
        List<string> refusals = new List<string>();
        // The first captcha answer is wrong, so exactly one refusal message is recorded before the
        // right code goes through.
        PtfdcPost post = RefusingOnce(refusals);
        Assert.Null(Login(post, SitesFixture.Password));

        HousePostStatus status = Run(post, HousePostAction.Post, rent);

        Assert.Equal(new[] { "验证码错误" }, refusals);
        Assert.True(status.Success, status.Message);
        Listing listing = site.Listings[status.DataRefId];
        Assert.Equal("54", listing.Kind);
        // 荔城区 and 拱辰 become the ids 3402 and 3422. 押1付3 comes from deposit 1 and pay 3.
        Assert.Equal(new[] { "东方花园两房出租", "3402", "3422", "3", "合租", "次卧", "限女", "押1付3", "2500", "89.5", "13905951234" },
            new[] { "info[title]", "info[quyu]", "info[pianqu]", "info[shi]", "info[rent_type]", "info[room]", "info[restrict]", "info[payment]", "info[price]", "info[area]", "info[tel]" }
                .Select(n => listing.Fields[n]));
        Assert.Equal(new[] { "2", "4" }, listing.Fields.GetValues("info[peizhi][]"));
        // Photos are stored under their file names, not the 照片 titles the fixture gives them.
        Assert.Equal(new[] { "photo1.jpg", "photo2.jpg" }, listing.Photos.Select(p => p.Title));
        Assert.Equal(new[] { "photo1.jpg", "photo2.jpg" }, listing.Fields.GetValues("photos_alt[]"));
    }

    [Fact]
    public void DeleteRemovesTheListingOnce()
    {
        AssertDeletesOnce(LoggedIn(), Stored(sites.Rent(), "54", "info[title]"));
    }
}
