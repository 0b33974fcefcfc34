/*
 * Models an HTML form as an editable list of named fields, so posting code can fill in a site's
 * page and submit it. A page is built from the first form in some HTML, and each named input,
 * select and textarea becomes a TextField tied to its element. The setters change values or
 * checked state, matching options, radio buttons and checkboxes by nearby text. PostFields then
 * yields the name and value pairs to send, leaving out unchecked checkboxes and radio buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// 表单字段类型
    /// </summary>
    public enum TextFieldType
    {
        Text,
        Select,
        Radio,
        Checkbox,
        /// <summary>
        /// The Chinese names are aliases with the same values, so 下拉列表 equals Select.
        /// </summary>
        下拉列表 = Select,
        选择单个 = Radio,
        选择多个 = Checkbox
    }

    /// <summary>
    /// 表单字段，绑定到页面上的元素
    /// </summary>
    public class TextField
    {
        public TextField(string name, string value)
        {
            FieldName = name;
            FieldValue = value;
        }

        public string FieldName { get; set; }

        public string FieldValue { get; set; }

        /// <summary>
        /// Defaults to Text, which is also what textareas, non-checkbox inputs and fields added by
        /// SetValue get; Text fields are always posted.
        /// </summary>
        public TextFieldType FieldType { get; set; }

        /// <summary>
        /// 复选框、单选框是否选中；未选中的不提交
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Null for fields made with the constructor, such as those added by SetValue, so
        /// element-based lookups never find them.
        /// </summary>
        public HtmlElement Ele { get; private set; }

        /// <summary>
        /// 由带 name 的 input、select、textarea 元素创建字段，其他元素返回 null
        /// </summary>
        public static TextField Create(HtmlElement ele)
        {
            // Elements without a name attribute, or with an empty one, produce no field and are
            // left out of the page.
            string name = ele.GetAttributeString("name", string.Empty);
            if (name.Length == 0)
            {
                return null;
            }
            TextField field = new TextField(name, string.Empty) { Ele = ele };
            switch (ele.TagName)
            {
                case "select":
                    field.FieldType = TextFieldType.Select;
                    List<HtmlElement> options = ele.GetElementsByTagName("option");
                    // Uses the first option carrying a selected attribute, else the first option;
                    // a select with no options gets an empty value.
                    HtmlElement selected = options.FirstOrDefault(o => o.GetAttributeString("selected", null) != null) ?? options.FirstOrDefault();
                    field.FieldValue = selected == null ? string.Empty : OptionValue(selected);
                    return field;
                case "textarea":
                    field.FieldValue = ele.Text;
                    return field;
                case "input":
                    // A missing type counts as text. Hidden, password, submit and every other type
                    // become Text fields carrying their value attribute, so a named submit button
                    // is posted too.
                    string type = ele.GetAttributeString("type", "text").ToLower();
                    if (type == "checkbox" || type == "radio")
                    {
                        field.FieldType = type == "checkbox" ? TextFieldType.Checkbox : TextFieldType.Radio;
                        field.Checked = ele.GetAttributeString("checked", null) != null;
                        // A checkbox or radio without a value attribute posts 'on'.
                        field.FieldValue = ele.GetAttributeString("value", "on");
                    }
                    else
                    {
                        field.FieldValue = ele.GetAttributeString("value", string.Empty);
                    }
                    return field;
                default:
                    return null;
            }
        }

        internal static string OptionValue(HtmlElement option)
        {
            // Falls back to the option's text when it has no value attribute.
            return option.GetAttributeString("value", option.Text);
        }
    }

    /// <summary>
    /// 要提交的表单页面
    /// </summary>
    public class HousePostWebPage
    {
        public HousePostWebPage()
        {
            Fields = new List<TextField>();
        }

        public HousePostWebPage(HtmlElement form)
            : this()
        {
            Form = form;
            // Fields are added in the order the form's descendants are returned, which is also the
            // order PostFields sends them in.
            foreach (HtmlElement ele in form.GetElementsByTagName("*"))
            {
                TextField field = TextField.Create(ele);
                if (field != null)
                {
                    Fields.Add(field);
                }
            }
        }

        public HtmlElement Form { get; private set; }

        public List<TextField> Fields { get; private set; }

        /// <summary>
        /// 提交的字段：未选中的复选框、单选框除外
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> PostFields
        {
            get
            {
                // A field is kept if it is checked or is neither a checkbox nor a radio. For a
                // text input 'a', a checked box 'b' and an unchecked box 'c', the result is a and
                // b. Null values post as empty strings.
                return Fields.Where(f => f.Checked || (f.FieldType != TextFieldType.Checkbox && f.FieldType != TextFieldType.Radio))
                    .Select(f => new KeyValuePair<string, string>(f.FieldName, f.FieldValue ?? string.Empty));
            }
        }

        /// <summary>
        /// 取页面中第一个表单，没有表单时为空页面
        /// </summary>
        public static HousePostWebPage Create(string html)
        {
            // Only the first form is used; another form needs GetFormHtmlByIndex and then Create
            // on that HTML.
            HtmlElement form = HtmlDocument.Create(html).GetElementsByTagName("form").FirstOrDefault();
            return form == null ? new HousePostWebPage() : new HousePostWebPage(form);
        }

        /// <summary>
        /// 第 index 个表单（从 0 开始）的 HTML，没有时为 null
        /// </summary>
        public static string GetFormHtmlByIndex(string html, int index)
        {
            List<HtmlElement> forms = HtmlDocument.Create(html).GetElementsByTagName("form");
            return index < forms.Count ? forms[index].HTML : null;
        }

        public TextField GetFieldByName(string name)
        {
            // Returns the first match only; radio buttons and checkboxes share names, so
            // GetFieldsByName or the element-based setters suit them better.
            return Fields.FirstOrDefault(f => f.FieldName == name);
        }

        public List<TextField> GetFieldsByName(string name)
        {
            return Fields.Where(f => f.FieldName == name).ToList();
        }

        public TextField GetFieldByHtmlElement(HtmlElement ele)
        {
            return Fields.FirstOrDefault(f => f.Ele == ele);
        }

        public void AddField(TextField field)
        {
            Fields.Add(field);
        }

        public void Remove(string name)
        {
            Fields.RemoveAll(f => f.FieldName == name);
        }

        /// <summary>
        /// 设置第一个同名字段的值，没有时添加
        /// </summary>
        public void SetValue(string name, string value)
        {
            // Only the first field with the name changes, and its Checked state is left alone; a
            // new field gets type Text and so is always posted.
            TextField field = GetFieldByName(name);
            if (field == null)
            {
                AddField(new TextField(name, value));
            }
            else
            {
                field.FieldValue = value;
            }
        }

        /// <summary>
        /// 设置元素对应字段的值，复选框、单选框同时选中
        /// </summary>
        public void SetFieldValue(HtmlElement ele, string value)
        {
            TextField field = GetFieldByHtmlElement(ele);
            if (field != null)
            {
                field.FieldValue = value;
                // Checked becomes true for checkboxes and radios; other fields get false, which
                // does not affect posting. Other radios in the same group stay checked, unlike
                // with SelectRadioByNextText.
                field.Checked = field.FieldType == TextFieldType.Checkbox || field.FieldType == TextFieldType.Radio;
            }
        }

        /// <summary>
        /// 按选项文本选择下拉列表；没有匹配时选第 defaultIndex 项，-1 时不变
        /// </summary>
        public void SetSelectByText(HtmlElement ele, string text, int defaultIndex)
        {
            TextField field = GetFieldByHtmlElement(ele);
            // With options 一层 and 二层 and text '二', no option matches exactly, so the first whose
            // text contains it, 二层, is chosen. Nothing changes when ele has no field or no option
            // is found.
            HtmlElement option = Match(ele.GetElementsByTagName("option"), o => o.Text, text, defaultIndex);
            if (field != null && option != null)
            {
                field.FieldValue = TextField.OptionValue(option);
            }
        }

        /// <summary>
        /// 按单选框后面的文本选择同名单选框中的一个
        /// </summary>
        public void SelectRadioByNextText(HtmlElement ele, string text, int defaultIndex)
        {
            List<TextField> group = Group(ele, TextFieldType.Radio);
            TextField chosen = Match(group, f => NextText(f.Ele), text, defaultIndex);
            if (chosen != null)
            {
                // Only the chosen radio in the group ends up checked; every other one is cleared.
                group.ForEach(f => f.Checked = f == chosen);
            }
        }

        public void SelectedCheckboxByNextText(HtmlElement ele, List<string> texts)
        {
            SelectedCheckboxByNextText(ele, texts, false);
        }

        /// <summary>
        /// 选中后面文本等于（fuzzy 时包含或包含于）texts 之一的同名复选框
        /// </summary>
        public void SelectedCheckboxByNextText(HtmlElement ele, List<string> texts, bool fuzzy)
        {
            CheckByText(ele, f => NextText(f.Ele), texts, fuzzy);
        }

        /// <summary>
        /// 选中父元素文本等于 texts 之一的同名复选框
        /// </summary>
        public void SelectedCheckboxByParentText(HtmlElement ele, List<string> texts)
        {
            CheckByText(ele, f => f.Ele.Parent.Text, texts, false);
        }

        /// <summary>
        /// 元素后面第一个有文本的节点
        /// </summary>
        public HtmlNode GetValidNextNode(HtmlElement ele)
        {
            // Starting after ele, it takes the next sibling, climbing to ancestors when a node has
            // none, and returns the first node whose text is not blank. For an input followed by '
            // 南', that text node is returned; reaching the end of the document gives null.
            HtmlNode node = ele;
            while (node != null)
            {
                HtmlNode next = node.NextSibling;
                while (next == null && node.Parent != null)
                {
                    node = node.Parent;
                    next = node.NextSibling;
                }
                node = next;
                if (node != null && node.NodeText.Trim().Length > 0)
                {
                    return node;
                }
            }
            return null;
        }

        private string NextText(HtmlElement ele)
        {
            HtmlNode node = GetValidNextNode(ele);
            return node == null ? string.Empty : node.NodeText;
        }

        private void CheckByText(HtmlElement ele, Func<TextField, string> textOf, List<string> texts, bool fuzzy)
        {
            foreach (TextField field in Group(ele, TextFieldType.Checkbox))
            {
                // Each box's text is trimmed but the entries of texts are not. Matching boxes are
                // checked and the others keep their state, so nothing is ever unchecked here.
                string text = textOf(field).Trim();
                if (texts.Any(t => t == text || (fuzzy && IsLike(text, t))))
                {
                    field.Checked = true;
                }
            }
        }

        private List<TextField> Group(HtmlElement ele, TextFieldType type)
        {
            TextField field = GetFieldByHtmlElement(ele);
            // The group is every field with ele's name and the given type that has an element; if
            // ele has no field, the group is empty and the callers do nothing.
            return field == null ? new List<TextField>() : Fields.Where(f => f.FieldName == field.FieldName && f.FieldType == type && f.Ele != null).ToList();
        }

        /// <summary>
        /// 文本相等的项，否则第一个包含或包含于 text 的项，否则第 defaultIndex 项（-1 时为 null）
        /// </summary>
        private static T Match<T>(List<T> items, Func<T, string> textOf, string text, int defaultIndex) where T : class
        {
            // Exact matches on trimmed text win over partial ones, and within each kind the first
            // in list order is taken; text itself is not trimmed.
            T item = items.FirstOrDefault(i => textOf(i).Trim() == text) ?? items.FirstOrDefault(i => IsLike(textOf(i).Trim(), text));
            if (item == null && defaultIndex >= 0 && defaultIndex < items.Count)
            {
                item = items[defaultIndex];
            }
            return item;
        }

        private static bool IsLike(string text, string value)
        {
            // Containment works in either direction, so '精装' is like '精装修' and the reverse; an
            // empty or null side never matches.
            return !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(value) && (text.Contains(value) || value.Contains(text));
        }
    }
}
