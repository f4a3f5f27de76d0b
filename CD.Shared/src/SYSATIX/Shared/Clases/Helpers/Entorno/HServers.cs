namespace SYSATIX.Shared.Clases.Helpers.Entorno;

/// <summary>
/// Clase para almacenar las rutas a los servidores de servicios y WS, asi como las direcciones de los servidores de gRpc y API
/// </summary>
public record HServers
{
    /// <summary>
    /// Public fields, not properties. Probes reads the svc, gRPC and API entries and assumes they
    /// are set.
    /// </summary>
    public string? _wsServer;
    public string? _svcServer;
    public string? _gRPCServer;
    public string? _APIServer;

}
