using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ticker
{
    /// <summary>
    /// Downloads one RSS 2.0 feed and reads its items into BlogPost. A download or parse failure
    /// throws to the caller.
    /// </summary>
    public class SimpleRSS
    {
        private static readonly XNamespace _slash = "http://purl.org/rss/1.0/modules/slash/";

        /// <summary>
        /// Null when the feed gave no posts.
        /// </summary>
        public List<BlogPost> Posts;

        public SimpleRSS(string url)
            : this(url, -1)
        {
        }

        /// <summary>
        /// With maxDaysOld zero or more, posts published more than that many days ago are left
        /// out.
        /// </summary>
        public SimpleRSS(string url, int maxDaysOld)
        {
            XDocument doc;
            Program.EnterSocket();
            try
            {
                var wr = Program.CreateWebRequest(url);
                wr.AllowAutoRedirect = true;
                using (var resp = (HttpWebResponse)wr.GetResponse())
                using (var s = resp.GetResponseStream())
                    doc = XDocument.Load(s);
            }
            finally
            {
                Program.ExitSocket();
            }
            var oldest = DateTime.Now.AddDays(-maxDaysOld);
            var posts = (from item in doc.Descendants("item")
                         let post = new BlogPost
                         {
                             Title = (string)item.Element("title") ?? "",
                             Url = (string)item.Element("link"),
                             Published = parseDate((string)item.Element("pubDate")),
                             Description = (string)item.Element("description"),
                             Tags = item.Elements("category").Select(c => c.Value).ToList(),
                             NumComments = (int?)item.Element(_slash + "comments") ?? 0
                         }
                         where maxDaysOld < 0 || post.Published >= oldest
                         select post).ToList();
            Posts = posts.Count == 0 ? null : posts;
        }

        /// <summary>
        /// Reads an RFC 822 date such as "Mon, 14 Dec 2026 06:00:00 GMT" or "... -0500" as local
        /// time; a missing or unreadable date counts as now.
        /// </summary>
        private static DateTime parseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return DateTime.Now;
            DateTimeOffset d;
            text = text.Trim();
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d))
                return d.LocalDateTime;
            // A trailing zone abbreviation other than GMT is not understood by the parser.
            var lastSpace = text.LastIndexOf(' ');
            if (lastSpace > 0 && DateTimeOffset.TryParse(text.Substring(0, lastSpace), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d))
                return d.LocalDateTime;
            return DateTime.Now;
        }
    }
}
