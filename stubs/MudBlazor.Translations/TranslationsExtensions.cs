// Stand-in for the MudBlazor.Translations package, which is not served here: only the member the
// app calls. It adds no translations, so MudBlazor's own English texts stay.
using Microsoft.Extensions.DependencyInjection;

namespace MudBlazor.Translations
{
    public static class TranslationsExtensions
    {
        public static IServiceCollection AddMudTranslations(this IServiceCollection services) => services;
    }
}
