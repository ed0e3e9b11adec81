// Stand-in for the local help agent (process HelpLibAgent): serves the help catalog given as the
// first argument (default: catalog.xml beside the exe) over HTTP on http://127.0.0.1:47873/help/,
// answering the ms.help calls of the keyword index tool window.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.Win32;

namespace HelpLibAgent
{
    class Program
    {
        private static XElement catalog;

        static void Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            catalog = XDocument.Load(args.Length > 0 ? args[0] : Path.Combine(Path.GetDirectoryName(exe), "catalog.xml")).Root;

            // Record where the agent is, as an installed agent is.
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"MS-XHelp\shell\open\command"))
            {
                key.SetValue(null, "\"" + exe + "\"");
            }

            Process self = Process.GetCurrentProcess();
            string path = "/help/" + self.SessionId + "-" + self.Id + "/ms.help";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:47873/help/");
            listener.Start();
            Console.WriteLine("HelpLibAgent listening on http://127.0.0.1:47873" + path);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string url = context.Request.RawUrl;
                int q = url.IndexOf('?');
                string answer = null;
                if (q >= 0 && url.Substring(0, q) == path)
                {
                    answer = Answer(HttpUtility.ParseQueryString(url.Substring(q + 1)));
                }

                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = answer != null && answer.StartsWith("<html>") ? "text/html; charset=utf-8" : "text/xml; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The answer to one ms.help call, or null when there is none.
        /// </summary>
        private static string Answer(NameValueCollection query)
        {
            IEnumerable<XElement> topics = catalog.Descendants("topic");
            switch (query["method"])
            {
                case "keywords":
                    if (query["category"] == "topic")
                    {
                        // "keyword" or "keyword,subkey", each part URL-encoded as listed.
                        string[] parts = query["query"].Split(new[] { ',' }, 2);
                        string keyword = HttpUtility.UrlDecode(parts[0]);
                        string subkey = parts.Length > 1 ? HttpUtility.UrlDecode(parts[1]) : "";
                        return new XElement("keywords",
                            topics.Where(t => t.Elements("index").Any(i => (string)i.Attribute("keyword") == keyword && ((string)i.Attribute("subkey") ?? "") == subkey))
                                  .Select(t => new XElement("topic",
                                      new XAttribute("id", (string)t.Attribute("id")),
                                      new XAttribute("title", (string)t.Attribute("title")),
                                      new XAttribute("topicversion", (string)t.Attribute("version")),
                                      new XAttribute("topiclocale", (string)t.Attribute("locale"))))).ToString(SaveOptions.DisableFormatting);
                    }
                    string prefix = HttpUtility.UrlDecode(query["query"]);
                    return new XElement("keywords",
                        topics.Elements("index")
                              .GroupBy(i => (string)i.Attribute("keyword"))
                              .Where(g => g.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                              .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                              .Select(g => new XElement("keyword",
                                  new XAttribute("value", HttpUtility.UrlEncode(g.Key)),
                                  g.Select(i => (string)i.Attribute("subkey")).Where(s => s != null).Distinct().OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
                                   .Select(s => new XElement("subkey", new XAttribute("display", HttpUtility.UrlEncode(s))))))).ToString(SaveOptions.DisableFormatting);

                case "children":
                    string id = query["id"];
                    IEnumerable<XElement> children = id == "-1" ? catalog.Elements("topic") : topics.Where(t => (string)t.Attribute("id") == id).Elements("topic");
                    return new XElement("children",
                        children.Select(t => new XElement("topic",
                            new XAttribute("id", (string)t.Attribute("id")),
                            new XElement("title", (string)t.Attribute("title")),
                            new XElement("url", (string)t.Attribute("url"))))).ToString(SaveOptions.DisableFormatting);

                case "page":
                    // A topic id, or the url of a table of contents node.
                    XElement topic = topics.FirstOrDefault(t => (string)t.Attribute("id") == query["id"] || (string)t.Attribute("url") == query["id"]);
                    if (topic == null)
                        return null;
                    StringBuilder page = new StringBuilder("<html><head><title>" + HttpUtility.HtmlEncode((string)topic.Attribute("title")) + "</title></head><body>");
                    page.Append("<h1>" + HttpUtility.HtmlEncode((string)topic.Attribute("title")) + "</h1><p>" + HttpUtility.HtmlEncode((string)topic.Element("text")) + "</p>");
                    if (!string.Equals(query["embedded"], "True", StringComparison.OrdinalIgnoreCase))
                    {
                        page.Append("<h2>Contents</h2><ul>");
                        foreach (XElement top in catalog.Elements("topic"))
                            page.Append("<li>" + HttpUtility.HtmlEncode((string)top.Attribute("title")) + "</li>");
                        page.Append("</ul>");
                    }
                    return page.Append("</body></html>").ToString();

                case "search":
                    string term = query["query"];
                    List<XElement> found = topics.Where(t => Contains((string)t.Attribute("title"), term) || Contains((string)t.Element("text"), term)).ToList();
                    StringBuilder results = new StringBuilder("<html><head><title>Search</title></head><body><h1>Search: " + HttpUtility.HtmlEncode(term) + "</h1>");
                    if (found.Count == 0)
                        results.Append("<p>No topics contain \"" + HttpUtility.HtmlEncode(term) + "\".</p>");
                    foreach (XElement t in found)
                        results.Append("<p><a href=\"ms.help?method=page&amp;id=" + HttpUtility.UrlEncode((string)t.Attribute("id")) + "\">" + HttpUtility.HtmlEncode((string)t.Attribute("title")) + "</a></p>");
                    return results.Append("</body></html>").ToString();
            }
            return null;
        }

        private static bool Contains(string text, string term)
        {
            return text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
