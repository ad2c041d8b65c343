// Part of the stand-in for the trading-bot server (see Program.cs): the endpoints the client
// calls, each answered from the in-memory state.
using System.Diagnostics;
using System.Text.Json;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using Microsoft.AspNetCore.Mvc;

namespace Server
{
    /// <summary>
    /// The endpoints of the contract, each computed from <see cref="ServerState"/>.
    /// </summary>
    public static class Endpoints
    {
        private static readonly IResult Done = Reply.Ok<object?>(null);

        public static void Map(WebApplication app, ServerState s)
        {
            // Settings and system
            app.MapGet("/api/GetSysInfo", () =>
            {
                lock (s) return Reply.Ok(new SysInfo { Profits = SumProfits(s.Orders.Where(o => IsToday(o.CreateTime))), IsSimulated = s.MainConfig.WorkType == "simulation", ServerHasNewVersion = s.ServerHasNewVersion, Usage = Usage() });
            });
            app.MapGet("/api/Restart", () =>
            {
                lock (s) s.ServerHasNewVersion = false;
                return Done;
            });
            app.MapGet("/api/SupportedLngList", () => Reply.Ok(s.Languages));
            app.MapGet("/api/GetMainConfig", () => Reply.Ok(s.MainConfig));
            app.MapPost("/api/SaveMainConfig", (MainConfig config) =>
            {
                lock (s) s.MainConfig = config;
                return Done;
            });
            app.MapPost("/api/ChangePassword", (PasswordChangeRequest req) =>
            {
                lock (s)
                {
                    if (req.OldServerKey != s.Key) return Reply.Fail("The old server key is wrong.");
                    if (string.IsNullOrEmpty(req.NewServerKey)) return Reply.Fail("The new server key is empty.");
                    if (req.NewServerKey != req.ConfirmServerKey) return Reply.Fail("The new key and its confirmation differ.");
                    s.Key = req.NewServerKey;
                }
                return Done;
            });

            // Exchanges, accounts, symbols
            app.MapGet("/api/ApiTypeList", (HttpRequest r) => Reply.Ok(Exchanges(s, r, false)));
            app.MapGet("/api/CryptoApiTypeList", (HttpRequest r) => Reply.Ok(Exchanges(s, r, true)));
            app.MapGet("/api/ApiList", (HttpRequest r) => Reply.Ok(Accounts(s, Q(r, "ApiCode"), false)));
            app.MapGet("/api/CryptoApiList", (HttpRequest r) => Reply.Ok(Accounts(s, Q(r, "ApiCode"), true)));
            app.MapPost("/api/ApiAccountTest", (ApiAccount account) =>
                s.Exchanges.Any(e => e.ApiCode == account.ApiCode) && account.ApiKey != "" ? Done : Reply.Fail("The exchange refused the key."));
            app.MapGet("/api/AssetsList", (HttpRequest r) =>
            {
                lock (s) return Reply.Ok(s.Balances.Where(b => Is(Q(r, "AccountGID"), b.AccountGID) && Has(b.CoinName, Q(r, "CoinsName")))
                    .Select(b => { b.AccountName = AccountName(s, b.AccountGID); b.ApiName = ApiName(s, b.ApiCode); return b; }).ToList());
            });
            app.MapGet("/api/SymbolPairList", (HttpRequest r) =>
            {
                lock (s) return Reply.Ok(s.Symbols.Where(p => Is(Q(r, "ApiCode"), p.ApiCode) && Has(p.CoinName, Q(r, "CoinsName")) && Is(Q(r, "EqualCoinName"), p.EqualCoinName)).ToList());
            });
            app.MapGet("/api/IBSymbolQuery", (HttpRequest r) => Reply.Ok(s.IbCatalogue.Where(p => Q(r, "CoinsName") != "" && Has(p.CoinName, Q(r, "CoinsName"))).ToList()));
            app.MapPost("/api/IBSymbolAddSave", (SymbolPair pair) =>
            {
                pair.ApiCode = "ms";
                return AddSymbol(s, pair) ?? Done;
            });
            app.MapGet("/api/MT5SymbolAddSave", (HttpRequest r) =>
            {
                string coin = Q(r, "CoinName").Trim();
                if (coin == "") return Reply.Fail("No symbol given.");
                return AddSymbol(s, new SymbolPair { ApiCode = "mt5", ApiName = ApiName(s, "mt5"), CoinName = coin, SymbolName = coin, TokenAddress = Q(r, "TokenAddress"), PricePrecision = 5, CreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() })
                    ?? Reply.Ok<string?>(null, coin + " added.");
            });
            app.MapGet("/api/GetSymbolPrecision", (HttpRequest r) =>
            {
                var pair = FindSymbol(s, Q(r, "ApiCode"), Q(r, "CoinName"), Q(r, "EqualCoinName"));
                if (pair == null) return Reply.Fail("Unknown symbol.");
                return Reply.Ok(new[] { Decimals(pair.MinSize), pair.PricePrecision });
            });
            app.MapGet("/api/SpotEqualCoinList", (HttpRequest r) => Reply.Ok(Pairs(s, Q(r, "ApiCode")).Select(p => p.EqualCoinName).Distinct().ToList()));
            app.MapGet("/api/SpotCoinList", (HttpRequest r) => Reply.Ok(Pairs(s, Q(r, "ApiCode")).Where(p => p.EqualCoinName == Q(r, "EqualCoinName")).Select(p => p.CoinName).Distinct().ToList()));
            app.MapGet("/api/SpotLeverageTypeList", (HttpRequest r) =>
            {
                var pairs = Pairs(s, Q(r, "ApiCode")).ToList();
                var list = new List<StrKeyValueInfo> { new() { Value = "spot", Name = "Spot" } };
                if (pairs.Any(p => p.MarginSupport)) list.Add(new() { Value = "margin", Name = "Isolated margin" });
                if (pairs.Any(p => p.SuperMarginSupport)) list.Add(new() { Value = "super-margin", Name = "Cross margin" });
                return Reply.Ok(list);
            });
            app.MapGet("/api/FutureCoinList", (HttpRequest r) => Reply.Ok(Pairs(s, Q(r, "ApiCode")).Select(p => p.CoinName).Distinct().ToList()));
            app.MapGet("/api/FutureTimeTypeList", (HttpRequest r) => Reply.Ok(Pairs(s, Q(r, "ApiCode")).Where(p => p.CoinName == Q(r, "CoinsName"))
                .Select(p => p.Category).Distinct().Select(c => new StrKeyValueInfo { Value = c, Name = c }).ToList()));

            // Rules, positions and templates, the same for spot and futures
            MapRules(app, s, "Spot", s.SpotRules, s.SpotPositions, s.SpotTemplates, RuleUtils.CopySpotRuleFromTemplate,
                (rule, item, i) => new SpotPosition { GID = NewGid(), ApiCode = rule.ApiCode, ApiName = rule.ApiName, AccountGID = rule.AccountGID, AccountName = rule.AccountName, CoinsName = rule.CoinsName, EqualCoinName = rule.EqualCoinName, OpenType = rule.OpenType, PositionOrder = i, RuleRecordGID = rule.GID, HoldPrice = item.PositionPrice, HoldCoinsAmt = item.PositionSize, HoldInvestAmt = item.PositionPrice * item.PositionSize, TargetPrice = item.PositionPrice, TargetCoinsAmt = item.PositionSize, LastUpdate = DateTime.Now, CreateTime = DateTime.Now });
            MapRules(app, s, "Future", s.FutureRules, s.FuturePositions, s.FutureTemplates, RuleUtils.CopyFutureRuleFromTemplate,
                (rule, item, i) => new FuturePosition { GID = NewGid(), ApiCode = rule.ApiCode, ApiName = rule.ApiName, AccountGID = rule.AccountGID, AccountName = rule.AccountName, CoinsName = rule.CoinsName, EqualCoinName = rule.EqualCoinName, OpenType = rule.OpenType, LeverageType = rule.LeverageType, PositionOrder = i, RuleRecordGID = rule.GID, HoldPrice = item.PositionPrice, HoldSize = item.PositionSize, HoldCoinsAmt = item.PositionSize, HoldInvestAmt = item.PositionPrice * item.PositionSize, TargetPrice = item.PositionPrice, TargetSize = item.PositionSize, InstrumentID = rule.InstrumentID, LastUpdate = DateTime.Now, CreateTime = DateTime.Now });

            // Indicators
            app.MapGet("/api/IndicatorList", () => Reply.Ok(s.Indicators));
            app.MapGet("/api/IndicatorData", (HttpRequest r) => s.Indicators.Find(i => i.GID == Q(r, "GID")) is { } ind ? Reply.Ok(ind) : Reply.Fail("No such indicator."));
            app.MapPost("/api/IndicatorUpdate", (Indicator ind) => Upsert(s, s.Indicators, ind, i => i.GID, (i, g) => { i.GID = g; i.CreateTime = DateTime.Now; }));
            app.MapGet("/api/IndicatorDelete", (HttpRequest r) => Delete(s, s.Indicators, i => i.GID == Q(r, "GID"), "No such indicator."));
            app.MapPost("/api/IndicatorImport", (TemplateFile file) =>
            {
                var ind = Parse<Indicator>(file.TemplatePara);
                if (file.TemplateType != "indicator" || ind == null) return Reply.Fail("The file holds no indicator.");
                lock (s) ImportIndicators(s, file.IndicatorList);
                ind.GID = "";
                return Upsert(s, s.Indicators, ind, i => i.GID, (i, g) => { i.GID = g; i.CreateTime = DateTime.Now; });
            });
            app.MapGet("/api/IndicatorItemConfig", () => Reply.Ok(s.IndicatorItems));
            app.MapGet("/api/IndicatorTest", (HttpRequest r) => TestIndicator(s, Q(r, "IndicatorGID"), Q(r, "KlineDataSource")));

            // K-line types, fee solutions, proxies, coordinators
            app.MapGet("/api/KlineTypeList", () => Reply.Ok(s.KlineTypes));
            app.MapPost("/api/KlineTypeUpdate", (KlineType kt) =>
            {
                if (kt.TimeLen <= 0) return Reply.Fail("The period must be longer than zero.");
                lock (s)
                {
                    int i = s.KlineTypes.FindIndex(k => k.TimeLen == kt.TimeLen);
                    kt.IsSystem = i >= 0 ? s.KlineTypes[i].IsSystem : 0;
                    if (i >= 0) s.KlineTypes[i] = kt; else s.KlineTypes.Add(kt);
                }
                return Done;
            });
            app.MapGet("/api/KlineTypeDelete", (HttpRequest r) =>
            {
                if (s.KlineTypes.Any(k => k.TimeLen.ToString() == Q(r, "TimeLen") && k.IsSystem == 1)) return Reply.Fail("A system K-line type cannot be deleted.");
                return Delete(s, s.KlineTypes, k => k.TimeLen.ToString() == Q(r, "TimeLen"), "No such K-line type.");
            });
            app.MapGet("/api/FeeSolutionList", () => Reply.Ok(s.FeeSolutions));
            app.MapPost("/api/FeeSolutionUpdate", (FeeSolution f) => Upsert(s, s.FeeSolutions, f, x => x.GID, (x, g) => x.GID = g));
            app.MapGet("/api/FeeSolutionDelete", (HttpRequest r) => Delete(s, s.FeeSolutions, x => x.GID == Q(r, "GID"), "No such fee solution."));
            app.MapGet("/api/HttpProxyList", () => Reply.Ok(s.HttpProxies));
            app.MapPost("/api/HttpProxyUpdate", (HttpProxy p) => Upsert(s, s.HttpProxies, p, x => x.GID, (x, g) => x.GID = g));
            app.MapGet("/api/HttpProxyDelete", (HttpRequest r) => Delete(s, s.HttpProxies, x => x.GID == Q(r, "GID"), "No such proxy."));
            app.MapGet("/api/CoordinatorList", (HttpRequest r) => Reply.Ok(s.Coordinators.Where(c => Is(Q(r, "CoorType"), c.CoordinatorType)).ToList()));
            app.MapGet("/api/CoordinatorStatus", (HttpRequest r) =>
            {
                lock (s)
                {
                    var c = s.Coordinators.Find(x => x.GID == Q(r, "GID"));
                    if (c == null) return Reply.Fail("No such coordinator.");
                    c.Status = QI(r, "Status", 0);
                    c.UpdateTime = DateTime.Now;
                }
                return Done;
            });
            app.MapPost("/api/CoordinatorSave", (CoordinatorInfo c) =>
            {
                c.UpdateTime = DateTime.Now;
                return Upsert(s, s.Coordinators, c, x => x.GID, (x, g) => x.GID = g);
            });
            app.MapGet("/api/CoordinatorDelete", (HttpRequest r) =>
            {
                if (s.SpotRules.Any(x => x.CoordinatorGID == Q(r, "GID")) || s.FutureRules.Any(x => x.CoordinatorGID == Q(r, "GID")))
                    return Reply.Fail("Rules still use this coordinator.");
                return Delete(s, s.Coordinators, x => x.GID == Q(r, "GID"), "No such coordinator.");
            });

            // Orders and reports
            app.MapGet("/api/OrderList", (HttpRequest r) =>
            {
                lock (s) return Reply.Ok(Orders(s, r).Where(o => QI(r, "OrderStatus") == -1 || o.Status == QI(r, "OrderStatus")).OrderByDescending(o => o.CreateTime).ToList());
            });
            app.MapGet("/api/SumReports", (HttpRequest r) =>
            {
                lock (s) return Reply.Ok(SumProfits(Orders(s, r)));
            });

            // Licence: this stand-in is no licence server and refuses every licence call.
            app.MapGet("/api/AuthItemList", () => Reply.Ok(new SoftAuth { DeviceID = Environment.MachineName, LoginAccount = "" }));
            app.MapPost("/api/SendVerifyCode", () => Reply.Fail("The licence service is not available on this server."));
            app.MapPost("/api/VerifyCodeLogin", () => Reply.Fail("The licence service is not available on this server."));
            app.MapGet("/api/RemoveAuthItem", () => Reply.Fail("The licence service is not available on this server."));
            app.MapGet("/api/LogOutAccount", () => Reply.Fail("The licence service is not available on this server."));

            // Candles for the K-line chart
            app.MapGet("/api/KlineList", (HttpRequest r) =>
            {
                var pair = FindSymbol(s, Q(r, "ApiCode"), Q(r, "CoinName"), Q(r, "EqualCoinName"));
                string source = $"{Q(r, "ApiCode")}_{Q(r, "CoinName")}_{pair?.EqualCoinName ?? Q(r, "EqualCoinName")}";
                var candles = Candles(s, source, QI(r, "TimeLen", 1));
                if (candles == null) return Reply.Fail("No market data for " + source + ".");
                return Reply.Ok(candles.Select(c => new { timestamp = c.Time * 1000, open = c.Open, high = c.High, low = c.Low, close = c.Close, volume = c.Volume }).ToList());
            });
        }

        private static void MapRules<TRule, TPos, TTpl>(WebApplication app, ServerState s, string k, List<TRule> rules, List<TPos> positions, List<TTpl> templates,
            Action<TRule, TTpl> copy, Func<dynamic, PositionItem, int, TPos> newPosition) where TRule : class where TPos : class where TTpl : class
        {
            dynamic? Rule(string gid) => rules.Find(x => ((dynamic)x).GID == gid);
            // A bulk action: applies the change to the rules given by GID.
            void Bulk(string path, Action<dynamic, HttpRequest> change) => app.MapPost(path, (HttpRequest r, [FromBody] string[] gids) =>
            {
                lock (s)
                {
                    var found = rules.Where(x => gids.Contains((string)((dynamic)x).GID)).ToList();
                    if (found.Count == 0) return Reply.Fail("No such rule.");
                    foreach (dynamic rule in found) change(rule, r);
                    return Reply.Ok<object?>(null, $"{found.Count} rule(s) changed.");
                }
            });
            void ClearPositions(dynamic rule) => positions.RemoveAll(p => ((dynamic)p).RuleRecordGID == rule.GID);

            app.MapGet($"/api/{k}RuleList", (HttpRequest r) =>
            {
                lock (s)
                {
                    var list = new List<TRule>();
                    foreach (dynamic x in rules)
                    {
                        string sort = Q(r, "SortName");
                        if (!Is(Q(r, "EqualCoinName"), x.EqualCoinName) || !Is(Q(r, "ApiCode"), x.ApiCode) || !Is(Q(r, "AccountGID"), x.AccountGID)
                            || !Is(Q(r, "ProductType"), x.ProductType) || !Has(x.CoinsName, Q(r, "CoinsName"))
                            || (QI(r, "OpenType") != -1 && x.OpenType != QI(r, "OpenType")) || (QI(r, "Status") != -1 && x.Status != QI(r, "Status"))
                            || (sort == "." ? x.SortName != "" : !Is(sort, x.SortName))) continue;
                        x.ApiName = ApiName(s, x.ApiCode);
                        x.AccountName = AccountName(s, x.AccountGID);
                        x.StatusName = x.Status == 1 ? "Running" : "Stopped";
                        x.CoordinatorName = s.Coordinators.Find(c => c.GID == (string)x.CoordinatorGID)?.CoordinatorName ?? "";
                        list.Add(x);
                    }
                    return Reply.Ok(list);
                }
            });
            app.MapGet($"/api/{k}RuleItem", (HttpRequest r) =>
            {
                if (Rule(Q(r, "GID")) is not { } rule) return Reply.Fail("No such rule.");
                dynamic x = rule;
                x.ApiName = ApiName(s, x.ApiCode);
                x.AccountName = AccountName(s, x.AccountGID);
                return Reply.Ok((TRule)rule);
            });
            app.MapPost($"/api/{k}RuleSave", (HttpRequest r, [FromBody] JsonElement body) =>
            {
                dynamic model = body.Deserialize<TRule>(ServerState.Json)!;
                lock (s)
                {
                    if (model.GID != "")
                    {
                        int i = rules.FindIndex(x => ((dynamic)x).GID == model.GID);
                        if (i < 0) return Reply.Fail("No such rule.");
                        rules[i] = (TRule)model;
                        return Done;
                    }
                    var coins = ((string)model.CoinsName).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    if (coins.Length == 0) return Reply.Fail("No coin given.");
                    foreach (var coin in coins)
                    {
                        dynamic rule = body.Deserialize<TRule>(ServerState.Json)!;
                        rule.GID = NewGid();
                        rule.CoinsName = coin;
                        if (Q(r, "ProductType") != "") rule.ProductType = Q(r, "ProductType");
                        if (k == "Spot") rule.CoinDisplayName = coin + "/" + rule.EqualCoinName;
                        else rule.SettleCoin = FindSymbol(s, rule.ApiCode, coin, rule.EqualCoinName)?.SettleCoin ?? "";
                        rule.CreateTime = DateTime.Now;
                        rules.Add((TRule)rule);
                    }
                    return Reply.Ok<object?>(null, $"{coins.Length} rule(s) created.");
                }
            });
            Bulk($"/api/Start{k}Rule", (x, r) => x.Status = 1);
            Bulk($"/api/Stop{k}Rule", (x, r) => x.Status = 0);
            Bulk($"/api/Pause{k}Rule", (x, r) => x.Suspended = QI(r, "SuspendOption", 1));
            Bulk($"/api/Restore{k}Rule", (x, r) => x.Suspended = 0);
            Bulk($"/api/Init{k}Rule", (x, r) => { ClearPositions(x); x.PositionPrice = 0m; x.InvestAmt = 0m; x.CoinsAmt = 0m; x.HasReinforceTimes = 0; });
            Bulk($"/api/ForceClose{k}Rule", (x, r) => { ClearPositions(x); x.InvestAmt = 0m; x.CoinsAmt = 0m; });
            Bulk($"/api/Delete{k}Rule", (x, r) => { ClearPositions(x); rules.Remove((TRule)x); });
            Bulk($"/api/FixKline{k}Rule", (x, r) => x.LastMessage = "K-line data rebuilt at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Bulk($"/api/SetSort{k}Rule", (x, r) => x.SortName = Q(r, "SortName"));
            Bulk($"/api/{k}ClearCumulativeProfit", (x, r) => x.ProfitsAmt = 0m);
            Bulk($"/api/{k}AssignCoordinator", (x, r) => x.CoordinatorGID = Q(r, "GID"));
            Bulk($"/api/{k}ClearCoordinator", (x, r) => x.CoordinatorGID = "");
            app.MapPost($"/api/Switch{k}Tpl", (SwitchRequest req) =>
            {
                lock (s)
                {
                    var tpl = templates.Find(t => ((dynamic)t).GID == req.TplGID);
                    if (tpl == null) return Reply.Fail("No such template.");
                    var found = rules.Where(x => req.Gids.Contains((string)((dynamic)x).GID)).ToList();
                    if (found.Count == 0) return Reply.Fail("No such rule.");
                    foreach (dynamic rule in found)
                    {
                        decimal openAmt = rule.OpenAmt, maxAmt = rule.MaxReinforceAmount;
                        copy(rule, tpl);
                        // "Without quantity": the rule keeps its own amounts.
                        if (req.NoneKeepAmt == 1) { rule.OpenAmt = openAmt; rule.MaxReinforceAmount = maxAmt; }
                    }
                    return Reply.Ok<object?>(null, $"{found.Count} rule(s) switched.");
                }
            });
            app.MapGet($"/api/{k}SortList", () =>
            {
                lock (s) return Reply.Ok(rules.Select(x => (string)((dynamic)x).SortName).Where(n => n != "").Distinct().ToList());
            });
            app.MapGet($"/api/{k}PositionList", (HttpRequest r) =>
            {
                lock (s) return Reply.Ok(positions.Where(p => ((dynamic)p).RuleRecordGID == Q(r, "RuleGID"))
                    .Select(p => { dynamic x = p; x.ApiName = ApiName(s, x.ApiCode); x.AccountName = AccountName(s, x.AccountGID); return p; }).ToList());
            });
            app.MapPost($"/api/{k}PositionSave", (HttpRequest r, PositionItem[] items) =>
            {
                lock (s)
                {
                    dynamic? rule = Rule(Q(r, "RuleGID"));
                    if (rule == null) return Reply.Fail("No such rule.");
                    ClearPositions(rule);
                    for (int i = 0; i < items.Length; i++) positions.Add(newPosition(rule, items[i], i + 1));
                    decimal size = items.Sum(p => p.PositionSize);
                    rule.CoinsAmt = size;
                    rule.InvestAmt = items.Sum(p => p.PositionPrice * p.PositionSize);
                    rule.PositionPrice = size == 0 ? 0m : rule.InvestAmt / size;
                }
                return Done;
            });
            app.MapPost($"/api/CryptoImport{k}PostionFromOldVerSave", (HttpRequest r, [FromBody] string text) =>
            {
                var old = Parse<List<OldRule>>(text);
                if (old == null || old.Count == 0) return Reply.Fail("The file holds no rules.");
                lock (s)
                {
                    var tpl = templates.Find(t => ((dynamic)t).GID == Q(r, "TemplateGID"));
                    if (tpl == null) return Reply.Fail("No such template.");
                    foreach (var o in old)
                    {
                        dynamic rule = Activator.CreateInstance<TRule>();
                        copy((TRule)rule, tpl);
                        rule.GID = NewGid();
                        rule.ApiCode = o.ApiCode;
                        rule.AccountGID = o.AccountGID;
                        rule.CoinsName = o.CoinsName;
                        rule.EqualCoinName = o.EqualCoinName;
                        rule.CreateTime = DateTime.Now;
                        rules.Add((TRule)rule);
                        for (int i = 0; i < o.Positions.Length; i++) positions.Add(newPosition(rule, o.Positions[i], i + 1));
                    }
                }
                return Reply.Ok<string?>(null, $"{old.Count} rule(s) imported.");
            });

            app.MapGet($"/api/{k}TemplateList", () => Reply.Ok(templates));
            app.MapGet($"/api/{k}TemplateItem", (HttpRequest r) => templates.Find(t => ((dynamic)t).GID == Q(r, "GID")) is { } t ? Reply.Ok(t) : Reply.Fail("No such template."));
            app.MapPost($"/api/{k}TemplateSave", (HttpRequest r, [FromBody] JsonElement body) =>
                Upsert(s, templates, body.Deserialize<TTpl>(ServerState.Json)!, t => ((dynamic)t).GID, (t, g) => { ((dynamic)t).GID = g; ((dynamic)t).CreateTime = DateTime.Now; }));
            app.MapGet($"/api/{k}TemplateDelete", (HttpRequest r) => Delete(s, templates, t => ((dynamic)t).GID == Q(r, "GID"), "No such template."));
            app.MapPost($"/api/{k}TemplateImport", (TemplateFile file) =>
            {
                var tpl = Parse<TTpl>(file.TemplatePara);
                if (tpl == null) return Reply.Fail("The file holds no template.");
                lock (s) ImportIndicators(s, file.IndicatorList);
                ((dynamic)tpl).GID = "";
                return Upsert(s, templates, tpl, t => ((dynamic)t).GID, (t, g) => { ((dynamic)t).GID = g; ((dynamic)t).CreateTime = DateTime.Now; });
            });
        }

        /// <summary>The body of Switch…Tpl (the client's class has no parameterless constructor).</summary>
        private sealed record SwitchRequest(string[] Gids, string TplGID, int NoneKeepAmt);

        /// <summary>
        /// One rule of an old-version position file, the file being a JSON array of these.
        /// </summary>
        private sealed class OldRule
        {
            public string ApiCode { get; set; } = "";
            public string AccountGID { get; set; } = "";
            public string CoinsName { get; set; } = "";
            public string EqualCoinName { get; set; } = "";
            public PositionItem[] Positions { get; set; } = [];
        }

        private static string Q(HttpRequest r, string key) => r.Query[key].ToString();
        private static int QI(HttpRequest r, string key, int other = -1) => int.TryParse(Q(r, key), out int v) ? v : other;
        /// <summary>"" asks for all; otherwise equal, regardless of case.</summary>
        private static bool Is(string wanted, string? value) => wanted == "" || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
        private static bool Has(string? value, string part) => (value ?? "").Contains(part, StringComparison.OrdinalIgnoreCase);
        private static string NewGid() => Guid.NewGuid().ToString("N");
        private static T? Parse<T>(string text)
        {
            try { return JsonSerializer.Deserialize<T>(text, ServerState.Json); }
            catch (JsonException) { return default; }
        }

        private static IResult Upsert<T>(ServerState s, List<T> list, T item, Func<T, string> gid, Action<T, string> create)
        {
            lock (s)
            {
                if (string.IsNullOrEmpty(gid(item)))
                {
                    create(item, NewGid());
                    list.Add(item);
                    return Done;
                }
                int i = list.FindIndex(x => gid(x) == gid(item));
                if (i < 0) return Reply.Fail("Nothing to update under this GID.");
                list[i] = item;
                return Done;
            }
        }

        private static IResult Delete<T>(ServerState s, List<T> list, Predicate<T> match, string missing)
        {
            lock (s) return list.RemoveAll(match) > 0 ? Done : Reply.Fail(missing);
        }

        private static void ImportIndicators(ServerState s, string json)
        {
            foreach (var ind in Parse<List<Indicator>>(json ?? "") ?? [])
            {
                if (string.IsNullOrEmpty(ind.GID)) ind.GID = NewGid();
                s.Indicators.RemoveAll(i => i.GID == ind.GID);
                s.Indicators.Add(ind);
            }
        }

        private static string ApiName(ServerState s, string code) => s.Exchanges.Find(e => e.ApiCode == code)?.ApiName ?? "";
        private static string AccountName(ServerState s, string gid) => s.Accounts.Find(a => a.GID == gid)?.AccountName ?? "";

        /// <summary>ApiType 0 spot, 1 futures, -1 all; ProductCode narrows to the exchanges that serve that product.</summary>
        private static List<ExchangeApi> Exchanges(ServerState s, HttpRequest r, bool crypto) =>
            s.Exchanges.Where(e => (QI(r, "ApiType") == -1 || e.ApiType == QI(r, "ApiType")) && (Q(r, "ProductCode") == "" || e.ProductCodes.Contains(Q(r, "ProductCode"))) && (!crypto || e.Crypto))
                .Select(e => new ExchangeApi { ApiCode = e.ApiCode, ApiName = e.ApiName, ApiType = e.ApiType }).ToList();

        private static List<ApiAccount> Accounts(ServerState s, string apiCode, bool crypto)
        {
            lock (s) return s.Accounts.Where(a => Is(apiCode, a.ApiCode) && (!crypto || s.Exchanges.Any(e => e.ApiCode == a.ApiCode && e.Crypto)))
                .Select(a => { a.ApiName = ApiName(s, a.ApiCode); return a; }).ToList();
        }

        private static IEnumerable<SymbolPair> Pairs(ServerState s, string apiCode) => s.Symbols.Where(p => p.ApiCode == apiCode).ToList();

        // A contract rule keeps its cycle (the symbol's Category) where a spot rule keeps its quote coin.
        private static SymbolPair? FindSymbol(ServerState s, string apiCode, string coin, string equal) =>
            s.Symbols.Find(p => p.ApiCode == apiCode && string.Equals(p.CoinName, coin, StringComparison.OrdinalIgnoreCase)
                && (equal == "" || string.Equals(p.EqualCoinName, equal, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Category, equal, StringComparison.OrdinalIgnoreCase)));

        private static IResult? AddSymbol(ServerState s, SymbolPair pair)
        {
            lock (s)
            {
                if (FindSymbol(s, pair.ApiCode, pair.CoinName, pair.EqualCoinName) != null) return Reply.Fail(pair.CoinName + " is already in the list.");
                pair.ApiName = ApiName(s, pair.ApiCode);
                if (pair.CreateTime == 0) pair.CreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                s.Symbols.Add(pair);
                return null;
            }
        }

        /// <summary>Decimal places of a step such as 0.001 (3).</summary>
        private static int Decimals(decimal step) => step <= 0 || step >= 1 ? 0 : (int)Math.Ceiling(-Math.Log10((double)step));

        private static bool IsToday(long unixSeconds) => DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime.Date == DateTime.Today;

        /// <summary>The orders of the filters shared by the order list and the reports; TimeType is a number of days, 1 being today.</summary>
        private static IEnumerable<OrderRecordInfo> Orders(ServerState s, HttpRequest r)
        {
            var from = DateTime.Today.AddDays(1 - Math.Max(1, QI(r, "TimeType", 1)));
            return s.Orders.Where(o => Is(Q(r, "ApiCode"), o.ApiCode) && Is(Q(r, "AccountGID"), o.AccountGID) && Has(o.CoinsName, Q(r, "CoinsName"))
                && (QI(r, "PositionSide") == -1 || o.PositionSide == QI(r, "PositionSide"))
                && DateTimeOffset.FromUnixTimeSeconds(o.CreateTime).LocalDateTime >= from)
                .Select(o => { o.ApiName = ApiName(s, o.ApiCode); o.AccountName = AccountName(s, o.AccountGID); return o; });
        }

        /// <summary>Filled and partly filled orders grouped by local day and settle coin, newest day first.</summary>
        private static ProfitInfo[] SumProfits(IEnumerable<OrderRecordInfo> orders) =>
            orders.Where(o => o.Status is 1 or 2)
                .GroupBy(o => (Day: DateTimeOffset.FromUnixTimeSeconds(o.CreateTime).LocalDateTime.Date, o.SettleCoin))
                .OrderByDescending(g => g.Key.Day).ThenBy(g => g.Key.SettleCoin)
                .Select(g => new ProfitInfo
                {
                    DateIndex = int.Parse(g.Key.Day.ToString("yyyyMMdd")),
                    DateString = g.Key.Day.ToString("yyyy/MM/dd"),
                    SettleCoinName = g.Key.SettleCoin,
                    ProfitsAmt = g.Sum(o => o.ProfitsAmt),
                    FeeAmt = g.Sum(o => o.TradeFee),
                    InterestAmt = 0m,
                    NetProfitsAmt = g.Sum(o => o.ProfitsAmt - o.TradeFee),
                    BillCount = g.Count(),
                    TradeVolume = g.Sum(o => o.FilledAmt * o.AvgPrice)
                }).ToArray();

        private static HardWareUsageInfo Usage()
        {
            var process = Process.GetCurrentProcess();
            var drive = new DriveInfo(Path.GetPathRoot(AppContext.BaseDirectory)!);
            return new HardWareUsageInfo
            {
                CpuUsage = Math.Round((decimal)(process.TotalProcessorTime.TotalMilliseconds / Math.Max(1, (DateTime.Now - process.StartTime).TotalMilliseconds) / Environment.ProcessorCount * 100), 2),
                MemoryUsage = process.WorkingSet64,
                MemoryUsageHuman = $"{process.WorkingSet64 / 1048576} MB",
                DiskUsage = Math.Round(100m - 100m * drive.AvailableFreeSpace / Math.Max(1, drive.TotalSize), 2),
                DiskFreeSpace = drive.AvailableFreeSpace,
                DiskFreeSpaceHuman = $"{drive.AvailableFreeSpace / 1073741824} GB",
                UpdateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
        }

        private sealed record Candle(long Time, decimal Open, decimal High, decimal Low, decimal Close, decimal Volume);

        /// <summary>
        /// The seeded one-minute candles of a data source ("ba_BTC_USDT", any case), the last one
        /// closing at the start, merged into candles of timeLen minutes.
        /// </summary>
        private static List<Candle>? Candles(ServerState s, string source, int timeLen)
        {
            var key = s.Candles.Keys.FirstOrDefault(k => string.Equals(k, source, StringComparison.OrdinalIgnoreCase));
            if (key == null) return null;
            var raw = s.Candles[key];
            long last = new DateTimeOffset(s.Started).ToUnixTimeSeconds() / 60 * 60;
            int len = Math.Max(1, timeLen);
            return raw.Select((c, i) => (Time: last - (raw.Count - 1 - i) * 60L, c))
                .GroupBy(x => x.Time / (len * 60L))
                .Select(g => new Candle(g.Key * len * 60L, g.First().c[0], g.Max(x => x.c[1]), g.Min(x => x.c[2]), g.Last().c[3], g.Sum(x => x.c[4])))
                .ToList();
        }

        /// <summary>
        /// Evaluates an indicator on the seeded candles: each entry of its IndicatorRequiredList
        /// gives one result in order (outputs by the catalogue's OutputParams, computed plainly: MA,
        /// EMA, RSI, MACD, BOLL, KDJ; others repeat the close). An entry matches when its compare
        /// rule holds and every output lies within its start and end (0 and 0 meaning any).
        /// </summary>
        private static IResult TestIndicator(ServerState s, string gid, string source)
        {
            var ind = s.Indicators.Find(i => i.GID == gid);
            if (ind == null) return Reply.Fail("No such indicator.");
            var response = new IndicatorResultTestResponse { Time = DateTime.Now, Result = "true" };
            foreach (var req in ind.IndicatorRequiredList)
            {
                string src = req.KlineDataSource != "" ? req.KlineDataSource : source;
                var candles = Candles(s, src, req.KLineType);
                if (candles == null) return Reply.Fail("No market data for " + src + ".");
                candles = candles.Take(Math.Max(1, candles.Count - req.DeleteRecentKline)).ToList();
                var closes = candles.Select(c => c.Close).ToList();
                var p = req.InputParams;
                int P(int i, int other) => p.Length > i && p[i] > 0 ? (int)p[i] : other;
                decimal[] vice = req.IndicatorName.ToUpperInvariant() switch
                {
                    "MA" => [Ma(closes, P(0, 5))],
                    "EMA" => [Ema(closes, P(0, 12))],
                    "RSI" => [Rsi(closes, P(0, 14))],
                    "MACD" => Macd(closes, P(0, 12), P(1, 26), P(2, 9)),
                    "BOLL" => Boll(closes, P(0, 20), p.Length > 1 && p[1] > 0 ? p[1] : 2m),
                    "KDJ" => Kdj(candles, P(0, 9)),
                    _ => [closes[^1]]
                };
                int outputs = Math.Max(1, s.IndicatorItems.Find(i => i.IndicatorName == req.IndicatorName)?.OutputParams.Length ?? 1);
                vice = Enumerable.Range(0, Math.Max(outputs, req.IndicatorViceStart.Length)).Select(i => Math.Round(i < vice.Length ? vice[i] : vice[^1], 6)).ToArray();
                decimal value = vice[0];
                bool match = req.IndicatorValueCompare switch
                {
                    0 => value > req.IndicatorValue,
                    1 => value == req.IndicatorValue,
                    2 => value < req.IndicatorValue,
                    _ => true
                };
                for (int i = 0; i < req.IndicatorViceStart.Length && i < req.IndicatorViceEnd.Length; i++)
                    if ((req.IndicatorViceStart[i] != 0 || req.IndicatorViceEnd[i] != 0) && (vice[i] < req.IndicatorViceStart[i] || vice[i] > req.IndicatorViceEnd[i])) match = false;
                if (!match) response.Result = "false";
                var parts = src.Split('_');
                response.ItemResults.Add(new IndicatorResult
                {
                    IndicatorName = req.IndicatorName,
                    ApiCode = parts[0],
                    CoinName = parts.ElementAtOrDefault(1) ?? "",
                    EqualCoinName = parts.ElementAtOrDefault(2) ?? "",
                    KlineType = req.KLineType,
                    SuggestCode = closes[^1] >= value ? 4 : 1,
                    IndicatorValue = value,
                    IndicatorVice = vice,
                    ClosePrice = closes[^1],
                    KlineID = candles[^1].Time * 1000
                });
            }
            return Reply.Ok(response);
        }

        private static decimal Ma(List<decimal> x, int n) => x.TakeLast(n).Average();
        private static decimal Ema(List<decimal> x, int n)
        {
            decimal k = 2m / (n + 1), e = x[0];
            foreach (var v in x.Skip(1)) e = v * k + e * (1 - k);
            return e;
        }
        private static decimal Rsi(List<decimal> x, int n)
        {
            var d = x.Zip(x.Skip(1), (a, b) => b - a).TakeLast(n).ToList();
            decimal up = d.Where(v => v > 0).Sum(), down = -d.Where(v => v < 0).Sum();
            return up + down == 0 ? 50m : 100m * up / (up + down);
        }
        private static decimal[] Macd(List<decimal> x, int fast, int slow, int signal)
        {
            var dif = Enumerable.Range(1, x.Count).Select(i => Ema(x.Take(i).ToList(), fast) - Ema(x.Take(i).ToList(), slow)).ToList();
            decimal dea = Ema(dif, signal);
            return [dif[^1], dea, 2 * (dif[^1] - dea)];
        }
        private static decimal[] Boll(List<decimal> x, int n, decimal k)
        {
            var last = x.TakeLast(n).ToList();
            decimal mid = last.Average();
            decimal sd = (decimal)Math.Sqrt((double)last.Average(v => (v - mid) * (v - mid)));
            return [mid + k * sd, mid, mid - k * sd];
        }
        private static decimal[] Kdj(List<Candle> c, int n)
        {
            decimal kv = 50m, dv = 50m;
            for (int i = 0; i < c.Count; i++)
            {
                var w = c.Skip(Math.Max(0, i - n + 1)).Take(Math.Min(n, i + 1)).ToList();
                decimal hi = w.Max(x => x.High), lo = w.Min(x => x.Low);
                decimal rsv = hi == lo ? 50m : (c[i].Close - lo) / (hi - lo) * 100m;
                kv = (2 * kv + rsv) / 3;
                dv = (2 * dv + kv) / 3;
            }
            return [kv, dv, 3 * kv - 2 * dv];
        }
    }
}
