// The K-line chart of KLineChartDialog, drawn with klinecharts (lib/klinecharts, from npm).
// registerApiService hands over ApiService; the candles come through its JsGetAsync from
// GET /api/KlineList (ApiCode, CoinName, EqualCoinName, TimeLen in minutes).
(function () {
    let apiService = null;
    let chart = null;
    let container = null;

    window.registerApiService = function (dotNetRef) {
        apiService = dotNetRef;
    };

    async function loadCandles(apiCode, coin, equalCoin, timeLen) {
        const text = await apiService.invokeMethodAsync("JsGetAsync", "/api/KlineList",
            `ApiCode=${apiCode}&CoinName=${coin}&EqualCoinName=${equalCoin}&TimeLen=${timeLen}`);
        const res = JSON.parse(text);
        return res.Success && Array.isArray(res.Data) ? res.Data : [];
    }

    window.klineHelper = {
        initChart: function (containerId, apiCode, coin, equalCoin, priceCurrency, marketType, periods, defaultPeriod, lang, theme, precision) {
            window.klineHelper.disposeChart();
            container = document.getElementById(containerId);
            if (!container) return;

            // One button per period of the server's K-line types; the default one starts selected.
            const bar = document.createElement("div");
            bar.style.cssText = "display:flex;gap:4px;height:28px;align-items:center;padding:0 8px;";
            const chartDiv = document.createElement("div");
            chartDiv.style.cssText = "width:100%;height:calc(100% - 28px);";
            container.append(bar, chartDiv);

            chart = klinecharts.init(chartDiv, { locale: lang, styles: theme });
            chart.setSymbol({ ticker: `${coin}/${priceCurrency}`, pricePrecision: precision, volumePrecision: 4 });
            chart.setDataLoader({
                getBars: async ({ type, period, callback }) => {
                    // The server sends all its candles at once: nothing more to load on scrolling.
                    if (type !== "init") { callback([], false); return; }
                    try {
                        callback(await loadCandles(apiCode, coin, equalCoin, period.span), false);
                    } catch (e) {
                        console.error(e);
                        callback([], false);
                    }
                }
            });

            const buttons = [];
            const select = (p, button) => {
                buttons.forEach(b => b.style.fontWeight = b === button ? "bold" : "normal");
                chart.setPeriod({ type: "minute", span: p.value });
            };
            (periods || []).forEach(p => {
                const button = document.createElement("button");
                button.type = "button";
                button.textContent = p.name;
                button.style.cssText = "border:none;background:none;cursor:pointer;color:inherit;";
                button.onclick = () => select(p, button);
                buttons.push(button);
                bar.append(button);
            });
            select(defaultPeriod, buttons[(periods || []).findIndex(p => p.value === defaultPeriod.value)]);
        },
        disposeChart: function () {
            if (chart) klinecharts.dispose(chart);
            if (container) container.innerHTML = "";
            chart = null;
            container = null;
        }
    };
})();
