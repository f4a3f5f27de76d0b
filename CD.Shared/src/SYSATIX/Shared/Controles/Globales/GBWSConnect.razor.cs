/*
 * Keeps a thread-safe queue of log events for display, and Actualizar lets code on any thread ask
 * the component to re-render through InvokeAsync.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;

namespace SYSATIX.Shared.Controles.Globales;

public partial class GBWSConnect
{
    [Inject] private IPrincipal principal { get; set; }
    [Parameter] public bool Visualizar { get; set; } = false;
    public ConcurrentQueue<HLogEvento> LogConnect { get; set; } = new();
    public void Actualizar()
    {
        InvokeAsync(() => StateHasChanged());
    }
}
