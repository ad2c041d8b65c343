// Part of the stand-in for the trading-bot server (see Program.cs): its in-memory state, read
// from the seed file at start.
using System.Text.Json;
using CaltaZa.DTO;

namespace Server
{
    /// <summary>
    /// Everything the stand-in knows, in memory: read from the seed file at start, changed by the
    /// client's calls. Calls change it under one lock (the state object).
    /// </summary>
    public sealed class ServerState
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        public string Key { get; set; } = "";
        public MainConfig MainConfig { get; set; } = new();
        /// <summary>Whether the home page offers a restart for an update; a restart clears it.</summary>
        public bool ServerHasNewVersion { get; set; }
        public List<LngType> Languages { get; set; } = [];
        public List<Exchange> Exchanges { get; set; } = [];
        public List<ApiAccount> Accounts { get; set; } = [];
        public List<SymbolPair> Symbols { get; set; } = [];
        public List<SymbolPair> IbCatalogue { get; set; } = [];
        public List<CoinAsset> Balances { get; set; } = [];
        public List<OrderRecordInfo> Orders { get; set; } = [];
        /// <summary>One-minute candles per data source ("ba_BTC_USDT"): [open, high, low, close, volume], oldest first.</summary>
        public Dictionary<string, List<decimal[]>> Candles { get; set; } = [];
        public List<IndicatorItem> IndicatorItems { get; set; } = [];
        public List<KlineType> KlineTypes { get; set; } = [];
        public List<Indicator> Indicators { get; set; } = [];
        public List<SpotRule> SpotRules { get; set; } = [];
        public List<FutureRule> FutureRules { get; set; } = [];
        public List<SpotPosition> SpotPositions { get; set; } = [];
        public List<FuturePosition> FuturePositions { get; set; } = [];
        public List<SpotTemplate> SpotTemplates { get; set; } = [];
        public List<FutureTemplate> FutureTemplates { get; set; } = [];
        public List<FeeSolution> FeeSolutions { get; set; } = [];
        public List<HttpProxy> HttpProxies { get; set; } = [];
        public List<CoordinatorInfo> Coordinators { get; set; } = [];
        /// <summary>When the state was loaded: the last seeded candle closes here, order times count back from it.</summary>
        public DateTime Started { get; } = DateTime.UtcNow;

        public static ServerState Load(string seedFile, string key)
        {
            var state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(seedFile), Json)!;
            state.Key = key;
            // Seeded order times are seconds before the start.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var order in state.Orders)
            {
                order.CreateTime = now - order.CreateTime;
                order.UpdateTime = order.CreateTime;
                order.CreateTimeMillSeconds = order.CreateTime * 1000;
            }
            return state;
        }
    }

    /// <summary>
    /// An exchange of the seed: ApiType 0 spot, 1 futures; ProductCodes are the rule product types
    /// it serves; Crypto marks those the crypto order and report pages list.
    /// </summary>
    public sealed class Exchange
    {
        public string ApiCode { get; set; } = "";
        public string ApiName { get; set; } = "";
        public int ApiType { get; set; }
        public string[] ProductCodes { get; set; } = [];
        public bool Crypto { get; set; }
    }
}
