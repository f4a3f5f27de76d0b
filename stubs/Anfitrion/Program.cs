// Stand-in for the MAUI host, which has no platform on this machine: it does the host's part and no
// more. It starts the program as MAUI would (MauiProgram.CreateMauiApp, App.CreateWindow), serves
// MainPage's BlazorWebView host page to a browser on 127.0.0.1 and mounts its root components at their
// selectors through Blazor Server, giving each browser session its own scope of the MauiApp's services.
// Mirrored from MAUI, since it cannot be driven here: the web view's script becomes Blazor Server's, the
// host page is read where the client's wwwroot is served (_content/SYSATIX/), stopping the host
// raises the window's Destroying, as closing the window does, and the App gets a handler whose
// "Terminate" command (Application.Quit) stops the host, as the platform's ends the program.
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using SYSATIX;
using SYSATIX.Shared.Services;

var maui = MauiProgram.CreateMauiApp();
var aplicacion = new App();
var ventana = (Window)((IApplication)aplicacion).CreateWindow(null!);
var vista = (BlazorWebView)((ContentPage)ventana.Page!).Content;
var raices = vista.RootComponents.ToList();

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseUrls($"http://127.0.0.1:{Environment.GetEnvironmentVariable("CD_HOST_PORT") ?? "5190"}");
builder.Services.AddServerSideBlazor(opciones =>
{
    for (int i = 0; i < raices.Count; i++)
        opciones.RootComponents.RegisterForJavaScript(raices[i].ComponentType!, $"raiz{i}");
});
builder.Services.AddScoped(_ => maui.Services.CreateScope());
builder.Services.AddScoped(sp => sp.GetRequiredService<IServiceScope>().ServiceProvider.GetRequiredService<IFormFactor>());
builder.Services.AddScoped(sp => sp.GetRequiredService<IServiceScope>().ServiceProvider.GetRequiredService<IPrincipal>());
builder.Services.AddScoped(sp => sp.GetRequiredService<IServiceScope>().ServiceProvider.GetRequiredService<IApi>());

var app = builder.Build();
app.UseStaticFiles();
app.MapBlazorHub();

string montar = string.Concat(raices.Select((r, i) => $"Blazor.rootComponents.add(document.querySelector('{r.Selector}'), 'raiz{i}', {{}});"));
string pagina;
using (var lector = new StreamReader(app.Environment.WebRootFileProvider.GetFileInfo("_content/SYSATIX/" + vista.HostPage!["wwwroot/".Length..]).CreateReadStream()))
    pagina = lector.ReadToEnd().Replace("<script src=\"_framework/blazor.webview.js\" autostart=\"false\"></script>",
        $"<script src=\"_framework/blazor.server.js\" autostart=\"false\"></script><script>Blazor.start().then(() => {{ {montar} }});</script>");
app.MapFallback(() => Results.Content(pagina, "text/html"));
app.Lifetime.ApplicationStopping.Register(() => ((IWindow)ventana).Destroying());
aplicacion.Handler = new Terminador(new CommandMapper<IApplication, IElementHandler> { ["Terminate"] = (h, a, arg) => app.Lifetime.StopApplication() });

app.Run();

class Terminador(CommandMapper comandos) : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, Terminador>(), comandos)
{
    protected override object CreatePlatformElement() => new();
}
