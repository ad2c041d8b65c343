global using Xunit;
global using CaltaZa.Services;
global using MudBlazor.Services;
global using Microsoft.Extensions.DependencyInjection;
global using Blazored.LocalStorage;
