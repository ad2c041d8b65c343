/*
 * Holds the fields of the page routed at /spot/templatespotop: a spot template model, indicator
 * and fee solution lists, and an action name.
 */
using CaltaZa.DTO;
using CaltaZa.Helpers;
using CaltaZa.Services;
using CaltaZa.Shared.OpenPages;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CaltaZa.Components.Pages.spot
{
    [Route("/spot/templatespotop")]
    public partial class TemplateSpotOp : ProtectedPageBase
    {
        SpotTemplate model = new SpotTemplate();
        /// <summary>
        /// Both lists start empty, so code that enumerates them works before they are replaced.
        /// </summary>
        IEnumerable<Indicator> IndicatorList = new List<Indicator>();
        IEnumerable<FeeSolution> FeeSolutionList = new List<FeeSolution>();
        string ActionName = "";
        public TemplateSpotOp() { }
    }
}
