// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui, which no registry here serves: the
// BlazorWebView that MainPage.xaml declares (HostPage and RootComponents) and AddMauiBlazorWebView().
// It shows nothing itself; the host stand-in (stubs/Anfitrion) reads HostPage and RootComponents and
// mounts the components in a browser.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string? HostPage { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new();
    }

    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// The real one registers the web view's Blazor services; here no web view runs, and the host
        /// stand-in gives the components Blazor Server's services, so nothing is registered.
        /// </summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services;
    }
}
