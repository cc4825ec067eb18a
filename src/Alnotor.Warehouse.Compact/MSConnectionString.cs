/*
 * Parses a database link into scheme, main host, alternate hosts and base identifier. Parse cuts
 * the scheme at the first "://", splits the text before the next slash on commas, and takes the
 * rest, minus query and fragment, as the id. A missing scheme, host or id gives a FormatException
 * built and logged by Wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// A database link: scheme://host1:port[,host2:port...]/baseId, e.g. mobilesmarts://srv:10501,10.0.0.5:10501/123.
    /// The first host is the main one, the others are alternates.
    /// </summary>
    public class MSConnectionString
    {
        public string UrlScheme { get; private set; }

        public string MainHost { get; private set; }

        public IList<string> AltHosts { get; private set; }

        /// <summary>
        /// AltHosts is a list after Parse, empty when the link has one host.
        /// </summary>
        public bool HaveAltHosts
        {
            get { return AltHosts.Count > 0; }
        }

        public string BaseIdentifierAsString { get; private set; }

        public static MSConnectionString Parse(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new FormatException(LR.Get("Empty database link"));

            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            // Also rejects a link that starts with "://", since the scheme would be empty.
            if (schemeEnd <= 0)
                throw Wrong(url);

            var rest = url.Substring(schemeEnd + 3);
            var slash = rest.IndexOf('/');
            // Empty entries are dropped, so "srv,,h2" gives two hosts.
            var hosts = (slash < 0 ? rest : rest.Substring(0, slash))
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(h => h.Trim()).ToList();
            // Query and fragment are cut and slashes trimmed at both ends: "/123/?x=1" gives
            // "123". Inner slashes stay, so "a/b" stays "a/b".
            var baseId = slash < 0 ? "" : rest.Substring(slash + 1).Split('?', '#')[0].Trim('/');
            if (hosts.Count == 0 || baseId.Length == 0)
                throw Wrong(url);

            return new MSConnectionString
            {
                UrlScheme = url.Substring(0, schemeEnd).ToLowerInvariant(),
                MainHost = hosts[0],
                AltHosts = hosts.Skip(1).ToList(),
                BaseIdentifierAsString = Uri.UnescapeDataString(baseId)
            };
        }

        private static FormatException Wrong(string url)
        {
            Log.Write(LR.Get("Wrong database link: ") + url, Log.LogType.Error);
            return new FormatException(LR.Get("Wrong database link: ") + url);
        }
    }
}
