using System.Text.Json;
using CaltaZa.DTO;

namespace Server
{
    /// <summary>
    /// Everything the stand-in knows, in memory: read from the seed file at start, changed by the
    /// client's calls. Calls change it under one lock.
    /// </summary>
    public sealed class ServerState
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        public string Key { get; set; } = "";
        public MainConfig MainConfig { get; set; } = new();
        public List<LngType> Languages { get; set; } = [];

        public static ServerState Load(string seedFile, string key)
        {
            var state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(seedFile), Json)!;
            state.Key = key;
            return state;
        }
    }
}
