/*
 * Holds a device's identity (ids, host name, OS), its session id and an encrypted credential.
 * Usuario starts as an empty string, not null.
 */
using System;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public class HDispositivo
    {
        public Guid Dispositivo { get; set; }
        public String Usuario { get; set; } = string.Empty;
        public String Hostname { get; set; }
        public string DeviceId { get; set; }
        public string OS { get; set; }
        public Guid IdSesion { get; set; }
        public string CredencialEncriptada { get; set; }
    }
}
