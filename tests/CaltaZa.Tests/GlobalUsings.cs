global using Xunit;
global using CaltaZa.Services;
global using MudBlazor.Services;
global using Microsoft.Extensions.DependencyInjection;
global using Blazored.LocalStorage;
global using static CaltaZa.Tests.TestApp;

// The app's services are singletons of one MauiProgram, as in the app: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
