/*
 * Reads and writes a database's cloud connection settings as a JSON file with System.Text.Json.
 * Property names match case-insensitively on load, and Save writes indented JSON that replaces the
 * whole file.
 */
using System.IO;
using System.Text.Json;

namespace Alnotor.Connectivity.CloudLite
{
    /// <summary>
    /// Cloud connection of a database, from its CloudLiteBaseInfo.json (properties by name).
    /// </summary>
    public class CloudLiteInfo
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };

        public string CloudToken { get; set; }
        public string ClientPrivateKey { get; set; }
        public string ClientPublicKey { get; set; }
        public string ConnectionUrl { get; set; }
        public string ServerPublicKey { get; set; }
        public string InternetExchangeMode { get; set; }

        public static CloudLiteInfo Load(string path)
        {
            // A missing file throws, and a file that holds only JSON null returns null.
            return JsonSerializer.Deserialize<CloudLiteInfo>(File.ReadAllText(path), Options);
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(this, Options));
        }
    }
}
