// Stand-in for Silverlight's bridge to the browser (System.Windows.Browser): the page's own URL,
// the few scripts the pages evaluate, and what the browser shows, handed to the host as lines.
using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace System.Windows.Browser
{
    public class ScriptObject
    {
        // The host page's script: doPopup(url, name, attributes) opens a popup window.
        public virtual object Invoke(string name, params object[] args)
        {
            if (name != "doPopup") { throw new InvalidOperationException("No script function " + name); }
            HtmlPage.Show("popup: " + string.Join(" ", args));
            return null;
        }
    }

    public sealed class HtmlWindow : ScriptObject
    {
        internal HtmlWindow() { }

        public void Alert(string alertText)
        {
            HtmlPage.Show("alert: " + alertText);
        }

        public object Eval(string code)
        {
            // Only these exact script texts are understood, and any other text throws, whereas
            // Silverlight's Eval runs any script in the page.
            switch (code)
            {
                case "location.href": return HtmlPage.Href;
                case "screen.width": return 1280.0;
                case "screen.height": return 1024.0;
            }
            if (code.StartsWith("document.title="))
            {
                HtmlPage.Show("title: " + JsString(code.Substring(15)));
                return null;
            }
            if (code.StartsWith("location.href="))
            {
                string url = JsString(code.Substring(14));
                if (Uri.TryCreate(new Uri(HtmlPage.Href), url, out Uri full)) { url = full.ToString(); }
                HtmlPage.Show("navigate: " + url);
                // The page keeps running here and the target is only recorded, whereas a browser
                // would leave the page.
                HtmlPage.NavigatedTo = url;
                return null;
            }
            throw new InvalidOperationException("Eval failed: " + code);
        }

        // A single-quoted script string: \\ \' \r \n are unescaped.
        private static string JsString(string literal)
        {
            if (literal.Length < 2 || literal[0] != '\'' || literal[literal.Length - 1] != '\'')
            {
                throw new InvalidOperationException("Eval failed: " + literal);
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < literal.Length - 1; i++)
            {
                char c = literal[i];
                if (c == '\\' && i + 1 < literal.Length - 1)
                {
                    c = literal[++i];
                    c = c == 'r' ? '\r' : c == 'n' ? '\n' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public sealed class BrowserInformation
    {
        internal BrowserInformation() { }
        public string Name { get { return "Netscape"; } }
    }

    public static class HtmlPage
    {
        internal static string Href;
        internal static string NavigatedTo;
        internal static Action<string> Show = Console.WriteLine;

        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static BrowserInformation BrowserInformation { get; } = new BrowserInformation();
    }

    public static class HttpUtility
    {
        public static string HtmlDecode(string html) { return WebUtility.HtmlDecode(html); }
    }
}
