/*
 * Connection callbacks: one reports a failure with an exception and a client message, the other
 * reports the connected state.
 */
using System;

namespace SYSATIX.Shared.Clases.Tipos.Seguridad
{
    public delegate void dConnectedFailed(Exception ex, string mensajeCliente);

    public delegate void dConnected(bool conectado);
}
