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

/// <summary>
/// The symbol list at "/mt5tradingsymbols" is the page this one returns to after a successful save.
/// </summary>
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

    string _CoinName = "";
    string _TokenAddress = "";
    private bool IsAdding;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudContainer>(0);
        __builder.AddComponentParameter(1, "MaxWidth", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.MaxWidth>(MudBlazor.MaxWidth.Medium));
        __builder.AddComponentParameter(2, "Class", (object)"mt-8");
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.OpenComponent<MudBlazor.MudPaper>(4);
            __builder2.AddComponentParameter(5, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(4));
            __builder2.AddComponentParameter(6, "Class", (object)"pa-6");
            __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
            {
                __builder3.OpenComponent<MudBlazor.MudStack>(8);
                __builder3.AddComponentParameter(9, "Spacing", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(4));
                __builder3.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) =>
                {
                    // This is a two-way binding. _CoinName holds the display name typed here, and
                    // it is sent as CoinName.
                    __builder4.OpenComponent<MudBlazor.MudTextField<string>>(11);
                    __builder4.AddComponentParameter(12, "Label", (string)(L["Instrument_Name"]));
                    __builder4.AddComponentParameter(13, "HelperText", (string)(L["The_symbol_name_displayed_e_g_XAU"]));
                    __builder4.AddComponentParameter(14, "Variant", MudBlazor.Variant.Outlined);
                    __builder4.AddComponentParameter(15, "Margin", MudBlazor.Margin.Dense);
                    __builder4.AddComponentParameter(16, "Value", _CoinName);
                    __builder4.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _CoinName = __value, _CoinName)));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(18, "\r\n            ");
                    // This is a two-way binding. _TokenAddress holds the MT5 symbol name, and it
                    // is sent as TokenAddress.
                    __builder4.OpenComponent<MudBlazor.MudTextField<string>>(19);
                    __builder4.AddComponentParameter(20, "Label", (string)(L["Symbol_name_in_MT5"]));
                    __builder4.AddComponentParameter(21, "HelperText", (string)(L["Enter_the_symbol_name_from_MT5_standard_accounts_typically_end_with_m"]));
                    __builder4.AddComponentParameter(22, "Variant", MudBlazor.Variant.Outlined);
                    __builder4.AddComponentParameter(23, "Margin", MudBlazor.Margin.Dense);
                    __builder4.AddComponentParameter(24, "Value", _TokenAddress);
                    __builder4.AddComponentParameter(25, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _TokenAddress = __value, _TokenAddress)));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(26, "\r\n            ");
                    __builder4.OpenComponent<MudBlazor.MudButton>(27);
                    __builder4.AddComponentParameter(28, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
                    __builder4.AddComponentParameter(29, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                    __builder4.AddComponentParameter(30, "FullWidth", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder4.AddComponentParameter(31, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsAdding));
                    __builder4.AddComponentParameter(32, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(HandleSubmit))));
                    __builder4.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) =>
                    {
                        __builder5.AddContent(34, (string)(L["Save"]));
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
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
            Snackbar.Add(L["Please_select_a_instrument"], Severity.Error);
            return;
        }
        if (string.IsNullOrWhiteSpace(_TokenAddress))
        {
            Snackbar.Add(L["Symbol_name_in_MT5_is_required"], Severity.Error);
            return;
        }

        // ConfirmDialog reads these keys by name, so renaming them breaks the dialog's text,
        // button label and colour.
        DialogParameters parameters = new()
        {
            { "ContentText", L["Confirm_the_action"].ToString() },
            { "ButtonText", L["Confirm"].ToString() },
            { "Color", Color.Primary }
        };
        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, Position = DialogPosition.Center, CloseOnEscapeKey = true };

        IsAdding = true;
        var dialog = await DialogService.ShowAsync<ConfirmDialog>(L["Confirm"].ToString(), parameters, options);
        // Execution pauses here until the dialog closes, so the API call happens only after the
        // user's choice.
        var result = await dialog.Result;
        // A dismissed dialog (Escape is allowed) or a null result saves nothing and shows no
        // message, and the entered values stay in the fields.
        if (result is not null && !result.Canceled)
        {
            // Both values pass through Uri.EscapeDataString, so '&', '=' or spaces in a name stay
            // inside their own parameter. For example, "XAU&USD" is sent as "XAU%26USD" and is not
            // split into two parameters.
            var response = await ApiService.GetAsync<string>("/api/MT5SymbolAddSave", $"CoinName={Uri.EscapeDataString(_CoinName)}&TokenAddress={Uri.EscapeDataString(_TokenAddress)}");

            if (response.Success)
            {
                Snackbar.Add(L["Action_Successful"], Severity.Success);
                // This runs only on success, so after a failure the user stays on the page with
                // the inputs intact and can retry. With forceLoad false, navigation stays
                // client-side and does not reload the app.
                Nav.NavigateTo("/mt5tradingsymbols", forceLoad: false);
            }
            else
            {
                // The server message fills the localized "Save_failed" template, and
                // "Unknown_Error" is used when the response carries no message.
                Snackbar.Add(L["Save_failed", response.Message ?? L["Unknown_Error"]], Severity.Error);
            }
        }
        IsAdding = false;
    }
}
