/*
 * A MudBlazor dialog, built in code rather than markup, that runs an indicator test for the given
 * model against a market data source and shows the outcome. On start it sets the localized status
 * texts and loads the indicator item definitions, and that load must succeed before StartTest will
 * run anything. StartTest either calls ExecuteTest once or starts StartTestLoop, which repeats
 * ExecuteTest on a PeriodicTimer until _cts is cancelled. ExecuteTest stores the server reply in
 * the status fields and in ItemResults. The render methods show the model read-only and read
 * ItemResults by each requirement's position in model.IndicatorRequiredList.
 */
using CaltaZa.Components.CustomComponents;
using CaltaZa.Components.Pages;
using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Enums;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Threading;


namespace CaltaZa.Components.Dialogs;

/// <summary>
/// Implements IDisposable so Dispose can cancel a running test loop when the dialog is torn down.
/// </summary>
public class TestIndicatorDialog : ProtectedPageBase, IDisposable
{
    [Inject] private ISnackbar snackbar { get; set; }
    [Inject] private IPreferenceService PreferenceService { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    /// <summary>
    /// Used by LoadConfig and ExecuteTest for the two GET requests this dialog makes.
    /// </summary>
    [Inject] private ApiService ApiService { get; set; }
    [Inject] private DataService DataService { get; set; }
    [Inject] private AuthService AuthService { get; set; }
    [Inject] private LayoutService LayoutService { get; set; }
    [Inject] private AppState State { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }

    /// <summary>
    /// Supplies every visible caption and status text by resource key.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; }

    /// <summary>
    /// Cascaded by the MudBlazor dialog host; CloseDialog closes the dialog through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// The indicator combination under test: its GID goes to the test endpoint, and its
    /// IndicatorRequiredList sets both the table rows and the result cards.
    /// </summary>
    [Parameter] public Indicator model { get; set; }





    // 数据
    IEnumerable<IndicatorItem> IndicatorItemList = new List<IndicatorItem>();
    /// <summary>
    /// Bound to the Symbol input and sent as the KlineDataSource query value; StartTest refuses to
    /// run while it is empty.
    /// </summary>
    string SymbolPairCode = "";
    string TestResultMsg = "";//执行结果
    string IndicatorMatchText = "";//是否满足指标配置
    string IndicatorExecuteTime = "";//指标执行时间
    bool LoadConfigSuccess = false;//是否本次加载配置成功
    /// <summary>
    /// Starts at 0, which makes StartTest run a single test; the interval select offers 0, 5, 10,
    /// 30 or 60 seconds.
    /// </summary>
    int RefreshInterval;//默认刷新间隔，0为不刷新
    /// <summary>
    /// While true, the symbol and interval inputs are disabled, and single-shot clicks are ignored.
    /// </summary>
    private bool IsRequesting = false;//是否正在请求更新
    string ExecuteBtnText = "";
    /// <summary>
    /// One entry per requirement, matched by position; HasAllResults compares its length to the
    /// requirement count before any indexing.
    /// </summary>
    IndicatorResult[] ItemResults = [];//执行结果
    /// <summary>
    /// A source that is non-null and not yet cancelled means a timed run is live, and StartTest
    /// treats that as a request to stop.
    /// </summary>
    private CancellationTokenSource? _cts;//取消


    /// <summary>
    /// The status texts are set before the awaited config load, so the first render already shows
    /// the not-started state.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
        // 多语言文本在 OnInitialized 中赋值
        TestResultMsg = L["Not_Started"];
        IndicatorMatchText = L["Not_Started"];
        ExecuteBtnText = L["Start_test"];
        // Sets LoadConfigSuccess, which gates every later test run.
        await LoadConfig();
    }

    void CloseDialog() => MudDialog.Close();

    /// <summary>
    /// Serves as a toggle for the one start/stop button: the same click starts a run or stops the
    /// live one.
    /// </summary>
    private async Task StartTest()
    {
        // A test with no data source has nothing to query, so the user gets an error toast and
        // nothing is sent.
        if (string.IsNullOrEmpty(SymbolPairCode))
        {
            snackbar.Add(L["Please_specify_the_market_data_source"], Severity.Error);
            return;
        }

        //可能是定时运输
        if (LoadConfigSuccess is true)
        {
            if (RefreshInterval <= 0)
            {
                // A click that arrives while a single request is still pending is dropped instead
                // of sending a second request.
                if (IsRequesting)
                    return;
                // A source still live from an earlier timed run is only cancelled here, with the
                // labels reset; the next click then runs the single test.
                if (_cts is not null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    TestResultMsg = L["Not_Started"];
                    IndicatorMatchText = L["Not_Started"];
                    ExecuteBtnText = L["Start_test"];
                    return;
                }
                // The flag covers the whole awaited request, so the inputs stay disabled until the
                // reply is shown.
                IsRequesting = true;

                await ExecuteTest();
                IsRequesting = false;
            }
            else
            {
                // In timed mode a second click cancels the live loop, and the labels are reset at
                // once instead of waiting for the loop to wind down.
                if (_cts is not null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    TestResultMsg = L["Not_Started"];
                    IndicatorMatchText = L["Not_Started"];
                    ExecuteBtnText = L["Start_test"];
                    return;
                }
                // A cancelled source cannot be reset, so each timed run gets a new one.
                _cts = new CancellationTokenSource();
                // Not awaited, so the click handler returns while the loop keeps running; the loop
                // refreshes the UI itself through InvokeAsync.
                StartTestLoop();
            }
        }
        else
            snackbar.Add(L["Indicator_configuration_not_fully_loaded_Cannot_execute_test"], Severity.Error);
    }
    private async Task StartTestLoop()
    {
        try
        {
            //下限保护
            if (RefreshInterval <= 0)
                RefreshInterval = 5;
            // Kept true for the life of the loop, so the symbol and interval cannot change
            // mid-run.
            IsRequesting = true;
            ExecuteBtnText = L["Stop_test"];
            // The first test runs at once instead of after the first tick, so a 60 s interval
            // still shows a result straight away.
            await ExecuteTest();
            await InvokeAsync(StateHasChanged);
            using PeriodicTimer timer = new(TimeSpan.FromSeconds(this.RefreshInterval));
            // Cancelling _cts makes this wait throw OperationCanceledException, so a stop normally
            // leaves through the catch block below; an exception from ExecuteTest ends the loop
            // the same way.
            while (await timer.WaitForNextTickAsync(_cts.Token))
            {
                await ExecuteTest();
            }
            ExecuteBtnText = L["Start_test"];
            IsRequesting = false;
        }
        catch
        {
            ExecuteBtnText = L["Start_test"];
            IsRequesting = false;
        }
        // Runs after the loop may have resumed off the renderer's context, so the repaint is
        // marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }



    /// <summary>
    /// Sends one test request and writes the outcome into the fields that the render methods read.
    /// </summary>
    private async Task ExecuteTest()
    {
        // The Analyzing status is rendered before the network call so it is visible while the
        // request is pending.
        TestResultMsg = L["Analyzing"];
        await InvokeAsync(StateHasChanged);

        // The query string carries the indicator GID and the symbol code exactly as typed, for
        // example IndicatorGID=…&KlineDataSource=ba_BTC_USDT.
        var response = await ApiService.GetAsync<IndicatorResultTestResponse>("/api/IndicatorTest", $"IndicatorGID={model.GID}&KlineDataSource={SymbolPairCode}");
        if (response.Success)
        {
            var result = response.Data;
            if (result != null)
            {
                // An exact, case-sensitive string test: "true" shows Meet, while "True", "false"
                // or an empty value all show Not_met.
                if (result.Result == "true")
                {
                    IndicatorMatchText = L["Meet"];
                }
                else
                {
                    IndicatorMatchText = L["Not_met"];
                }
                IndicatorExecuteTime = result.Time.ToString();
                // The result array is replaced on each successful run; a failed run leaves the
                // previous ItemResults and match text in place.
                this.ItemResults = result.ItemResults.ToArray();
                TestResultMsg = L["Done"];
            }
            else
            {
                // The request succeeded but carried no payload, which is reported as an unknown
                // error.
                TestResultMsg = L["Unknown_Error"];
            }
        }
        else
        {
            // The server's message is preferred, with the localized unknown-error text when it is
            // null.
            TestResultMsg = response.Message ?? L["Unknown_Error"];
        }
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Finds the first loaded item definition whose IndicatorName equals indName and returns its
    /// output name at position idx. It returns "error" when no definition matches or when the
    /// lookup throws; for example, idx 2 against two output names lands in the catch.
    /// </summary>
    string getIndicatorViceName(string indName, int idx)
    {
        try
        {
            IndicatorItem? targetItem = null;
            foreach (var item in IndicatorItemList.ToArray())
            {
                if (item.IndicatorName == indName)
                {
                    targetItem = item;
                    break;
                }
            }
            if (targetItem != null)
            {
                return targetItem.OutputParams[idx];
            }
            return "error";
        }
        catch
        {
            return "error";
        }
    }

    // 辅助方法
    private string FormatDecimal(decimal val) => Utils.RoundDecimal(val, 4).ToString("G29");



    /// <summary>
    /// Loads the indicator item definitions that getIndicatorViceName searches, and sets
    /// LoadConfigSuccess, the flag StartTest checks.
    /// </summary>
    async Task LoadConfig()
    {
        var response = await ApiService.GetAsync<IndicatorItem[]>("/api/IndicatorItemConfig", "");
        if (response.Success)
        {
            // A successful reply with null data is still treated as a failed load; the list keeps
            // its earlier value.
            if (response.Data is not null)
            {
                LoadConfigSuccess = true;
                IndicatorItemList = response.Data;
            }
            else
            {
                LoadConfigSuccess = false;
            }
        }
        else
        {
            // A failed request empties the list, so every secondary-output name then renders as
            // "error".
            IndicatorItemList = [];
            LoadConfigSuccess = false;
        }
        // Called during initialization on the renderer's own context, so no InvokeAsync is needed
        // here.
        StateHasChanged();
    }



    /// <summary>
    /// Cancelling first stops a live timer wait, so the loop stops calling the API once the dialog
    /// is gone.
    /// </summary>
    public void Dispose()
    {
        if (_cts is not null)
        {
            _cts.Cancel();
            _cts.Dispose();
        }
    }

    // 界面
    bool HasAllResults => ItemResults.Length >= model.IndicatorRequiredList.Count;

    /// <summary>
    /// The whole dialog is emitted through RenderTreeBuilder; the sequence numbers are fixed per
    /// call site so the renderer can diff each render against the last.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a sticky top bar with Close, the title and the start/stop button, and below it a
    /// paper that holds the read-only form.
    /// </summary>
    void BuildDialogContent(RenderTreeBuilder builder)
    {
        // 顶部操作栏
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "position: sticky; top: 0; z-index: 10; background-color: var(--mud-palette-surface); padding: 8px 0; margin-top: -8px;");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-space-between align-center mb-1");

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "StartIcon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(6, "Color", Color.Inherit);
        builder.AddComponentParameter(7, "Size", Size.Small);
        // Created with this as the receiver, so the component re-renders after the handler
        // finishes.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddComponentParameter(9, "ChildContent", TextFragment(L["Close"]));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(10);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "ChildContent", TextFragment(L["Indicator_testing"]));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(13);
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "StartIcon", Icons.Material.Filled.Save);
        builder.AddComponentParameter(16, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(17, "Variant", Variant.Outlined);
        builder.AddComponentParameter(18, "Color", Color.Inherit);
        builder.AddComponentParameter(19, "Size", Size.Small);
        // Its caption comes from ExecuteBtnText, which the start and stop paths switch between
        // Start_test and Stop_test.
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartTest));
        builder.AddComponentParameter(21, "ChildContent", TextFragment(ExecuteBtnText));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<MudPaper>(22);
        builder.AddComponentParameter(23, "Elevation", 1);
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)BuildForm);
        builder.CloseComponent();
    }

    void BuildForm(RenderTreeBuilder builder)
    {
        // The form holds only display fields; each one is ReadOnly, so the test cannot edit the
        // model.
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "Model", model);
        builder.AddComponentParameter(2, "Style", "margin:10px;");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildFormContent);
        builder.CloseComponent();
    }

    void BuildFormContent(RenderTreeBuilder builder)
    {
        // 基础设置
        builder.AddContent(0, SectionFragment(L["Basic_Settings"]));

        builder.OpenComponent<MudTextField<string>>(1);
        builder.AddComponentParameter(2, "Label", L["Combo_Name"].Value);
        builder.AddComponentParameter(3, "Placeholder", L["Enter_combo_name"].Value);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "ReadOnly", true);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Value", model.IndicatorName);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.IndicatorName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<int>>(9);
        builder.AddComponentParameter(10, "Label", $"{L["Result_Cache_Expiry"]}(s)");
        builder.AddComponentParameter(11, "ReadOnly", true);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Value", model.CacheLen);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int>(this, value => model.CacheLen = value));
        builder.CloseComponent();

        // The indicator type is shown as a select in which 0 means buy and 1 means sell.
        builder.OpenComponent<MudSelect<int>>(15);
        builder.AddComponentParameter(16, "ReadOnly", true);
        builder.AddComponentParameter(17, "Label", L["Indicator_Type"].Value);
        builder.AddComponentParameter(18, "Value", model.IndicatorType);
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<int>(this, value => model.IndicatorType = value));
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(items =>
        {
            items.AddContent(0, SelectItemFragment(0, L["Buy"]));
            items.AddContent(1, SelectItemFragment(1, L["Sell"]));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(21);
        builder.AddComponentParameter(22, "Label", L["Remark"].Value);
        builder.AddComponentParameter(23, "ReadOnly", true);
        builder.AddComponentParameter(24, "Margin", Margin.Dense);
        builder.AddComponentParameter(25, "Variant", Variant.Outlined);
        builder.AddComponentParameter(26, "Value", model.Remark);
        builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Remark = value));
        builder.CloseComponent();

        // 指标列表
        builder.AddContent(28, SectionFragment(L["Indicator_List"]));

        builder.OpenComponent<MudTable<IndicatorRequired>>(29);
        builder.AddComponentParameter(30, "Items", model.IndicatorRequiredList);
        builder.AddComponentParameter(31, "Hover", true);
        builder.AddComponentParameter(32, "Breakpoint", Breakpoint.Sm);
        // int.MaxValue rows per page puts every requirement on a single page.
        builder.AddComponentParameter(33, "RowsPerPage", int.MaxValue);
        builder.AddComponentParameter(34, "HeaderContent", (RenderFragment)(header =>
        {
            header.AddContent(0, ThFragment($"{L["Indicator"]}(No.)"));
            header.AddContent(1, ThFragment(L["Input_Parameters"]));
            header.AddContent(2, ThFragment(L["Required_Signal"]));
            header.AddContent(3, ThFragment(L["Indicator_Value"]));
            header.AddContent(4, ThFragment(L["Indicator_Pullback"]));
        }));
        builder.AddComponentParameter(35, "RowTemplate", (RenderFragment<IndicatorRequired>)(context => row =>
        {
            row.AddContent(0, TdFragment($"{L["Indicator"]}(No.)",
                TextFragment($"{context.IndicatorName}(No.{model.IndicatorRequiredList.IndexOf(context)}) {context.KLineType}min")));
            row.AddContent(1, TdFragment(L["Input_Parameters"], cell =>
            {
                // A null parameter list leaves the cell empty instead of joining.
                if (context.InputParams != null)
                    cell.AddContent(0, string.Join(",", context.InputParams));
            }));
            row.AddContent(2, TdFragment(L["Required_Signal"], TextFragment(GetIndicatorSugguestName(context.SugguestCode))));
            row.AddContent(3, TdFragment(L["Indicator_Value"], cell =>
            {
                cell.AddContent(0, GetIndicatorValueCompareName(context.IndicatorValueCompare));
                cell.AddContent(1, " ");
                cell.AddContent(2, context.IndicatorValue);
            }));
            row.AddContent(4, TdFragment(L["Indicator_Pullback"], cell => cell.AddContent(0, context.IndicatorValueBack)));
        }));
        builder.AddComponentParameter(36, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(0);
            empty.AddComponentParameter(1, "ChildContent", TextFragment(L["No_records"]));
            empty.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(37);
        builder.AddComponentParameter(38, "Label", L["Indicator_Process_Expression"].Value);
        builder.AddComponentParameter(39, "ReadOnly", true);
        builder.AddComponentParameter(40, "Margin", Margin.Dense);
        builder.AddComponentParameter(41, "Variant", Variant.Outlined);
        builder.AddComponentParameter(42, "Value", model.FlowExpr);
        builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.FlowExpr = value));
        builder.CloseComponent();

        // 测试设置
        builder.AddContent(44, SectionFragment(L["Test_Settings"]));

        // Disabled while a test is running, so the code sent on each tick stays the same.
        builder.AddContent(45, LabelRow(L["Symbol"], "flex-grow-1", null, value =>
        {
            value.OpenComponent<MudTextField<string>>(0);
            value.AddComponentParameter(1, "Label", "");
            value.AddComponentParameter(2, "Placeholder", $"{L["Required"]}, {L["eg"]}ba_BTC_USDT");
            value.AddComponentParameter(3, "Margin", Margin.Dense);
            value.AddComponentParameter(4, "Class", "right-aligned-input");
            value.AddComponentParameter(5, "Disabled", IsRequesting);
            value.AddComponentParameter(6, "Variant", Variant.Text);
            value.AddComponentParameter(7, "Value", SymbolPairCode);
            value.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, code => SymbolPairCode = code));
            value.CloseComponent();
        }));

        // The selected value drives StartTest's mode: 0 runs once, and any other value starts the
        // timed loop.
        builder.AddContent(46, LabelRow(L["Refresh_interval"], "flex-grow-1", null, value =>
        {
            value.OpenComponent<MudSelect<int>>(0);
            value.AddComponentParameter(1, "Class", "text-right");
            value.AddComponentParameter(2, "Disabled", IsRequesting);
            value.AddComponentParameter(3, "Value", RefreshInterval);
            value.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, interval => RefreshInterval = interval));
            value.AddComponentParameter(5, "ChildContent", (RenderFragment)(items =>
            {
                items.AddContent(0, SelectItemFragment(0, L["No_refresh"]));
                items.AddContent(1, SelectItemFragment(5, "5s"));
                items.AddContent(2, SelectItemFragment(10, "10s"));
                items.AddContent(3, SelectItemFragment(30, "30s"));
                items.AddContent(4, SelectItemFragment(60, "60s"));
            }));
            value.CloseComponent();
        }));

        // Shows TestResultMsg, which ExecuteTest moves from Analyzing to Done or to an error
        // message.
        builder.AddContent(47, LabelRow(L["Test_status"], "flex-grow-1", null, value =>
        {
            value.OpenComponent<MudTextField<string>>(0);
            value.AddComponentParameter(1, "Label", "");
            value.AddComponentParameter(2, "ReadOnly", true);
            value.AddComponentParameter(3, "Margin", Margin.Dense);
            value.AddComponentParameter(4, "Class", "right-aligned-input");
            value.AddComponentParameter(5, "Variant", Variant.Text);
            value.AddComponentParameter(6, "Value", TestResultMsg);
            value.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, msg => TestResultMsg = msg));
            value.CloseComponent();
        }));

        // 指标分析结果
        builder.AddContent(48, SectionFragment(L["Indicator_analysis_result_output"]));
        builder.AddContent(49, LabelRow(L["Indicator_met"], "flex-grow-1 text-right", "border-bottom", TextFragment(IndicatorMatchText)));
        builder.AddContent(50, LabelRow(L["Result_retrieval_time"], "flex-grow-1 text-right", "border-bottom", TextFragment(IndicatorExecuteTime)));

        // 单项指标结果
        builder.AddContent(51, SectionFragment(L["Single_indicator_result_output"]));
        // One card per requirement; the cards share sequence numbers, and the renderer matches
        // them by their order in the list.
        foreach (var item in model.IndicatorRequiredList)
        {
            builder.OpenComponent<MudCard>(52);
            builder.AddComponentParameter(53, "Class", "mb-3");
            builder.AddComponentParameter(54, "ChildContent", BuildResultCard(item));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds one requirement's card, using the requirement's list position to pick its entry in
    /// ItemResults, so the i-th result is always read as the i-th requirement's.
    /// </summary>
    RenderFragment BuildResultCard(IndicatorRequired item) => builder =>
    {
        int index = model.IndicatorRequiredList.IndexOf(item);

        builder.OpenComponent<MudCardHeader>(0);
        builder.AddComponentParameter(1, "Style", "padding:10px;");
        builder.AddComponentParameter(2, "CardHeaderContent", (RenderFragment)(header =>
        {
            header.AddContent(0, $"{item.KLineType}min");
            header.AddMarkupContent(1, " &nbsp; ");
            header.AddContent(2, item.IndicatorName + "(" + string.Join(",", item.InputParams?.Select(d => d.ToString("G29")) ?? Enumerable.Empty<string>()) + ")");
            header.AddMarkupContent(3, " &nbsp; No.");
            header.AddContent(4, index);
            header.AddMarkupContent(5, " &nbsp; ");
            // The discard count is shown only when it is positive.
            if (item.DeleteRecentKline > 0)
                header.AddContent(6, $"{L["Number_of_recent_K_bars_to_discard"]}:{item.DeleteRecentKline}");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(3);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, LabelRow(L["Require_indicator_suggestion"], "flex-grow-1 text-right", "border-bottom", value =>
            {
                value.AddContent(0, GetIndicatorSugguestName(item.SugguestCode));
                // Each current value is read only after HasAllResults; otherwise an error chip
                // stands in its place.
                if (HasAllResults)
                    value.AddContent(1, ChipFragment(Color.Primary, $"({L["Current"]}: {GetIndicatorSugguestName(ItemResults[index].SuggestCode)})"));
                else
                    value.AddContent(2, CurrentErrorChip());
            }));

            content.AddContent(1, LabelRow(L["Main_indicator_value"], "flex-grow-1 text-right", "border-bottom", value =>
            {
                value.AddContent(0, GetIndicatorValueCompareName(item.IndicatorValueCompare));
                value.AddMarkupContent(1, " &nbsp; ");
                // A compare code of -1 hides the required value, leaving only the compare label.
                if (item.IndicatorValueCompare != -1)
                    value.AddContent(2, FormatDecimal(item.IndicatorValue));
                if (HasAllResults)
                    value.AddContent(3, ChipFragment(Color.Primary, $"({L["Current"]}: {FormatDecimal(ItemResults[index].IndicatorValue)})"));
                else
                    value.AddContent(4, CurrentErrorChip());
            }));

            content.AddContent(2, LabelRow(L["Last_Kline"], "flex-grow-1 text-right", "border-bottom", value =>
            {
                if (HasAllResults)
                    value.AddContent(0, ChipFragment(Color.Primary, $"{ItemResults[index].KlineID}"));
                else
                    value.AddContent(1, CurrentErrorChip());
            }));

            content.AddContent(3, LabelRow(L["Close_Price"], "flex-grow-1 text-right", "border-bottom", value =>
            {
                if (HasAllResults)
                    value.AddContent(0, ChipFragment(Color.Primary, $"{ItemResults[index].ClosePrice}"));
                else
                    value.AddContent(1, CurrentErrorChip());
            }));

            // 副指标
            content.OpenComponent<MudTable<(decimal Start, int Index)>>(4);
            // Pairs each start value with its index, which also selects the matching end value and
            // current value.
            content.AddComponentParameter(5, "Items", item.IndicatorViceStart.Select((start, idx) => (start, idx)));
            content.AddComponentParameter(6, "RowsPerPage", int.MaxValue);
            content.AddComponentParameter(7, "HeaderContent", (RenderFragment)(header =>
            {
                header.AddContent(0, ThFragment(L["Indicator_Name"]));
                header.AddContent(1, ThFragment(L["Start_Value"]));
                header.AddContent(2, ThFragment(L["End_Value"]));
                header.AddContent(3, ThFragment(L["Current_Value"]));
            }));
            content.AddComponentParameter(8, "RowTemplate", (RenderFragment<(decimal Start, int Index)>)(vice => row =>
            {
                row.AddContent(0, TdFragment(L["Indicator_Name"], TextFragment(getIndicatorViceName(item.IndicatorName, vice.Index))));
                row.AddContent(1, TdFragment(L["Start_Value"], cell => cell.AddContent(0, vice.Start)));
                row.AddContent(2, TdFragment(L["End_Value"], cell => cell.AddContent(0, item.IndicatorViceEnd[vice.Index])));
                row.AddContent(3, TdFragment(L["Current_Value"], cell => BuildCurrentViceValue(cell, item, index, vice.Start, vice.Index)));
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Shows the current secondary value and whether it lies in the range (start, end]. With start
    /// 10 and end 20, a value of 10 is Not_met while 15 and 20 are Meet; start and end both 0 mean
    /// No_requirements whatever the value is.
    /// </summary>
    void BuildCurrentViceValue(RenderTreeBuilder builder, IndicatorRequired item, int index, decimal start, int viceIndex)
    {
        if (!HasAllResults)
        {
            builder.AddContent(0, ChipFragment(Color.Error, "error", true));
            return;
        }
        var result = ItemResults[index];
        // Guards against a result with fewer secondary values than configured; viceIndex 2 needs a
        // length of at least 3.
        if (result.IndicatorVice.Length < viceIndex + 1)
        {
            builder.AddContent(1, ChipFragment(Color.Error, "error", true));
            return;
        }
        decimal current = result.IndicatorVice[viceIndex];
        builder.AddContent(2, FormatDecimal(current));
        decimal end = item.IndicatorViceEnd[viceIndex];
        if (start == 0 && end == 0)
            builder.AddContent(3, ChipFragment(Color.Error, L["No_requirements"], true));
        else if (current > start && current <= end)
            builder.AddContent(4, ChipFragment(Color.Primary, L["Meet"], true));
        else
            builder.AddContent(5, ChipFragment(Color.Error, L["Not_met"], true));
    }

    /// <summary>
    /// Marks a current value that cannot be shown because results are missing.
    /// </summary>
    RenderFragment CurrentErrorChip() => ChipFragment(Color.Error, $"({L["Current"]}: error)");

    /// <summary>
    /// Wraps plain text as a fragment for the ChildContent parameters used throughout this class.
    /// </summary>
    static RenderFragment TextFragment(string text) => builder => builder.AddContent(0, text);

    static RenderFragment SectionFragment(string title) => builder =>
    {
        builder.OpenComponent<FormSection>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Centered", true);
        builder.CloseComponent();
    };

    /// <summary>
    /// Builds one integer option for the type and interval selects.
    /// </summary>
    static RenderFragment SelectItemFragment(int value, string text) => builder =>
    {
        builder.OpenComponent<MudSelectItem<int>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    };

    static RenderFragment ThFragment(string text) => builder =>
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    };

    /// <summary>
    /// DataLabel lets a MudTable cell show its column name when the table collapses on narrow
    /// screens.
    /// </summary>
    static RenderFragment TdFragment(string label, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// The Size parameter is added only when small is true; otherwise the chip keeps MudBlazor's
    /// default size.
    /// </summary>
    static RenderFragment ChipFragment(Color color, string text, bool small = false) => builder =>
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Color", color);
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        if (small)
            builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    };

    // 标签行：左侧标题，右侧内容
    static RenderFragment LabelRow(string label, string valueClass, string? rowClass, RenderFragment value) => builder =>
    {
        // Builds a label-and-value row for LabelRow; a null rowClass leaves out the Class
        // parameter entirely, and the label is always followed by ": ".
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        if (rowClass is not null)
            builder.AddComponentParameter(4, "Class", rowClass);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudText>(0);
            row.AddComponentParameter(1, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, label);
                text.AddContent(1, ": ");
            }));
            row.CloseComponent();

            row.OpenComponent<MudText>(2);
            row.AddComponentParameter(3, "Class", valueClass);
            row.AddComponentParameter(4, "ChildContent", value);
            row.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
