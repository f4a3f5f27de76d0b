/*
 * Runs the account operations against the remote EvveTor.GlobalClient: login by user and password
 * or by stored credential, password hash update, one-time-code request and verification, user
 * activation, password reset and user creation. Every method opens its own client with a 120 s
 * timeout, packs named values into a dictionary, encrypts it with principal.Encriptar and sends it
 * along with principal.GenerarToken(). Results go to the delegadoOk/delegadoError callbacks, and
 * exceptions are not rethrown. The login and reset flows pass the encrypted reply to
 * DecodificarCredencial, which sets principal._usuario and stores the authorization through
 * formFactor. All calls block the calling thread.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Tipos;
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Threading;
using Webflow._8;

namespace SYSATIX.Shared.Clases.Scoped
{
    public class ServiciosEntorno
    {

        /// <summary>
        /// OperationTimeout bounds each service call made on this client; past it the call throws,
        /// and the callers' catch blocks report that. Callers dispose the client through using.
        /// </summary>
        public static EvveTor.GlobalClient CrearCliente(int timeoutSeconds = 120)
        {
            var cliente = new EvveTor.GlobalClient();

            cliente.InnerChannel.OperationTimeout = TimeSpan.FromSeconds(timeoutSeconds);

            return cliente;
        }

        /// <summary>
        /// The order is fixed: decode and store the credential, save the user name, log, then
        /// signal success. Unlike every other request here, this one passes false as Encriptar's
        /// second argument.
        /// </summary>
        public static void Login(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string usuario, string password,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {

            using var cliente = CrearCliente(120); 
            var valores = new Dictionary<string, string>();

            valores.Add("usuario", usuario);
            valores.Add("password", password);
            try
            {
                DecodificarCredencial(cliente.Login(new EvveTor.LoginRequest(principal.GenerarToken(), principal.Encriptar(valores, false))).LoginResult, principal, formFactor);
                // Blocks the current thread for 400 ms between storing the authorization and
                // saving the user name.
                Thread.Sleep(400);
                formFactor.Save(SYSATIX.Shared.Services.IFormFactor.SaveTypes.User, usuario, true);
                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "Seguridad", "Login usuario");
                // delegadoOk runs inside the try, so an exception it throws is also logged and
                // passed to delegadoError.
                delegadoOk.Invoke();
            }
            catch (Exception ex)
            {
                // Only the user name goes into the log data, not the password.
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, modulo: "Seguridad", operacion: "Login usuario", datos: new List<string> { usuario });
                delegadoError.Invoke(ex);
            }
        }

        /// <summary>
        /// Overload that signs in again with a stored encrypted credential. It does not save a user
        /// name and does not pause, and it logs failures at Detalle rather than Critico severity.
        /// </summary>
        public static void Login(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string credencial,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("credencialEncriptada", credencial);
            try
            {
                DecodificarCredencial(cliente.Login(new EvveTor.LoginRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).LoginResult, principal, formFactor);

                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "Seguridad", "Login credencial");
                delegadoOk.Invoke();
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Detalle, "Seguridad", "Login credencial");
                delegadoError.Invoke(ex);
            }
        }

        /// <summary>
        /// Sends the Crypto.GenerarSHA256 value of the password, not the raw text. The service
        /// result is ignored, so only an exception counts as failure.
        /// </summary>
        public static void ActualizarSHA256(Central principal, SYSATIX.Shared.Services.IFormFactor formFactor,
            string password,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("password", Crypto.GenerarSHA256(password));
            try
            {
                cliente.ActualizarSHA256(new EvveTor.ActualizarSHA256Request(principal.GenerarToken(), principal.Encriptar(valores, true)));
                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Critico, "Seguridad", "Password", new List<string> { "Actualizado a SHA256" });

                delegadoOk.Invoke();
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "Password", new List<string> { "Error actualizar SHA256" });
                delegadoError.Invoke(ex);
            }
        }
        /// <summary>
        /// Any failure here propagates to the caller's catch. For example, an empty first table
        /// makes Rows[0] throw, and a UID cell that does not hold an Int64 makes the (long) cast
        /// throw InvalidCastException.
        /// </summary>
        private static void DecodificarCredencial(string credencialEncriptada, Central principal, SYSATIX.Shared.Services.IFormFactor formFactor)
        {

            var dtUsuario = SerializadorJSON.DeSerializar<DataSet>(principal.Decriptar(credencialEncriptada)).Tables[0];

            var usuario = new HUsuario()
            {
                Nombre = dtUsuario.Rows[0]["Nombre"].ToString(),
                Apellidos = dtUsuario.Rows[0]["Apellidos"].ToString(),
                UsuarioEmail = dtUsuario.Rows[0]["Email"].ToString(),
                UsuarioId = (long)dtUsuario.Rows[0]["UID"]
            };

            // The user is set before the authorization is saved. If Save throws,
            // principal._usuario keeps the new user even though the login is reported as failed.
            principal._usuario = usuario;
            formFactor.Save(SYSATIX.Shared.Services.IFormFactor.SaveTypes.Authorization, dtUsuario.Rows[0]["Encriptado"].ToString(), true);

            principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "Seguridad", "Credencial guardada");
        }

        /// <summary>
        /// The type is sent as its decimal string. The reply is decrypted before it reaches
        /// delegadoOk, and a decryption error goes to delegadoError.
        /// </summary>
        public static void OneTimePassSolicitar(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string email, int tipo,
            dString delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("email", email);
            valores.Add("tipo", tipo.ToString());
            try
            {
                var credencial = cliente.OneTimePassGet(new EvveTor.OneTimePassGetRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).OneTimePassGetResult;
                var token = principal.Decriptar(credencial);
                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Critico, modulo: "Seguridad", operacion: "OneTimePass solicitar", datos: [email]);
                delegadoOk.Invoke(token);
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass solicitar");
                delegadoError.Invoke(ex);
            }
        }

        public static void OneTimePassVerificar(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string email, string token, string codigo,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("email", email);
            valores.Add("token", token);
            valores.Add("codigo", codigo);
            try
            {
                var verificado = cliente.OneTimePassVerify(new EvveTor.OneTimePassVerifyRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).OneTimePassVerifyResult;
                // A false result is turned into an exception that is logged and passed to
                // delegadoError without being thrown, so it is logged once and not caught again
                // below.
                if(verificado)
                {
                    principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Critico, modulo: "Seguridad", operacion: "OneTimePass verificar", datos: [email]);
                    delegadoOk.Invoke();
                }
                else
                {
                    var ex = new Exception("Código inválido");
                    principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass verificar");
                    delegadoError.Invoke(ex);
                }
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass verificar");
                delegadoError.Invoke(ex);
            }
        }

        public static void UsuarioActivar(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string token, string codigo,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("token", token);
            valores.Add("codigo", codigo);
            try
            {
                // Same pattern as verification: true signals success, false builds an exception
                // and reports it directly.
                var verificado = cliente.UsuarioActivar(new EvveTor.UsuarioActivarRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).UsuarioActivarResult;
                if (verificado)
                {
                    principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass activar");
                    delegadoOk.Invoke();
                }
                else
                {
                    var ex = new Exception("Error al activar el usuario");
                    principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass activar");
                    delegadoError.Invoke(ex);
                }
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "OneTimePass activar");
                delegadoError.Invoke(ex);
            }
        }

        /// <summary>
        /// Hashes the new password and treats the reply as a login credential. A successful reset
        /// therefore also signs the user in and saves the email as the stored user name, with the
        /// same order and 400 ms pause as the password login.
        /// </summary>
        public static void OneTimePassReestablecer(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string email, string token, string password, string codigo,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("email", email);
            valores.Add("codigo", codigo);
            valores.Add("token", token);
            valores.Add("password", Crypto.GenerarSHA256(password));
            try
            {
                DecodificarCredencial(cliente.OneTimePassReset(new EvveTor.OneTimePassResetRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).OneTimePassResetResult, principal, formFactor);
                Thread.Sleep(400);
                formFactor.Save(SYSATIX.Shared.Services.IFormFactor.SaveTypes.User, email, true);
                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "Seguridad", "Login usuario OTP");
                delegadoOk.Invoke();
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "Login usuario OTP");
                delegadoError.Invoke(ex);
            }
        }

        public static void UsuarioCrear(
            Central principal,
            SYSATIX.Shared.Services.IFormFactor formFactor,
            string nombre, string ap, string am, string email, string telefono, string password,
            DataTable dtEncuesta,
            dGenerico delegadoOk,
            dError delegadoError
        )
        {
            using var cliente = CrearCliente(120);
            var valores = new Dictionary<string, string>();

            valores.Add("nombre", nombre);
            valores.Add("ap", ap);
            valores.Add("am", am);
            valores.Add("email", email);
            valores.Add("telefono", telefono);
            valores.Add("password", Crypto.GenerarSHA256(password));
            // The survey table travels as Json.NET text inside the encrypted dictionary.
            valores.Add("encuesta", SerializadorJSON.Serializar(dtEncuesta));
            try
            {
                var crearUsuario = cliente.CrearUsuario(new EvveTor.CrearUsuarioRequest(principal.GenerarToken(), principal.Encriptar(valores, true))).CrearUsuarioResult;

                // No success entry is logged here. A false result is thrown so that the catch
                // below logs it and calls delegadoError like any service error.
                if (crearUsuario)
                {
                    delegadoOk.Invoke();
                }
                else
                {
                    throw new Exception("No fue posible crear el usuario");
                }
            }
            catch (Exception ex)
            {
                principal.Log(ex, HLogEvento.EventosSeveridad.Critico, "Seguridad", "Login usuario OTP");
                delegadoError.Invoke(ex);
            }
        }
    }
}
