// Stand-in for the MudBlazor.Markdown package, which is not served here: only the members the app
// calls. MudMarkdown hands its markdown to Markdig and shows the HTML that Markdig makes.
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace MudBlazor
{
    public class MudMarkdown : ComponentBase
    {
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

        [Parameter] public string? Value { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mud-markdown-body");
            builder.AddMarkupContent(2, Markdown.ToHtml(Value ?? "", Pipeline));
            builder.CloseElement();
        }
    }

    public static class MudMarkdownServiceCollectionExtensions
    {
        public static IServiceCollection AddMudMarkdownServices(this IServiceCollection services) => services;
    }
}
