/*
 * Fetches the spot template list from the API when the dialog starts and lets the user pick one,
 * closing with that template as the result. While fetching it sets a loading flag; on failure it
 * shows an error snackbar and uses an empty list.
 */
using CaltaZa.DTO;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Dialogs
{
    public partial class SelectSpotTplDialog 
    {
        [Parameter] public string ActionName { get; set; } = "";
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        IEnumerable<SpotTemplate> Elements = new List<SpotTemplate>();
        bool _loading = false;
        protected override async Task OnInitializedAsync()
        {
            base.OnInitialized();

            await LoadTemplateList();
        }

        private void CloseDialog()
        {
            MudDialog.Close();
        }

        private async Task LoadTemplateList()
        {
            _loading = true;
            ApiResponse<SpotTemplate[]> res = await ApiService.GetAsync<SpotTemplate[]>("/api/SpotTemplateList", "");
            if (res.Success)
            {
                // A successful response with null data becomes an empty array, so Elements is
                // never null.
                Elements = res.Data ?? [];
            }
            else
            {
                snackbar.Add(L["Failed_to_load_data"], Severity.Error);
                Elements = new List<SpotTemplate>();
            }
            _loading = false;
            // Forces a re-render so the cleared loading flag and new list show.
            StateHasChanged();
        }

        async Task SelectTemplate(SpotTemplate template)
        {
            // Returns the chosen template as an Ok result, unlike CloseDialog, which closes
            // without data.
            MudDialog.Close(DialogResult.Ok(template));
        }
    }
}
