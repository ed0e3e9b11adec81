// Stand-in for the local help agent: serves the catalog given as argument (default: catalog.xml).
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using static System.Web.HttpUtility;

namespace HelpLibAgent
{
    class Program
    {
        private static XElement catalog;

        static void Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            catalog = XDocument.Load(args.Length > 0 ? args[0] : Path.Combine(Path.GetDirectoryName(exe), "catalog.xml")).Root;

            // Where the agent is, as an installed agent records it.
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"MS-XHelp\shell\open\command"))
                key.SetValue(null, "\"" + exe + "\"");

            Process self = Process.GetCurrentProcess();
            string path = string.Format("/help/{0}-{1}/ms.help?", self.SessionId, self.Id);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:47873/help/");
            listener.Start();
            Console.WriteLine("HelpLibAgent listening on http://127.0.0.1:47873" + path);

            while (true)
            {
                var context = listener.GetContext();
                string url = context.Request.RawUrl;
                string answer = url.StartsWith(path) ? Answer(ParseQueryString(url.Substring(path.Length))) : null;
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = ((answer ?? "").StartsWith("<html>") ? "text/html" : "text/xml") + "; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? "";
        }

        // The answer to one ms.help call, or null when there is none.
        private static string Answer(NameValueCollection query)
        {
            var topics = catalog.Descendants("topic");
            string id = query["id"], term = query["query"];
            switch (query["method"])
            {
                case "keywords":
                    if (query["category"] == "topic")
                    {
                        // "keyword" or "keyword,subkey", each part URL-encoded as listed.
                        string[] parts = (term + ",").Split(',').Select(p => UrlDecode(p)).ToArray();
                        return new XElement("keywords", topics
                            .Where(t => t.Elements("index").Any(i => Attr(i, "keyword") == parts[0] && Attr(i, "subkey") == parts[1]))
                            .Select(t => new XElement("topic", new XAttribute("id", Attr(t, "id")), new XAttribute("title", Attr(t, "title")),
                                new XAttribute("topicversion", Attr(t, "version")), new XAttribute("topiclocale", Attr(t, "locale"))))).ToString();
                    }
                    string prefix = UrlDecode(term);
                    return new XElement("keywords", topics.Elements("index")
                        .GroupBy(i => Attr(i, "keyword"))
                        .Where(g => g.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                        .Select(g => new XElement("keyword", new XAttribute("value", UrlEncode(g.Key)),
                            g.Select(i => Attr(i, "subkey")).Where(s => s != "").Distinct().OrderBy(s => s)
                             .Select(s => new XElement("subkey", new XAttribute("display", UrlEncode(s))))))).ToString();

                case "children":
                    return new XElement("children", (id == "-1" ? catalog : topics.FirstOrDefault(t => Attr(t, "id") == id) ?? new XElement("none")).Elements("topic")
                        .Select(t => new XElement("topic", new XAttribute("id", Attr(t, "id")), new XElement("title", Attr(t, "title")), new XElement("url", Attr(t, "url"))))).ToString();

                case "page":
                    // A topic id, or the url of a table of contents node.
                    XElement topic = topics.FirstOrDefault(t => Attr(t, "id") == id || Attr(t, "url") == id);
                    if (topic == null)
                        return null;
                    string page = "<html><body><h1>" + HtmlEncode(Attr(topic, "title")) + "</h1><p>" + HtmlEncode((string)topic.Element("text")) + "</p>";
                    if (!string.Equals(query["embedded"], "True", StringComparison.OrdinalIgnoreCase))
                        page += "<h2>Contents</h2>" + string.Concat(catalog.Elements("topic").Select(t => "<p>" + HtmlEncode(Attr(t, "title")) + "</p>"));
                    return page + "</body></html>";

                case "search":
                    var found = topics.Where(t => (Attr(t, "title") + "\n" + (string)t.Element("text")).IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    return "<html><body><h1>Search: " + HtmlEncode(term) + "</h1>"
                        + (found.Count == 0 ? "<p>No topic found.</p>" : "")
                        + string.Concat(found.Select(t => "<p><a href=\"ms.help?method=page&amp;id=" + UrlEncode(Attr(t, "id")) + "\">" + HtmlEncode(Attr(t, "title")) + "</a></p>"))
                        + "</body></html>";
            }
            return null;
        }
    }
}
