namespace SYSATIX.Shared.Clases.Tipos.Seguridad;

/// <summary>
/// Reports the new connection state, true when connected.
/// </summary>
public delegate void dConnected(bool conectado);
