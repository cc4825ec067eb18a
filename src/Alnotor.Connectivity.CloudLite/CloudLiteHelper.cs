/*
 * Holds the cloud connection settings of the opened database in one shared instance and asks its
 * server which internet exchange mode it uses. The request is a synchronous GET built from
 * ConnectionUrl and run through DataStorage.Call, and it uses the Timeout property in
 * milliseconds. A missing address throws, while no answer yields null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Connectivity.CloudLite
{
    /// <summary>
    /// The cloud server of the opened database: GET &lt;ConnectionUrl&gt;/InternetExchangeMode (null when it does not answer).
    /// </summary>
    public class CloudLiteHelper
    {
        private static readonly CloudLiteHelper _instance = new CloudLiteHelper();

        public static CloudLiteHelper Instance
        {
            get { return _instance; }
        }

        public string ClientPrivateKey { get; set; }
        public string ClientPublicKey { get; set; }
        public string CloudToken { get; set; }
        public string ConnectionUrl { get; set; }
        public string ServerPublicKey { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 30000;

        public string GetServerInternetExchangeMode()
        {
            if (string.IsNullOrEmpty(ConnectionUrl))
                throw new InvalidOperationException(LR.Get("The cloud server address is not set"));

            var address = ConnectionUrl.TrimEnd('/') + "/InternetExchangeMode";
            try
            {
                return DataStorage.Call("CheckConnection.InternetExchangeMode", () =>
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout) })
                    {
                        // The call blocks until the answer arrives, and whitespace around the body
                        // is removed. An HttpClient timeout surfaces as TaskCanceledException,
                        // which is caught below with request failures; other exceptions propagate
                        // to the caller.
                        return client.GetStringAsync(address).GetAwaiter().GetResult().Trim();
                    }
                });
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // no answer: null, and the database is not opened
                Log.Write("The cloud server does not answer: " + address, ex);
                return null;
            }
        }
    }
}
