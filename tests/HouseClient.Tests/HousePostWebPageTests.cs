/*
 * Tests the form-page helper on a page with two forms. It covers picking a form by index,
 * collecting the fields a post would send, and choosing select options, radios and checkboxes by
 * the text shown near them. Each test builds a fresh page from the same constant, so one test's
 * changes never reach another.
 */
using System.Collections.Generic;
using System.Linq;

using HouseClient;
using Openlab.Utils.Html;
using Xunit;

public class HousePostWebPageTests
{
    /// <summary>
    /// The login form is index 0 and the second form, which holds every kind of field, is index 1.
    /// Its hidden input shares the name have[] with the checkboxes.
    /// </summary>
    private const string Page = @"<form id='login'><input name='user'></form>
<form id='post' action='save.php'><table>
<tr><td>区域：<select name='zone'><option value=''>请选择</option><option value='1'>鲤城区</option><option value='2'>丰泽区</option><option value='3'>丰泽区北</option></select></td></tr>
<tr><td>类型：<input type='radio' name='kind' value='a' checked>普通住宅 <input type='radio' name='kind' value='b'> <span>别墅</span></td></tr>
<tr><td>配套：<input type='checkbox' name='have[]' value='1'>水 <input type='checkbox' name='have[]' value='2'>电 <input type='checkbox' name='have[]' value='3'>宽带网络</td></tr>
<tr><td>设施：<label><input type='checkbox' name='base[]' value='x'>电梯</label><label><input type='checkbox' name='base[]' value='y'>车位</label></td></tr>
<tr><td><textarea name='note'>旧</textarea><input type='hidden' name='have[]' value='h'></td></tr>
</table></form>";

    [Fact]
    public void FormsAreTakenByIndexAndPostEveryCheckedOrPlainFieldInOrder()
    {
        Assert.Equal("login", HousePostWebPage.Create(Page).Form.Id);
        // Index 2 is past the last form, so null comes back.
        Assert.Null(HousePostWebPage.GetFormHtmlByIndex(Page, 2));
        Assert.Empty(HousePostWebPage.Create("<p>no form</p>").Fields);

        HousePostWebPage page = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(Page, 1));
        Assert.Equal("save.php", page.Form.GetAttributeString("action", string.Empty));
        page.SetValue("extra", "e");
        // Fields come in document order. Unchecked radios and checkboxes are left out, the hidden
        // have[] input is kept, and a value set by a name not on the form is added last.
        Assert.Equal(new[] { "zone=", "kind=a", "note=旧", "have[]=h", "extra=e" }, page.PostFields.Select(f => f.Key + "=" + f.Value));
    }

    [Fact]
    public void SelectPicksEqualThenContainedTextThenDefaultIndexOrKeepsItsValue()
    {
        HousePostWebPage page = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(Page, 1));
        HtmlElement zone = page.Form.GetElementsByTagName("select")[0];
        TextField field = page.GetFieldByHtmlElement(zone);

        // The exact text 丰泽区 picks option 2, even though option 3 also contains that text.
        page.SetSelectByText(zone, "丰泽区", 0);
        Assert.Equal("2", field.FieldValue);
        // With no option equal to the text, an option whose text lies inside the given text is
        // taken: 鲤城区 is inside 泉州市鲤城区, giving 1.
        page.SetSelectByText(zone, "泉州市鲤城区", 0);
        Assert.Equal("1", field.FieldValue);
        // When nothing matches, -1 keeps the earlier value 1, while 3 takes the option at that
        // index.
        page.SetSelectByText(zone, "洛江区", -1);
        Assert.Equal("1", field.FieldValue);
        page.SetSelectByText(zone, "洛江区", 3);
        Assert.Equal("3", field.FieldValue);
    }

    [Fact]
    public void RadiosAndCheckboxesAreChosenByTheTextBesideThem()
    {
        HousePostWebPage page = HousePostWebPage.Create(HousePostWebPage.GetFormHtmlByIndex(Page, 1));
        List<HtmlElement> inputs = page.Form.GetElementsByTagName("input");

        // Input indexes count every input in the form: 0 and 1 are the kind radios, 2 to 4 the
        // have[] boxes, 5 and 6 the base[] boxes, and 7 the hidden field. The text 别墅 is found
        // even though it sits in a span.
        page.SelectRadioByNextText(inputs[0], "别墅", 0);
        page.SelectedCheckboxByNextText(inputs[2], new List<string> { "电", "宽带" });
        // Here the text is in the label wrapping the box rather than after it.
        page.SelectedCheckboxByParentText(inputs[5], new List<string> { "车位" });
        // Only 电 was checked, because 宽带 is not the whole text 宽带网络.
        Assert.Equal(new[] { "kind=b", "have[]=2", "base[]=y" }, page.PostFields.Where(f => f.Key != "zone" && f.Key != "note" && f.Value != "h").Select(f => f.Key + "=" + f.Value));

        // With true, 宽带 is enough to check the box before 宽带网络, as the assert on inputs[4] shows.
        page.SelectedCheckboxByNextText(inputs[2], new List<string> { "宽带" }, true);
        // An unknown text with -1 leaves radio b checked, but with 0 the first radio becomes the
        // choice and b is cleared.
        page.SelectRadioByNextText(inputs[0], "商铺", -1);
        Assert.True(page.GetFieldByHtmlElement(inputs[4]).Checked);
        Assert.True(page.GetFieldByHtmlElement(inputs[1]).Checked);
        page.SelectRadioByNextText(inputs[0], "商铺", 0);
        Assert.False(page.GetFieldByHtmlElement(inputs[1]).Checked);
    }

    [Fact]
    public void NodesAddedToTheFormAreSeenByANewPage()
    {
        HousePostWebPage page = HousePostWebPage.Create("<form id='frm'><input name='title'></form><div id='info12'><input name='price'></div>");
        HtmlElement div = HtmlDocument.Create("<div id='info12'><input name='price'></div>").GetElementById("info12");

        page.Form.Nodes.Add(div);
        // A page built again from the changed form lists the added input after the form's own. The
        // same div object comes back, so the node is held, not copied.
        page = new HousePostWebPage(page.Form);

        Assert.Equal(new[] { "title", "price" }, page.Fields.Select(f => f.FieldName));
        Assert.Same(div, page.Form.GetElementsByTagName("div")[0]);
    }
}
