using HouseClient;
using Openlab.Utils;
using Xunit;

public class HelperTests
{
    [Fact]
    public void TrySubStringKeepsTheValueOnAMiss()
    {
        string value = "kept";
        Assert.False(CrawlHelper.TrySubString("alert('x')", "errorhandle_('", "'", ref value));
        Assert.False(CrawlHelper.TrySubString("alert('x", "alert('", "'", ref value));
        Assert.False(CrawlHelper.TrySubString(null, "alert('", "'", ref value));
        Assert.Equal("kept", value);
        Assert.True(CrawlHelper.TrySubString("alert('a');alert('b')", "alert('", "'", ref value));
        Assert.Equal("a", value);
        Assert.True(CrawlHelper.TrySubString2("cb([1,(2)])", "cb(", ")", ref value));
        Assert.Equal("[1,(2)]", value);
    }

    [Fact]
    public void ScriptValuesAndUrlParametersAreFoundByName()
    {
        string script = "var xpstr = 1; subitems[0] = '/up/a.jpg';\n pstr=\"验证码错误\"; document.form1.dosubmit.value='b1';";
        Assert.Equal("验证码错误", HouseHelper.Instance.GetValueByParamName(script, "pstr", string.Empty));
        Assert.Equal("/up/a.jpg", HouseHelper.Instance.GetValueByParamName(script, "subitems[0]", string.Empty));
        Assert.Equal("b1", HouseHelper.Instance.GetValueByParamName(script, "document.form1.dosubmit.value", string.Empty));
        Assert.Equal("none", HouseHelper.Instance.GetValueByParamName(script, "subitems[4]", "none"));

        Assert.Equal("42", HouseHelper.Instance.GetUrlParamByName("/manage.php?action=x&contentid=42", "contentid"));
        Assert.Equal(string.Empty, HouseHelper.Instance.GetUrlParamByName("/manage.php", "id"));
    }

    [Fact]
    public void ContextUrlsResolveAgainstThePage()
    {
        string page = "http://fz.cnhouse.com/index.php?do=member&cn=sale";
        Assert.Equal("http://fz.cnhouse.com/ajax.php?do=opt", HousePostBase.GetContextUrl(page, "ajax.php?do=opt"));
        Assert.Equal("http://fz.cnhouse.com/sale_1.html", HousePostBase.GetContextUrl(page, "/sale_1.html"));
        Assert.Equal("http://www.ptfdc.com/a", HousePostBase.GetContextUrl(page, "http://www.ptfdc.com/a"));
        Assert.Equal(page, HousePostBase.GetContextUrl(page, string.Empty));
    }
}
