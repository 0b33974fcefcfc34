using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using HouseClient;
using HouseCommon.Model;
using HousePostCommon.Model;
using Sites;
using Xunit;

/// <summary>
/// Drives a site class as the program does, against its stand-in site.
/// </summary>
public abstract class SiteTests<TPost, TSite>
    where TPost : HousePostBase, new()
    where TSite : Site
{
    protected readonly SitesFixture sites;
    protected readonly TSite site;

    protected SiteTests(SitesFixture sites)
    {
        this.sites = sites;
        site = sites.Server.Site<TSite>();
    }

    /// <summary>
    /// A logged-in class whose captchas are answered with the code of the stand-in's last picture.
    /// </summary>
    protected TPost LoggedIn()
    {
        TPost post = new TPost();
        post.InputImageCode += e => post.InputImageCodeCallback(site.LastCode, (ok, message) => Assert.True(ok, message));
        Assert.Null(Login(post, SitesFixture.Password));
        return post;
    }

    /// <summary>
    /// A class whose every captcha is refused once, its message added to refusals, then answered
    /// with the code of a new picture.
    /// </summary>
    protected TPost RefusingOnce(List<string> refusals)
    {
        TPost post = new TPost();
        post.InputImageCode += e =>
        {
            Assert.NotNull(e.Image);
            post.InputImageCodeCallback("wrong", (ok, message) => refusals.Add(message));
            post.ReGetImageCode();
            post.InputImageCodeCallback(site.LastCode, (ok, message) => Assert.True(ok, message));
        };
        return post;
    }

    /// <summary>
    /// Logs in; null on success, else the reported message.
    /// </summary>
    protected static string Login(HousePostBase post, string password)
    {
        string result = "no answer";
        post.LoginCompleted += (success, message) => result = success ? null : message;
        post.Login(new SiteUser { UserName = "broker", Password = password });
        return result;
    }

    /// <summary>
    /// Runs the action on one listing and gives its result.
    /// </summary>
    protected static HousePostStatus Run(HousePostBase post, HousePostAction action, HouseData item)
    {
        List<HousePostStatus> results = new List<HousePostStatus>();
        Action<HouseData, HousePostStatus> report = (data, status) => results.Add(status);
        post.ItemCompleted += report;
        post.Start(action, new[] { item });
        post.ItemCompleted -= report;
        return results.Single();
    }

    /// <summary>
    /// The listing as the site holds it once posted: stored under kind, its title in titleField.
    /// </summary>
    protected HouseData Stored(HouseData data, string kind, string titleField)
    {
        data.DataRefId = site.AddListing(kind, new NameValueCollection { { titleField, data.Title } }).Id;
        return data;
    }

    /// <summary>
    /// The right password logs in and CheckLogin agrees; a wrong one is refused with refusal.
    /// </summary>
    protected void AssertLoginNeedsTheRightPassword(string refusal)
    {
        Assert.True(LoggedIn().CheckLogin());

        TPost post = new TPost();
        Assert.Equal(refusal, Login(post, "wrong"));
        Assert.False(post.CheckLogin());
    }

    /// <summary>
    /// Delete removes the stored listing; a second delete fails.
    /// </summary>
    protected void AssertDeletesOnce(TPost post, HouseData data)
    {
        Assert.True(Run(post, HousePostAction.Delete, data).Success);
        Assert.False(site.Listings.ContainsKey(data.DataRefId));
        Assert.Equal("删除失败", Run(post, HousePostAction.Delete, data).Message);
    }
}
