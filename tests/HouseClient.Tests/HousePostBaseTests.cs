/*
 * Checks that each action a site class does not support fails for every listing with its
 * not-supported message, and that Finished follows once per Start call.
 */
using System.Collections.Generic;

using HouseClient;
using HousePostCommon.Model;
using Xunit;

public class HousePostBaseTests
{
    [Fact]
    public void AnActionASiteDoesNotOfferFailsEachItemThenFinishes()
    {
        List<string> reports = new List<string>();
        A0598Post site = new A0598Post();
        site.ItemCompleted += (data, status) => reports.Add(data.DataRefId + ":" + status.Success + ":" + status.Message);
        site.Finished += () => reports.Add("finished");

        // Two runs in a row show that each run raises its own Finished after that run's item
        // reports.
        site.Start(HousePostAction.Delete, new[] { new HouseData { DataRefId = "1" }, new HouseData { DataRefId = "2" } });
        site.Start(HousePostAction.Refresh, new[] { new HouseData { DataRefId = "3" } });

        Assert.Equal(new[] { "1:False:" + StringResource.NotSupportDelete, "2:False:" + StringResource.NotSupportDelete, "finished",
            "3:False:" + StringResource.NotSupportRefresh, "finished" }, reports);
    }
}
