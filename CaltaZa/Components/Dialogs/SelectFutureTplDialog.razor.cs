/*
 * Code-behind for a MudBlazor dialog that lists future templates and hands back the one the user
 * picks. On initialization it fetches the list from the API into Elements, setting _loading around
 * the request. Choosing an entry closes the dialog with that template as its result.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaltaZa.Components.Dialogs
{
    public partial class SelectFutureTplDialog
    {
        /// <summary>
        /// Supplied by the dialog host that displays this component; both ways out of the dialog
        /// close through it.
        /// </summary>
        [CascadingParameter]
        MudBlazor.IMudDialogInstance MudDialog { get; set; }

        [Parameter]
        public string ActionName { get; set; } = "";

        [Inject]
        private ISnackbar snackbar { get; set; }

        [Inject]
        private IPreferenceService PreferenceService { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        [Inject]
        private ApiService ApiService { get; set; }

        [Inject]
        private DataService DataService { get; set; }

        [Inject]
        private AuthService AuthService { get; set; }

        [Inject]
        private LayoutService LayoutService { get; set; }

        [Inject]
        private AppState State { get; set; }

        [Inject]
        private ILocalStorageService LocalStorage { get; set; }

        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; }

        private bool _loading = false;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();

            await LoadTemplateList();
        }

        void CloseDialog()
        {
            // Closes with no template attached, so the caller receives no selection.
            MudDialog.Close();
        }

        private IEnumerable<FutureTemplate> Elements = new List<FutureTemplate>();

        private async Task LoadTemplateList()
        {
            _loading = true;
            var response = await ApiService.GetAsync<FutureTemplate[]>("/api/FutureTemplateList", "");
            if (response.Success)
            {
                // A successful response with no data still yields an empty sequence, so Elements
                // never becomes null.
                Elements = response.Data ?? Array.Empty<FutureTemplate>();
            }
            else
            {
                // On failure a localized error is shown and the list is reset to empty rather than
                // keeping earlier entries.
                snackbar.Add(L["Failed_to_load_data"], Severity.Error);
                Elements = new List<FutureTemplate>();
            }
            _loading = false;
            // Re-renders so the view reflects the new list and the cleared loading flag.
            StateHasChanged();
        }

        private async Task SelectTemplate(FutureTemplate template)
        {
            // The chosen template becomes the data of the dialog's OK result, which the caller
            // reads once the result completes.
            MudDialog.Close(DialogResult.Ok(template));
        }


    }


}
