/*
 * Holds the client-side state of the AIS module and wraps its remote calls. The state covers the
 * open company, the current section, license data and the module's local working folders. Setting
 * the company or section logs the change through the Central instance passed to Init, and Init has
 * to run before anything that logs or calls a service, since these dereference _principal. Every
 * remote call follows one path: build a dictionary, encrypt it with Central.Encriptar, send it
 * with a GenerarToken token, decrypt the reply, deserialize the JSON, log, then invoke the success
 * delegate. On any exception the call logs a critical event and invokes the error delegate
 * instead. LicensesGet runs on the caller's thread, while the other calls run inside Task.Run, so
 * their delegates fire on a thread-pool thread.
 */
using System.Data;
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Interfaces;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Newtonsoft.Json;
using TELNEVEX;
using EvveTor;
using Webflow._8;

namespace SYSATIX.Shared.Clases.Scoped
{
	public class AIS : IApplication
    {
		public string _name 
			=> "AIS";
		/// <summary>
		/// Null until LicensesGet succeeds, which assigns it before invoking its success delegate.
		/// </summary>
		public DataSet? Licencias { get; set; }
        public IFormFactor _formFactorService;
        public Central? _principal;
        private HAsignacion? _empresaActiva = null;
		public HAsignacion? EmpresaActiva
		{
			get { return _empresaActiva; }
			// Only a non-null value is logged, keyed by its Asignacion, so clearing the company
			// leaves no log entry.
			set 
			{
				if (value != null)
					_principal.Log(value.Asignacion, HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "AIS", "Empresa abierta");
                _empresaActiva = value; 
			}
		}

        private Seccion _seccionActiva;
        public Seccion SeccionActiva 
        {
			get { return _seccionActiva; }
			// Logs the section name from ToString, tagged with the open company's Asignacion when
			// there is one. The value is stored after logging.
			set
			{
				if (EmpresaActiva != null)
					_principal.Log(EmpresaActiva.Asignacion, HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Navegacion", [value.ToString()]);
				else
					_principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Navegacion", [value.ToString()]);
				_seccionActiva = value;
			}
		}

        /// <summary>
        /// Keyed by PathsTipos and filled only on PC-capable form factors, so it stays empty
        /// elsewhere. Each value ends with a directory separator so file names can be appended
        /// directly.
        /// </summary>
        private Dictionary<PathsTipos, string> _paths = new();
		public AIS()
		{
			
		}

		/// <summary>
		/// Dictionary.Add throws on an existing key, so Init is expected once per instance.
		/// </summary>
		public async void Init(IFormFactor formFactor, Central principal)
		{
            _formFactorService = formFactor;
            _principal = principal;
			if (formFactor.IsPCCapable())
			{
                // Throws KeyNotFoundException unless Central already registered ClientDirectory.
                // For example, a client directory C:\Cli on Windows gives C:\Cli\AIS\lotes\ for
                // Lotes.
                var clientDir = principal._paths[IPrincipal.GlobalPaths.ClientDirectory];

                _paths.Add(PathsTipos.Lotes, $@"{Path.Combine(clientDir, "AIS", "lotes")}{Path.DirectorySeparatorChar}");
                _paths.Add(PathsTipos.Emisiones, $@"{Path.Combine(clientDir, "AIS", "Emisiones")}{Path.DirectorySeparatorChar}");
                _paths.Add(PathsTipos.Reportes, $@"{Path.Combine(clientDir, "AIS", "Reportes")}{Path.DirectorySeparatorChar}");

                foreach (var path in _paths.Values)
				{
					var pathInfo = new DirectoryInfo(path);
					// DirectoryInfo.Create also builds missing parents, so the AIS folder appears
					// on first run.
					if (!pathInfo.Exists)
						pathInfo.Create();
				}
                principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "AIS", "Inicializar paths");
            }
		}
		/// <summary>
		/// Helper para crear clientes WCF con configuración robusta.
		/// Aumenta el OperationTimeout del canal.
		/// </summary>
		public static GlobalClient CrearClienteGlobal(int timeoutSeconds = 120)
		{
			// Each caller disposes the client with using, so every call gets its own channel.
			var client = new GlobalClient();
			((System.ServiceModel.IContextChannel)client.InnerChannel).OperationTimeout = TimeSpan.FromSeconds(timeoutSeconds);
			return client;
		}
		/// <summary>
		/// Helper para crear clientes WCF con configuración robusta.
		/// Aumenta el OperationTimeout del canal.
		/// </summary>
		public static AISClient CrearClienteAIS(int timeoutSeconds = 120)
		{
			var client = new AISClient();
			((System.ServiceModel.IContextChannel)client.InnerChannel).OperationTimeout = TimeSpan.FromSeconds(timeoutSeconds);
			return client;
		}

		/// <summary>
		/// Synchronous, unlike the other calls: it blocks the caller until the reply or the
		/// timeout.
		/// </summary>
		public void LicensesGet(dVoidDataSet delegadoOk, dError delegadoError)
		{
			using var wsClient = CrearClienteGlobal();
			try
			{
				Dictionary<string, string> values = new() {
					{"ProductoId", "1" }
				};

				// Encriptar also adds a "dispositivo" entry to values before serializing.
				var _result = wsClient.GetLicenses(new(_principal.GenerarToken(), _principal.Encriptar(values, true)));
				string data = _principal.Decriptar(_result.GetLicensesResult);
				Licencias = SerializadorJSON.DeSerializar<DataSet>(data);
				_principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Detalle, "AIS", "Licencias get");
				delegadoOk(Licencias);
			}
			catch (Exception error)
			{
				_principal.Log(error, HLogEvento.EventosSeveridad.Critico, "AIS", "Licencias get");
				delegadoError(error);
			}
		}
		/// <summary>
		/// Returns at once. The result or error arrives later through the delegates.
		/// </summary>
		public void EmpresaCrear(string asignacion, string password, string empresaNombre, dVoidDataTable delegadoOk, dError delegadoError)
		{
			Task.Run(async () => {
				using var aisClient = CrearClienteAIS();
				try
				{
					var values = new Dictionary<string, string> {
						{"Asignacion", asignacion },
						{"EmpresaNombre", empresaNombre },
						{"PasswordMD5", Crypto.GenerarSHA256(password) },
					};
					var _result = aisClient.EmpresaCrear(new(_principal.GenerarToken(), _principal.Encriptar(values, true)));

					var _resultado = _principal.Decriptar(_result.EmpresaCrearResult);
					var _encabezado = SerializadorJSON.DeSerializar<DataTable>(_resultado);
					_principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Empresa crear");
					delegadoOk(_encabezado);


				}
				catch (Exception error)
				{
					_principal.Log(error, HLogEvento.EventosSeveridad.Critico, "AIS", "Empresa crear", [asignacion, empresaNombre]);
					delegadoError(error);
				}
			});

		}
		/// <summary>
		/// Chooses the hash EmpresaAbrir applies to the password.
		/// </summary>
		public enum EncType
		{
			MD5,
			SHA256
		}
		public void EmpresaAbrir(string asignacion, string password, dVoidDataTable delegadoOk, dError delegadoError, EncType enc = EncType.SHA256)
		{
			Task.Run(async () => {
				using var aisClient = CrearClienteAIS();
				try
				{
					var values = new Dictionary<string, string> {
						{"Asignacion", asignacion },
					};
					// MD5 is used only when requested explicitly. Either hash goes under the same
					// "PasswordMD5" key.
					var encPassword = enc == EncType.MD5 ? Crypto.GenerarMD5(password) : Crypto.GenerarSHA256(password);
					values.Add("PasswordMD5", encPassword);
					var resultStream = aisClient.EmpresaAbrir(new(_principal.GenerarToken(), _principal.Encriptar(values, true)));
					var resultado = _principal.Decriptar(resultStream.EmpresaAbrirResult);
					var _empresa = SerializadorJSON.DeSerializar<DataTable>(resultado);
                    _principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Empresa abrir");
                    delegadoOk(_empresa);
				}
				catch (Exception error)
				{
					_principal.Log(error, HLogEvento.EventosSeveridad.Critico, "AIS", "Empresa abrir", [asignacion]);
					delegadoError(error);
				}
			});
		}

		/// <summary>
		/// Sends only the token, with no encrypted payload.
		/// </summary>
		public void LicenciasOpciones(dVoidDataSet delegadoOk, dError delegadoError)
		{
			Task.Run(async () => {
				using var aisClient = CrearClienteAIS();
				try
				{
					var resultStream = aisClient.LicenciasOpciones(new(_principal.GenerarToken()));
					var resultado = _principal.Decriptar(resultStream.LicenciasOpcionesResult);
					var _empresa = SerializadorJSON.DeSerializar<DataSet>(resultado);
                    _principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Licenciamiento opciones get");
                    delegadoOk(_empresa);
				}
				catch (Exception error)
				{
					_principal.Log(error, HLogEvento.EventosSeveridad.Critico, "AIS", "Licenciamiento opciones get");
					delegadoError(error);
				}
			});
		}

		/// <summary>
		/// Uses a plain HTTP GET through IApi against _APIServer, with no token and no decryption,
		/// and deserializes the body as JSON directly.
		/// </summary>
		public void LicenciasOpciones(IApi api, dVoidDataSet delegadoOk, dError delegadoError)
		{
			Task.Run(async () => {
				try
				{
					var resultado = api.DataGet($"{_principal._servers._APIServer}api/licenciasopciones/ais");
					var _empresa = SerializadorJSON.DeSerializar<DataSet>(resultado);
					_principal.Log(HLogEvento.EventosTipo.Informacion, HLogEvento.EventosSeveridad.Hito, "AIS", "Licenciamiento opciones get");
					delegadoOk(_empresa);
				}
				catch (Exception error)
				{
					_principal.Log(error, HLogEvento.EventosSeveridad.Critico, "AIS", "Licenciamiento opciones get");
					delegadoError(error);
				}
			});
		}
        /// <summary>
        /// Each value is logged by name when SeccionActiva changes.
        /// </summary>
        public enum Seccion
        {
            Empresas,
            Resumen,
            Confronta,
            PresentarMovimientos,
            ReporteMovimientos,
            EMA,
            EBA,
            SIPARE,
            Reportes,
            Incapacidades,
            PrimaRiesgo,
            SBC,
            Configuracion
        }
        /// <summary>
        /// Keys of _paths, one per working folder created in Init.
        /// </summary>
        public enum PathsTipos
        {
            Lotes,
            Emisiones,
            Reportes
        }
    }
}
