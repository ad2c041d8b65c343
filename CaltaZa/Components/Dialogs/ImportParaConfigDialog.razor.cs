using System.Security.Cryptography;
using System.Text.Json;
using CaltaZa.DTO;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace CaltaZa.Components.Dialogs;

public partial class ImportParaConfigDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Parameter] public string TemplateFileName { get; set; } = "";
    [Parameter] public string EncryptedTemplateString { get; set; } = "";

    private string _key = "";
    private string _error = "";
    // Set once Decrypt has read a whole TemplateFile; Import hands it back.
    private TemplateFile? _file;

    private void Decrypt()
    {
        _file = null;
        _error = "";
        string json;
        try
        {
            json = Utils.AesDecrypt(EncryptedTemplateString, _key);
            // A wrong key can pass the padding check; the text it gives is then no JSON.
            JsonDocument.Parse(json).Dispose();
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or CryptographicException or JsonException)
        {
            _error = L["Error_occurred_during_decryption"];
            return;
        }
        TemplateFile? file = null;
        try
        {
            file = JsonHelper.Deserialize<TemplateFile>(json);
        }
        catch (JsonException)
        {
        }
        if (file == null || string.IsNullOrEmpty(file.TemplateType) || string.IsNullOrEmpty(file.TemplatePara))
        {
            _error = L["Failed_to_parser_data"];
            return;
        }
        _file = file;
    }

    // The Import button stays disabled until Decrypt has set _file.
    private void Import() => MudDialog.Close(DialogResult.Ok(_file!));
}
