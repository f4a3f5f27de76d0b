namespace SYSATIX;

using BlazorBootstrap;
using SYSATIX.Shared.Services;
using SYSATIX.Shared.Clases.Scoped;
using CD.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;


public static class MauiProgram
{
    static Microsoft.Maui.Hosting.MauiApp _mauiApp;

    public static Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
    {
        var builder = Microsoft.Maui.Hosting.MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureLifecycleEvents(events =>
            {
            })
            .ConfigureFonts(fonts =>
            {
                // The file name must match a font bundled with the app; XAML refers to it by the
                // alias.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });


        // Enregiste IFormFactor
        builder.Services.AddScoped<IFormFactor, FormFactor>();
        // Scoped lifetime: each service scope, such as the web view's, gets its own instance.
        builder.Services.AddScoped<IPrincipal, Principal>();
        builder.Services.AddScoped<IApi, ApiService>();
        builder.Services.AddBlazorBootstrap();

        // Adiciona componentes web Blazor a aplicação MAUI
        builder.Services.AddMauiBlazorWebView();

        // Kept in a static field so Window_Closed can reach the built service provider after
        // startup.
        _mauiApp = builder.Build();

        return _mauiApp;
    }

    // Metodo com código que deve ser usado instes da aplicação ser fechada
    private static void Window_Closed(object sender, object args)
    {
        // Fecha, grava informações e termina processos e ações
        IPrincipal pr = (IPrincipal)_mauiApp.Services.GetService(typeof(IPrincipal));
        pr.Flush();

        
    }
}
