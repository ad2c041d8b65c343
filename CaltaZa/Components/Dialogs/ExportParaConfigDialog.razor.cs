/*
 * Fetches every indicator listed in IndicatorGIDList from the server and packs them with the
 * template's name, type and parameters into a TemplateFile. It then encrypts that file's JSON with
 * the key the user typed and downloads the result. The dialog closes with the final file name. If
 * any indicator fails to load, an error is shown and nothing is written.
 */
using CaltaZa.DTO;
using CaltaZa.Languages;
using CaltaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public partial class ExportParaConfigDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private ApiService ApiService { get; set; } = null!;
    [Inject] private FileDownloadService FileDownloadService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Parameter] public string TemplateName { get; set; } = "";
    [Parameter] public string TemplateType { get; set; } = "";
    [Parameter] public string TemplateItem { get; set; } = "";
    [Parameter] public List<string> IndicatorGIDList { get; set; } = new();

    private MudForm form = null!;
    private string _fileName = "";
    private string _key = "";
    private bool _busy;

    /// <summary>
    /// The suggested name is the template name plus ".tpf", e.g. "Grid A" becomes "Grid A.tpf"; the
    /// user may edit it.
    /// </summary>
    protected override void OnInitialized() => _fileName = TemplateName + ".tpf";

    private async Task Export()
    {
        // Without an encryption key nothing is written.
        await form.ValidateAsync();
        if (!form.IsValid) return;
        _busy = true;
        var indicators = new List<Indicator>();
        foreach (var gid in IndicatorGIDList)
        {
            var response = await ApiService.GetAsync<Indicator>("/api/IndicatorData", "GID=" + gid);
            // One failed or empty response stops the whole export, so a file never holds only part
            // of the indicators.
            if (!response.Success || response.Data == null)
            {
                Snackbar.Add(L["Failed_to_load_indicator_data_unable_to_export"], Severity.Error);
                _busy = false;
                return;
            }
            indicators.Add(response.Data);
        }
        var file = new TemplateFile
        {
            TemplateName = TemplateName,
            TemplateType = TemplateType,
            TemplatePara = TemplateItem,
            IndicatorList = JsonHelper.Serialize(indicators)
        };
        // ".tpf" is added unless the name already ends with it in any case: "a.TPF" stays as it
        // is, "a" becomes "a.tpf".
        var fileName = _fileName.EndsWith(".tpf", StringComparison.OrdinalIgnoreCase) ? _fileName : _fileName + ".tpf";
        // The file holds the Base64 text from AesEncrypt, so reading it back needs the same key
        // through AesDecrypt.
        var text = Utils.AesEncrypt(JsonHelper.Serialize(file), _key);
        await FileDownloadService.DownloadFileAsync(fileName, "application/octet-stream", System.Text.Encoding.UTF8.GetBytes(text));
        MudDialog.Close(DialogResult.Ok(fileName));
    }
}
