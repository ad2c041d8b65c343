/*
 * Renders a form for adding a symbol: one text field for an instrument name, one for the symbol
 * name in MT5, and a save button. Typing writes straight into two string fields through each text
 * field's ValueChanged callback. HandleSubmit checks both values, asks for confirmation in a
 * dialog, then sends them to the server as a query string. The IsAdding flag is shared by the
 * handler and the button's Disabled parameter, so the button stays disabled from the dialog until
 * the server answers. A successful save moves to the trading symbols page.
 */
using System;
using System.Threading.Tasks;
using CaltaZa.Components.Dialogs;
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Pages;

[Route("/mt5symbolimport")]
public class Mt5SymbolImport : ProtectedPageBase
{
    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IPreferenceService PreferenceService { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private ApiService ApiService { get; set; } = null!;

    [Inject]
    private DataService DataService { get; set; } = null!;

    [Inject]
    private AuthService AuthService { get; set; } = null!;

    [Inject]
    private LayoutService LayoutService { get; set; } = null!;

    [Inject]
    private AppState State { get; set; } = null!;

    [Inject]
    private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Holds the instrument name from the first field and is sent as CoinName; it starts empty, so
    /// saving before typing anything is rejected.
    /// </summary>
    string _CoinName = "";
    /// <summary>
    /// Holds the value of the second field, labelled as the symbol name in MT5, and is sent to the
    /// server as TokenAddress.
    /// </summary>
    string _TokenAddress = "";
    /// <summary>
    /// True from just before the dialog opens until the request ends or the dialog is dismissed.
    /// </summary>
    private bool IsAdding;

    /// <summary>
    /// Nests a medium-width container, an elevated paper and a vertical stack holding the two
    /// fields and the button. The renderer matches each sequence number to a fixed position when
    /// diffing, so each number must stay unique and unchanged.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MudBlazor.MaxWidth.Medium);
        builder.AddComponentParameter(2, "Class", "mt-8");
        builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder container) =>
        {
            container.OpenComponent<MudBlazor.MudPaper>(4);
            container.AddComponentParameter(5, "Elevation", 4);
            container.AddComponentParameter(6, "Class", "pa-6");
            container.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder paper) =>
            {
                paper.OpenComponent<MudBlazor.MudStack>(8);
                paper.AddComponentParameter(9, "Spacing", 4);
                paper.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder stack) =>
                {
                    stack.OpenComponent<MudBlazor.MudTextField<string>>(11);
                    stack.AddComponentParameter(12, "Label", (string)(L["Instrument_Name"]));
                    stack.AddComponentParameter(13, "HelperText", (string)(L["The_symbol_name_displayed_e_g_XAU"]));
                    stack.AddComponentParameter(14, "Variant", MudBlazor.Variant.Outlined);
                    stack.AddComponentParameter(15, "Margin", MudBlazor.Margin.Dense);
                    stack.AddComponentParameter(16, "Value", _CoinName);
                    // Because the EventCallback has this component as receiver, the page
                    // re-renders after _CoinName is updated, so Value shows the typed text.
                    stack.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, value => _CoinName = value, _CoinName)));
                    stack.CloseComponent();
                    stack.AddMarkupContent(18, "\r\n            ");
                    stack.OpenComponent<MudBlazor.MudTextField<string>>(19);
                    stack.AddComponentParameter(20, "Label", (string)(L["Symbol_name_in_MT5"]));
                    stack.AddComponentParameter(21, "HelperText", (string)(L["Enter_the_symbol_name_from_MT5_standard_accounts_typically_end_with_m"]));
                    stack.AddComponentParameter(22, "Variant", MudBlazor.Variant.Outlined);
                    stack.AddComponentParameter(23, "Margin", MudBlazor.Margin.Dense);
                    stack.AddComponentParameter(24, "Value", _TokenAddress);
                    stack.AddComponentParameter(25, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, value => _TokenAddress = value, _TokenAddress)));
                    stack.CloseComponent();
                    stack.AddMarkupContent(26, "\r\n            ");
                    stack.OpenComponent<MudBlazor.MudButton>(27);
                    stack.AddComponentParameter(28, "Variant", MudBlazor.Variant.Filled);
                    stack.AddComponentParameter(29, "Color", MudBlazor.Color.Primary);
                    stack.AddComponentParameter(30, "FullWidth", true);
                    stack.AddComponentParameter(31, "Disabled", IsAdding);
                    // As an EventCallback on this component, HandleSubmit triggers a re-render
                    // after its synchronous part and again when its task completes. The first
                    // render disables the button while the dialog is open.
                    stack.AddComponentParameter(32, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(HandleSubmit)));
                    stack.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder text) =>
                    {
                        text.AddContent(34, (string)(L["Save"]));
                    }
                    ));
                    stack.CloseComponent();
                }
                ));
                paper.CloseComponent();
            }
            ));
            container.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }

    private async Task HandleSubmit()
    {
        // The save button is also bound to IsAdding, which is set from the confirmation to the
        // server's answer. This check stops a second submit while that flag is set.
        if (IsAdding) return;
        // A whitespace-only value counts as missing. The checks run in field order, so only the
        // first missing field is reported.
        if (string.IsNullOrWhiteSpace(_CoinName))
        {
            // Returns before any dialog opens, so IsAdding is left unchanged.
            Snackbar.Add(L["Please_select_a_instrument"], Severity.Error);
            return;
        }
        if (string.IsNullOrWhiteSpace(_TokenAddress))
        {
            Snackbar.Add(L["Symbol_name_in_MT5_is_required"], Severity.Error);
            return;
        }

        // The dialog receives plain strings, not localized-string objects.
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        // Pressing Escape closes the dialog with a canceled result, which skips the save.
        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };

        IsAdding = true;
        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        var result = await dialog.Result;
        // A null or canceled result skips the save, and only the flag is cleared.
        if (result is not null && !result.Canceled)
        {
            // Both values are escaped as query data, so characters such as & or = cannot split the
            // query. For example, the instrument name "A&B" is sent as CoinName=A%26B.
            var response = await ApiService.GetAsync<string>("/api/MT5SymbolAddSave", $"CoinName={Uri.EscapeDataString(_CoinName)}&TokenAddress={Uri.EscapeDataString(_TokenAddress)}");

            if (response.Success)
            {
                Snackbar.Add(L["Action_Successful"], Severity.Success);
                // Navigates on the client without a full page reload.
                Nav.NavigateTo("/mt5tradingsymbols", forceLoad: false);
            }
            else
            {
                // Formats the localized Save_failed text with the server's message, or with the
                // localized unknown-error text when the message is null.
                Snackbar.Add(L["Save_failed", response.Message ?? L["Unknown_Error"]], Severity.Error);
            }
        }
        // Runs after a canceled dialog, a success or a failure reply, which makes the button
        // usable again.
        IsAdding = false;
    }
}
