/*
 * Runs the command-line program under mono as its own process, with http_proxy aimed at the local
 * sites server, and checks its exit code and printed lines.
 */
using System.Diagnostics;
using System.Linq;
using System.Text;

using Sites;
using Xunit;

/// <summary>
/// Runs the start, RenriTra.exe, as a broker would: through the stand-in sites as its http_proxy.
/// </summary>
[Collection("Sites")]
public class StartTests
{
    private readonly SitesFixture sites;

    public StartTests(SitesFixture sites)
    {
        this.sites = sites;
    }

    private int Run(string arguments, out string output)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "RenriTra.exe " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + sites.Port;
        using (Process process = Process.Start(info))
        {
            // Input is closed so the program cannot wait on it. Output is read to the end before
            // WaitForExit so a full pipe cannot block the child.
            process.StandardInput.Close();
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    [Fact]
    public void PostOfTheExampleListingPrintsTheStoredId()
    {
        string output;
        Assert.Equal(0, Run("CnHouse post broker " + SitesFixture.Password + " examples/sale.json", out output));

        // The stored id is the last word printed. The three expected lines are the login result,
        // the CheckLogin result, and ok with the listing's URL and id.
        Listing listing = sites.Server.Site<CnHouseSite>().Listings[output.Trim().Split(' ').Last()];
        Assert.Equal(new[] { "login: ok", "CheckLogin: True", "ok http://fz.cnhouse.com/sale_" + listing.Id + ".html " + listing.Id },
            output.Trim().Split('\n'));
        Assert.Equal(new[] { "客厅", "主卧" }, listing.Photos.Select(p => p.Title));
    }

    [Fact]
    public void AWrongActionPrintsTheUsage()
    {
        string output;
        // An unknown action exits with code 2 and prints the usage.
        Assert.Equal(2, Run("CnHouse publish broker " + SitesFixture.Password, out output));
        Assert.StartsWith("usage: mono RenriTra.exe SITE ACTION", output);
    }
}
