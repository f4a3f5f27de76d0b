/*
 * Operation codes with explicit values; KeepAlive sits apart at 100, outside the 0–3 run.
 */
namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public enum Operaciones
    {
        HandShake = 0,
        ValidarGuid = 1,
        EnviarLogs = 2,
        ActualizarSeguridad = 3,
        KeepAlive = 100,
    }
}
