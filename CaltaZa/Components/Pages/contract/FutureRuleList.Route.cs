using CaltaZa.DataProcess;
using CaltaZa.DTO;
using CaltaZa.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;

namespace CaltaZa.Components.Pages.contract
{
    [Route("/contract/futurerulelist")]
    public partial class FutureRuleList: ProtectedPageBase, IDisposable
    {
        
    }
}
