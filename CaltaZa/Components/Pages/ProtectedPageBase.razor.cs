/*
 * Base class for Blazor pages that provides localization, MudBlazor dialogs and JavaScript interop
 * through injected services. It turns numeric indicator codes into localized labels and goes back
 * through browser history. It also wraps three dialogs so that a caller awaits one typed value.
 * Each dialog helper passes parameters keyed by the dialog component's property names, shows the
 * dialog, awaits its result and maps a cancel to null or false.
 */
using CaltaZa.Components.Dialogs;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Linq.Expressions;
using System.Text.Json;

namespace CaltaZa.Components.Pages
{
    public class ProtectedPageBase : ComponentBase
    {
        /// <summary>
        /// When a key has no resource entry, the localizer returns the key text itself, so an
        /// untranslated label shows as its key.
        /// </summary>
        [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] IDialogService dialogService { get; set; } = null!;
        /// <summary>
        /// The framework sets this property before the component is used, even though it has no
        /// initializer.
        /// </summary>
        [Inject] IJSRuntime JSRuntime { get; set; }

        protected override void OnInitialized()
        {
        }
        public async Task GoBackAsync()
        {
            // Runs the browser's history.back, which moves one entry back in the session history.
            await JSRuntime.InvokeVoidAsync("history.back");
        }
        public string GetIndicatorTypeName(int indicatorType)
        {
            // The Unknown default never survives here: 0 gives Buy, and every other value,
            // including negatives, gives Sell.
            string label = L["Unknown"];
            if (indicatorType == 0)
            {
                label = L["Buy"];
            }
            else
            {
                label = L["Sell"];
            }
            return label;
        }
        public string GetIndicatorValueCompareName(decimal ValueCompare)
        {
            string label = L["Unknown"];
            // Decimal equality is exact, so only 0, 1, 2 and -1 match, and 1.0 counts as 1; a
            // value such as 0.5 or 3 keeps the Unknown label.
            if (ValueCompare == 0)
            {
                label = L["Greater_than"];
            }
            else if (ValueCompare == 1)
            {
                label = L["Equal_to"];
            }
            else if (ValueCompare == 2)
            {
                label = L["Less_than"];
            }
            else if (ValueCompare == -1)
            {
                label = L["Ignore"];
            }
            return label;
        }
        public string GetIndicatorSugguestName(int SugguestCode)
        {
            string label = L["Unknown"];
            // Codes 0 to 7 each map to one label, and 3 and 6 reuse the Buy and Sell keys; code 8
            // or a negative code stays Unknown.
            if (SugguestCode == 0)
            {
                label = L["Wait"];
            }
            else if (SugguestCode == 1)
            {
                label = L["Bearish_Bias"];
            }
            else if (SugguestCode == 2)
            {
                label = L["Bearish_Weakness"];
            }
            else if (SugguestCode == 3)
            {
                label = L["Buy"];
            }
            else if (SugguestCode == 4)
            {
                label = L["Bullish_Bias"];
            }
            else if (SugguestCode == 5)
            {
                label = L["Bullish_Weakness"];
            }
            else if (SugguestCode == 6)
            {
                label = L["Sell"];
            }
            else if (SugguestCode == 7)
            {
                label = L["Ignore"];
            }
            return label;
        }
        public async Task<(string DefaultAccount, string DefaultSmsCode, string AddedModuleCodeList)?> OpenCreateModuleDialog(string DefaultAccount, string DefaultSmsCode, string AddedModuleCodeList, bool isFullWidth = false, Color color = Color.Default)
        {
            var parameters = new DialogParameters
            {
                { nameof(Components.Dialogs.AuthAccessDialog.DefaultAccount), DefaultAccount },
                { nameof(Components.Dialogs.AuthAccessDialog.DefaultSmsCode), DefaultSmsCode },
                { nameof(Components.Dialogs.AuthAccessDialog.AddedModuleCodeList), AddedModuleCodeList }
            };
            // The backdrop and Escape can't close this dialog, so it ends only through its own
            // buttons; the isFullWidth and color arguments don't affect it.
            var options = new DialogOptions()
            {
                NoHeader = true,
                BackdropClick = false,
                CloseOnEscapeKey = false,
                MaxWidth = MaxWidth.ExtraExtraLarge,
                FullWidth = true
            };
            // The title is empty because the header is hidden.
            var dialog = await dialogService.ShowAsync<AuthAccessDialog>(string.Empty, parameters, options);
            var result = await dialog.Result;
            if (result != null && !result.Canceled)
            {
                // The cast unboxes Data as a three-string tuple, and a null Data gives null; Data
                // of any other type throws InvalidCastException.
                return ((string DefaultAccount, string DefaultSmsCode, string AddedModuleCodeList)?)result.Data;
            }
            return null;
        }
        /// <summary>
        /// Returns true only when the dialog closes without cancelling; pressing Escape cancels it
        /// and gives false.
        /// </summary>
        public async Task<bool> ActionConfirmDialog(string BtnConfirmText, string TitleName, string ContentText, bool isFullWidth = false, Color color = Color.Default)
        {
            var parameters = new DialogParameters
            {
                { nameof(Components.Dialogs.ConfirmDialog.ContentText), ContentText },
                { nameof(Components.Dialogs.ConfirmDialog.ButtonText), BtnConfirmText },
                { nameof(Components.Dialogs.ConfirmDialog.Color), color }
            };
            var options = new DialogOptions()
            {
                MaxWidth = MaxWidth.Small,
                FullWidth = isFullWidth,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await dialogService.ShowAsync<Components.Dialogs.ConfirmDialog>(TitleName, parameters, options);
            var result = await dialog.Result;
            if (result != null && !result.Canceled)
            {
                return true;
            }
            return false;
        }
        public async Task<string?> EditCellDialog(string BtnConfirmText, string TitleName, string InputLabel, string CellValue, bool isFullWidth, Color color)
        {
            // A null value becomes an empty string, so the dialog gets a non-null value and the
            // fallback below can't be mistaken for a cancel.
            if (string.IsNullOrEmpty(CellValue))
            {
                CellValue = "";
            }
            var parameters = new DialogParameters
            {
                { nameof(Components.Dialogs.EditCellDialog.InputLabel), InputLabel },
                { nameof(Components.Dialogs.EditCellDialog.ButtonText), BtnConfirmText },
                { nameof(Components.Dialogs.EditCellDialog.CellValue), CellValue },
                { nameof(Components.Dialogs.EditCellDialog.Color), color }
            };
            var options = new DialogOptions()
            {
                MaxWidth = MaxWidth.Small,
                FullWidth = isFullWidth,
                Position = DialogPosition.Center,
                CloseOnEscapeKey = true
            };
            var dialog = await dialogService.ShowAsync<Components.Dialogs.EditCellDialog>(TitleName, parameters, options);
            var result = await dialog.Result;
            if (result != null && !result.Canceled)
            {
                // When the dialog is confirmed with no data, the value it was opened with is
                // returned unchanged.
                if (result.Data == null)
                {
                    return CellValue;
                }
                // Data must be a string here, or the cast throws.
                return (string)result.Data;
            }
            // Null means the dialog was cancelled, which is different from an empty string that
            // was confirmed.
            return null;
        }
    }
}
