/*
 * Checks three HtmlHelper extensions: the raw-text label, the time input and the enum drop-down
 * list. Each check runs against a strongly typed helper built over a minimal view context. Html
 * puts one ViewDataDictionary into both the ViewContext and the container, so the expressions
 * resolve against the given Form instance.
 */
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.Mvc;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.Utilities.Tests
{
    public class HtmlHelperTests
    {
        /// <summary>
        /// Red has a Description and Blue has none, so one list shows both the described text and
        /// the fallback to the member name.
        /// </summary>
        public enum Colours
        {
            [Description("Bright red")]
            Red,
            Blue
        }

        public class Form
        {
            public Colours Colour { get; set; }

            public string Start { get; set; }
        }

        private class Container : IViewDataContainer
        {
            public ViewDataDictionary ViewData { get; set; }
        }

        /// <summary>
        /// Only Items gets a working store here; every other HttpContextBase member keeps its base
        /// behaviour, which throws NotImplementedException.
        /// </summary>
        private class Context : HttpContextBase
        {
            private readonly System.Collections.IDictionary items = new System.Collections.Hashtable();

            public override System.Collections.IDictionary Items => items;
        }

        private static System.Web.Mvc.HtmlHelper<Form> Html(Form model)
        {
            var viewData = new ViewDataDictionary<Form>(model);
            // The same viewData instance also goes to the container below, so metadata and model
            // values agree.
            var viewContext = new ViewContext { ViewData = viewData, HttpContext = new Context(), Writer = new StringWriter() };
            return new System.Web.Mvc.HtmlHelper<Form>(viewContext, new Container { ViewData = viewData });
        }

        [Fact]
        public void LabelTimeAndEnumListAreRendered()
        {
            var html = Html(new Form { Colour = Colours.Blue, Start = "09:30" });

            // The label text is passed through raw, so the expected markup keeps the bold tags
            // unescaped, and the class from the anonymous object comes before for.
            Assert.Equal("<label class=\"x\" for=\"Start\"><b>Start</b></label>", html.RawLabelFor(m => m.Start, "<b>Start</b>", new { @class = "x" }).ToString());
            Assert.Contains("type=\"time\"", html.TimeFor(m => m.Start, null).ToString());
            // Colour is Blue, so Blue's option carries selected and "Pick" is rendered as an
            // option of its own.
            var list = html.CustomEnumDropDownListFor(m => m.Colour, "Pick").ToString();
            Assert.Contains(">Bright red</option>", list);
            Assert.Contains("<option selected=\"selected\" value=\"Blue\">Blue</option>", list);
            Assert.Contains(">Pick</option>", list);
        }
    }
}
