using System;
using System.Net.Http;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// The Mobile SMARTS server at a url (scheme://host:port/baseId): GET &lt;url&gt;/AppInstance/&lt;id&gt;.xml
    /// returns the serialized AppInstanceInfo.
    /// </summary>
    public class ManagerService
    {
        private readonly Uri _url;

        private ManagerService(Uri url)
        {
            _url = url;
            Timeout = 30000;
        }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; }

        public string Url
        {
            get { return _url.ToString().TrimEnd('/'); }
        }

        /// <summary>host:port of the server.</summary>
        public string AddressPort
        {
            get { return _url.Host + ":" + _url.Port; }
        }

        /// <summary>The service for the url (host:port alone means http), or null when it is not a valid http(s) url.</summary>
        public static ManagerService GetService(string url)
        {
            Uri uri;
            if (!string.IsNullOrEmpty(url) && !url.Contains("://"))
                url = "http://" + url;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return null;
            return new ManagerService(uri);
        }

        public string GetServerAppInstanceById(string id)
        {
            return Get("AppInstance/" + Uri.EscapeDataString(id) + ".xml", "GetServerAppInstanceById");
        }

        /// <summary>Whether the server answers at its url.</summary>
        public bool CheckConnection()
        {
            try
            {
                Get("", "CheckConnection");
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("CheckConnection " + Url + ": " + ex.Message, Log.LogType.DEBUG);
                return false;
            }
        }

        private string Get(string relative, string messageName)
        {
            var address = Url + "/" + relative;
            return DataStorage.Call(messageName, () =>
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout) })
                {
                    return client.GetStringAsync(address).GetAwaiter().GetResult();
                }
            });
        }
    }
}
