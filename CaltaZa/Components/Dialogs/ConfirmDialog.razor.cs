/*
 * Provides a generic confirmation dialog that takes the text, the button label and the button
 * color as parameters. It reports the user's choice back through the cascaded MudBlazor dialog
 * instance, either as an OK result or as a cancellation.
 */
using Microsoft.AspNetCore.Components;
using Blazored.LocalStorage;
using CaltaZa.Services;
using MudBlazor;
using System.Security.Cryptography;
using CaltaZa.DTO;
using Microsoft.Extensions.Localization;
using CaltaZa.Languages;

namespace CaltaZa.Components.Dialogs
{
    public partial class ConfirmDialog
    {
        [Inject] private IPreferenceService PreferenceService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] ApiService ApiService { get; set; }
        [Inject] DataService DataService { get; set; }
        [Inject] AuthService AuthService { get; set; }
        [Inject] LayoutService LayoutService { get; set; }
        [Inject] AppState State { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        [CascadingParameter] IMudDialogInstance MudDialog { get; set; }

        [Parameter] public string ContentText { get; set; } = "";
        [Parameter] public string ButtonText { get; set; } = "OK";
        [Parameter] public Color Color { get; set; }

        /// <summary>
        /// Submit closes with Ok(true), so the caller sees a result that was not canceled and
        /// carries true as its data. Cancel produces a canceled result instead.
        /// </summary>
        void Submit() => MudDialog.Close(DialogResult.Ok(true));
        void Cancel() => MudDialog.Cancel();
    }

}
