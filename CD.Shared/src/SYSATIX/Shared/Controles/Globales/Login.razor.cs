/*
 * Renders a Blazor sign-in panel whose content depends on three things: whether the host is
 * connected, the result of a background diagnostic probe, and a view state machine with Login,
 * CrearCuenta, RecuperarPassword and ActivarCuenta views. After the first render the probe results
 * are stored on principalUI and the panel rerenders, showing either the failure causes, a
 * connecting spinner or the current view. Sign-in first checks the inputs, then tries
 * ServiciosEntorno.Login with a SHA-256 hash of the password and falls back to an MD5 hash; after
 * a successful MD5 login it asks the server to update the stored hash to SHA-256. A
 * verification-needed error leads to a one-time code request and the ActivarCuenta view, whose
 * success returns to Login and signs in again. Rendering and the service callbacks share the
 * component's fields, and the callbacks rerender through InvokeAsync.
 */
using SYSATIX.Shared.Clases.Herramientas;
using SYSATIX.Shared.Clases.Scoped;
using SYSATIX.Shared.Clases.Tipos;
using SYSATIX.Shared.Services;
using Encuestas;
using Encuestas.Clases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Data;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Webflow._8;
using static SYSATIX.Shared.Clases.Helpers.Entorno.HLogEvento;

namespace SYSATIX.Shared.Controles.Globales
{
    /// <summary>
    /// Component built by hand with RenderTreeBuilder instead of Razor markup, so every element and
    /// attribute carries a fixed sequence number that must stay unique and stable across renders.
    /// </summary>
    public class Login : ComponentBase
    {
        [Inject] private IApi api { get; set; }
        [Inject] private IPrincipal principalUI { get; set; }
        [Inject] private IFormFactor formFactorService { get; set; }
        /// <summary>
        /// Set by the parent; while false the panel shows only the connecting overlay or the probe
        /// error, never the forms.
        /// </summary>
        [Parameter]
        public bool _conectado { get; set; } = false;
        /// <summary>
        /// Parent callback invoked after probes finish and after a successful login, so the host
        /// can react to the new state.
        /// </summary>
        [Parameter]
        public dGenerico _actualizarUI { get; set; }

        /// <summary>
        /// True from the start of a login attempt until success or a final failure; while true the
        /// spinner replaces the form.
        /// </summary>
        public bool _loggingin { get; set; } = false;
        /// <summary>
        /// Captured from the Ingresar button during render; ManejarEnter focuses it before
        /// submitting.
        /// </summary>
        private ElementReference botonLogin;
        public bool _loggedIn { get; set; } = false;
        public string _usuarioTxb { get; set; } = string.Empty;
        public string _passwordTxb { get; set; } = string.Empty;
        public string _strErrorLogin { get; set; } = string.Empty;
        /// <summary>
        /// One-time token returned by OneTimePassSolicitar; it is passed to the verification view
        /// and used again by ActivarCuenta.
        /// </summary>
        public string Token { get; set; } = string.Empty;
        /// <summary>
        /// Survey answers handed back by ENEncuesta through EnviarEncuesta and forwarded to the
        /// account creation component.
        /// </summary>
        public DataTable? DTEncuesta { get; set; }

        /// <summary>
        /// Survey loaded by Encuesta(); it stays null until the background fetch succeeds.
        /// </summary>
        private HEncuesta? OEncuesta { get; set; } = null;
        /// <summary>
        /// Reference to the rendered survey component, captured during render.
        /// </summary>
        public ENEncuesta _encuesta;
        /// <summary>
        /// Set when loading the survey fails, so account creation proceeds without it instead of
        /// showing the loading view forever.
        /// </summary>
        private bool EncuestaOverride { get; set; } = false;

        /// <summary>
        /// Current view; every view switch in this component goes through this setter so that
        /// entering CrearCuenta starts the survey load.
        /// </summary>
        public EstadoVisual Visual
        {
            get
            {
                return _visual;
            }
            set
            {
                // The survey is fetched only on the first entry into CrearCuenta; later entries
                // reuse the loaded OEncuesta.
                if (value == EstadoVisual.CrearCuenta && (OEncuesta == null))
                {
                    Encuesta();
                }
                _visual = value;
            }
        }
        private EstadoVisual _visual = EstadoVisual.Login;

        /// <summary>
        /// Views the panel can show once connected and not signing in.
        /// </summary>
        public enum EstadoVisual
        {
            Login,
            CrearCuenta,
            RecuperarPassword,
            ActivarCuenta,
        }

        /// <summary>
        /// Builds the outer window-container and main-card divs, the header for the Login view, and
        /// then either the status area or the content of the current view.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "window-container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "main-card ");
            if (Visual == EstadoVisual.Login)
            {
                builder.AddMarkupContent(4, "<header class=\"login-header fs-6 m-sm-1 \"><h1 class=\"fs-4\">Contador Digital</h1>\r\n                <div class=\"slogan\">Nos ocupamos de la tecnología, para que tu te ocupes de lo importante</div></header>");
            }

            // True only when probes have run and their final result is Error; before the probes
            // complete _pruebas is null, so this is false.
            bool pruebasConError = principalUI._pruebas != null && principalUI._pruebas.ResultadoFinal == Clases.Helpers.Entorno.HProbes.Resultado.Error;

            // Simplifies to not connected, or probes failed, or a login in progress. For example,
            // connected with probes still pending and _loggingin false goes to the view switch,
            // while connected with _loggingin true shows the spinner.
            if (!_conectado || (_conectado && pruebasConError) || (_conectado && _loggingin))
            {
                if (pruebasConError)
                {
                    builder.OpenElement(5, "div");
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "m-5");
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "alert alert-danger");
                    builder.AddAttribute(10, "role", "alert");
                    builder.OpenElement(11, "center");
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "row d-flex justify-content-center");
                    builder.AddMarkupContent(14, "<div class=\"col-2\"><img src=\"_content/CD.Shared/Imagenes/error.png\" class=\"m-3\" style=\"width:100%; min-width:40px\" alt=\"Error\"></div>\r\n                                        ");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "col-6");
                    // One paragraph per failure cause reported by the probes.
                    foreach (string causa in principalUI._pruebas.Causa)
                    {
                        builder.OpenElement(17, "p");
                        builder.AddAttribute(18, "class", "m-3 fs-5");
                        builder.AddContent(19, causa);
                        builder.CloseElement();
                    }
                    builder.OpenElement(20, "button");
                    builder.AddAttribute(21, "class", "btn btn-light");
                    // The only action offered on probe failure is closing the app through the form
                    // factor service.
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => formFactorService.Cerrar()));
                    builder.AddContent(23, "Cerrar");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(24, "<div class=\"d-flex justify-content-center\"><section id=\"GrConectando\" class=\"overlay-screen\"><img src=\"_content/CD.Shared/Imagenes/Logo-Simple.png\" class=\"rotating-logo\" alt=\"Cargando\">\r\n                        <div class=\"status-labels\"><p><span class=\"label-bold\">C O N E C T A N D O</span></p></div></section></div>");
                }
            }
            else
            {
                switch (Visual)
                {
                    case EstadoVisual.Login:
                        builder.OpenElement(25, "div");
                        builder.AddAttribute(26, "class", "top-0");
                        builder.OpenElement(27, "section");
                        builder.AddAttribute(28, "id", "Splash");
                        builder.AddAttribute(29, "class", "content-grid");
                        builder.AddMarkupContent(30, "<div class=\"d-flex justify-content-center\"><img src=\"_content/CD.Shared/Imagenes/LoginCD.png\" width=\"90\" alt=\"Login Icon\"></div>\r\n\r\n                                ");
                        builder.OpenElement(31, "div");
                        builder.AddAttribute(32, "class", "login-form");
                        builder.OpenElement(33, "button");
                        builder.AddAttribute(34, "class", "btn btn-dark m-3");
                        // Switching views through the property triggers the survey load when
                        // needed.
                        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Visual = EstadoVisual.CrearCuenta; }));
                        builder.AddMarkupContent(36, "Si no tienes cuenta regístrate aquí");
                        builder.CloseElement();
                        builder.AddMarkupContent(37, "\r\n\r\n                                    ");
                        builder.OpenElement(38, "div");
                        builder.AddAttribute(39, "class", "input-group");
                        builder.OpenElement(40, "input");
                        builder.AddAttribute(41, "type", "text");
                        builder.AddAttribute(42, "id", "TxtUsuario");
                        builder.AddAttribute(43, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ManejarEnter));
                        builder.AddAttribute(44, "placeholder", "Nombre de usuario ó correo electrónico");
                        builder.AddAttribute(45, "value", _usuarioTxb);
                        // Bound on change, not on each keystroke, so _usuarioTxb holds the last
                        // committed text.
                        builder.AddAttribute(46, "onchange", (Func<ChangeEventArgs, string>)((ChangeEventArgs e) => _usuarioTxb = e.Value.ToString()));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(47, "\r\n\r\n                                    ");
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "input-group");
                        builder.OpenElement(50, "input");
                        builder.AddAttribute(51, "type", "password");
                        builder.AddAttribute(52, "id", "TxtPassword");
                        builder.AddAttribute(53, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ManejarEnter));
                        builder.AddAttribute(54, "placeholder", "Contraseña");
                        builder.AddAttribute(55, "value", _passwordTxb);
                        builder.AddAttribute(56, "onchange", (Func<ChangeEventArgs, string>)((ChangeEventArgs e) => _passwordTxb = e.Value.ToString()));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(57, "\r\n\r\n                                    ");
                        builder.OpenElement(58, "a");
                        // RecuperarPassword receives _usuarioTxb as its Email parameter, so any
                        // typed user name is prefilled there.
                        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Visual = EstadoVisual.RecuperarPassword; }));
                        builder.AddAttribute(60, "class", "recovery-link");
                        builder.AddAttribute(61, "role", "button");
                        builder.AddAttribute(62, "style", "text-decoration:none !important");
                        builder.AddMarkupContent(63, "Si olvidaste tu contraseña, recupérala dando click aquí");
                        builder.CloseElement();
                        // The error area appears only when a validation, login or activation step
                        // has set a message.
                        if (_strErrorLogin != string.Empty)
                        {
                            builder.OpenElement(64, "div");
                            builder.AddAttribute(65, "class", "m-3 alert alert-danger ");
                            builder.AddContent(66, _strErrorLogin);
                            builder.CloseElement();
                        }
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "class", "button-group");
                        builder.OpenElement(69, "button");
                        builder.AddAttribute(70, "type", "button");
                        builder.AddAttribute(71, "class", "btn btn-danger");
                        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cerrar));
                        builder.AddContent(73, "Cancelar");
                        builder.CloseElement();
                        builder.AddMarkupContent(74, "\r\n                                        ");
                        builder.OpenElement(75, "button");
                        builder.AddAttribute(76, "type", "button");
                        builder.AddAttribute(77, "class", "btn btn-primary");
                        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IniciarSesion));
                        // Keeps botonLogin current on each render of the Login view.
                        builder.AddElementReferenceCapture(79, (ElementReference valor) => { botonLogin = valor; });
                        builder.AddContent(80, "Ingresar");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    case EstadoVisual.CrearCuenta:
                        // Shows a loading component while the survey fetch is still pending and
                        // has not failed.
                        if (OEncuesta == null && !EncuestaOverride)
                        {
                            builder.OpenComponent<GBLoading>(81);
                            builder.CloseComponent();
                            break;
                        }
                        // A loaded but unfinished survey is shown first; GBUsuarioCrear renders
                        // only after completion or after the load failed.
                        if (!EncuestaOverride && !OEncuesta.Completada)
                        {
                            builder.OpenComponent<ENEncuesta>(82);
                            builder.AddComponentParameter(83, "Encuesta", OEncuesta);
                            builder.AddComponentParameter(84, "DelegadoEnvio", new ENEncuesta.EnvioEncuesta(EnviarEncuesta));
                            builder.AddComponentReferenceCapture(85, (object valor) => { _encuesta = (ENEncuesta)valor; });
                            builder.CloseComponent();
                            break;
                        }
                        // Both Ok and Cancel return to the Login view.
                        builder.OpenComponent<GBUsuarioCrear>(86);
                        builder.AddComponentParameter(87, "DelegadoOk", new dGenerico(() =>
                        {
                            Visual = EstadoVisual.Login;
                            StateHasChanged();
                        }));
                        builder.AddComponentParameter(88, "DelegadoCancelar", new dGenerico(() =>
                        {
                            Visual = EstadoVisual.Login;
                            StateHasChanged();
                        }));
                        builder.AddComponentParameter(89, "DtEncuesta", DTEncuesta);
                        // The creation component can start account activation through the same
                        // path a failed login uses.
                        builder.AddComponentParameter(90, "DelegadoActivar", new d2String(SolicitarActivar));
                        // Lets the creation component hand off an existing email to password
                        // recovery.
                        builder.AddComponentParameter(91, "DelegadoRecuperar", new dString((string email) =>
                        {
                            _usuarioTxb = email;
                            Visual = EstadoVisual.RecuperarPassword;
                            StateHasChanged();
                        }));
                        builder.CloseComponent();
                        break;
                    case EstadoVisual.RecuperarPassword:
                        builder.OpenComponent<GBPasswordRecuperar>(92);
                        builder.AddComponentParameter(93, "Email", _usuarioTxb);
                        // After recovery, the returned email and new password are loaded into the
                        // fields and a sign-in is attempted right away.
                        builder.AddComponentParameter(94, "DelegadoOk", new d2String((string email, string pass) =>
                        {
                            _usuarioTxb = email;
                            _passwordTxb = pass;
                            Visual = EstadoVisual.Login;
                            StateHasChanged();
                            IniciarSesion();
                        }));
                        builder.AddComponentParameter(95, "DelegadoCancelar", new dGenerico(() =>
                        {
                            Visual = EstadoVisual.Login;
                            StateHasChanged();
                        }));
                        builder.CloseComponent();
                        break;
                    case EstadoVisual.ActivarCuenta:
                        builder.OpenComponent<GBCodigoVerificar>(96);
                        builder.AddComponentParameter(97, "Email", _usuarioTxb);
                        // Token comes from the latest OneTimePassSolicitar success.
                        builder.AddComponentParameter(98, "Token", Token);
                        builder.AddComponentParameter(99, "DelegadoValido", new d2String(ActivarCuenta));
                        builder.CloseComponent();
                        break;
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Left empty; all startup work happens in OnAfterRenderAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

        }
        /// <summary>
        /// Signs in with the encrypted credential stored on the device, and does nothing when there
        /// is no device or the credential is null or empty. Success goes through actualizarUILogin;
        /// failure clears _loggingin and logs the error.
        /// </summary>
        public void IniciarSesionCredencial()
        {
            if (principalUI._dispositivo != null && principalUI._dispositivo.CredencialEncriptada != null && principalUI._dispositivo.CredencialEncriptada != string.Empty)
            {
                _loggingin = true;
                principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Detalle, "Authentication", "Login credencial");
                ServiciosEntorno.Login((Central)principalUI, formFactorService, principalUI._dispositivo.CredencialEncriptada, actualizarUILogin, (Exception ex) =>
                {
                    _loggingin = false;
                    principalUI.Log(ex, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Critico, "Authentication", "Login credencial");
                    StateHasChanged();
                });

            }
        }
        /// <summary>
        /// Runs only once, after the first render, so the spinner is already visible while the
        /// probes run.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Prefills the user name from the device; this may be null when no device is
                // registered.
                _usuarioTxb = principalUI._dispositivo?.Usuario;

                // The diagnostics run off the render thread and the caller does not await them, so
                // the first render is not held up.
                Task.Run(async () =>
                {
                    principalUI._pruebas = await Clases.Diagnostico.Probes.Diagnostico(formFactorService, principalUI);
                    principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Hito, "Pruebas", "Resultado", new() { Newtonsoft.Json.JsonConvert.SerializeObject(principalUI._pruebas) });
                    // Rerenders on the renderer's context so the panel picks up _pruebas, then
                    // notifies the parent.
                    InvokeAsync(() =>
                    {
                        StateHasChanged();
                        _actualizarUI?.Invoke();
                    });
                });
            }

        }
        /// <summary>
        /// Shared success handler for every login path; it marks the user as logged in and clears
        /// _loggingin before rerendering and notifying the parent.
        /// </summary>
        public void actualizarUILogin()
        {
            principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Hito, "Authentication", "Login");
            _loggedIn = true;
            _loggingin = false;
            InvokeAsync(() =>
            {
                StateHasChanged();
                _actualizarUI?.Invoke();
            });
        }
        /// <summary>
        /// Verifies the code with the stored Token; on success returns to Login and queues a
        /// rerender and then a sign-in with the current credentials.
        /// </summary>
        public void ActivarCuenta(string email, string codigo)
        {
            _usuarioTxb = email;
            ServiciosEntorno.UsuarioActivar((Central)principalUI, formFactorService, Token, codigo, () =>
            {
                Visual = EstadoVisual.Login;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
                InvokeAsync(() =>
                {
                    IniciarSesion();
                });
            }, (Exception ex) =>
            {
                // The error is shown on the sign-in form, where it is rendered.
                Visual = EstadoVisual.Login;
                _strErrorLogin = ex.Message;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        /// <summary>
        /// Checks the inputs before calling the server. A user name shorter than five characters,
        /// for example "ana", is rejected with a message, and so is an empty password.
        /// </summary>
        public void IniciarSesion()
        {

            if (string.IsNullOrEmpty(_usuarioTxb) || _usuarioTxb.Length < 5)
            {
                _strErrorLogin = "Proporcione su usuario, generalmente es el correo electrónico con el que se registro";
                StateHasChanged();
                return;
            }
            if (_passwordTxb == string.Empty)
            {
                _strErrorLogin = "Proporcione su contraseña";
                StateHasChanged();
                return;
            }
            // Two log entries are written, one as navigation and one as information.
            principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Navegacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Detalle, "Authentication", "Login");
            principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Detalle, "Authentication", "Login");
            // Shows the spinner before the asynchronous login starts.
            _loggingin = true;
            StateHasChanged();
            LoginSHA256();
        }
        /// <summary>
        /// First login attempt, made with the SHA-256 hash; any other failure falls through to the
        /// MD5 attempt.
        /// </summary>
        private void LoginSHA256()
        {

            Task.Run(async () =>
            {
                ServiciosEntorno.Login((Central)principalUI, formFactorService, _usuarioTxb, Crypto.GenerarSHA256(_passwordTxb), actualizarUILogin, (Exception ex) =>
                {


                    // A verification-needed message is matched exactly. It clears _loggingin and
                    // starts activation instead of retrying with MD5.
                    if (ex.Message == "La cuenta necesita verificación, verifique su correo electrónico") { _loggingin = false; SolicitarActivar(_usuarioTxb, _passwordTxb); return; }
                    principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Detalle, "Authentication", "Login", ["Fallo SHA256 reintentar con MD5"]);
                    // Retry with the MD5 hash of the same password.
                    LoginMD5();
                });

            });
        }
        /// <summary>
        /// Second attempt, using the MD5 hash. Its failure is final for this sign-in unless the
        /// account needs verification.
        /// </summary>
        private void LoginMD5()
        {
            ServiciosEntorno.Login((Central)principalUI, formFactorService, _usuarioTxb, Crypto.GenerarMD5(_passwordTxb), () =>
            {
                // After an MD5 success, the server is asked to store the SHA-256 form, so the
                // first attempt can succeed next time.
                ActualizarSHA256();

                actualizarUILogin();
            }, (Exception ex) =>
            {
                // Every MD5 failure ends the attempt, so the spinner is cleared before the cause
                // is checked.
                _loggingin = false;

                // The same verification check as the SHA-256 path, so activation starts whichever
                // hash the server accepted.
                if (ex.Message == "La cuenta necesita verificación, verifique su correo electrónico") { SolicitarActivar(_usuarioTxb, _passwordTxb); return; }
                principalUI.Log(ex, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Critico, "Authentication", "Login");
                // A generic message is shown on the form; the detailed exception goes only to the
                // log.
                _strErrorLogin = "Usuario y/o contraseña inválida";
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        /// <summary>
        /// Stores the credentials so the post-activation sign-in can reuse them, then requests a
        /// one-time code. Success saves the token and switches to ActivarCuenta; failure shows the
        /// message on the current view.
        /// </summary>
        private void SolicitarActivar(string email, string password)
        {
            _usuarioTxb = email;
            _passwordTxb = password;
            ServiciosEntorno.OneTimePassSolicitar((Central)principalUI, formFactorService, _usuarioTxb, 1, (string token) =>
            {
                Token = token;
                Visual = EstadoVisual.ActivarCuenta;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });

            }, (Exception ex) =>
            {
                _strErrorLogin = ex.Message;
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        /// <summary>
        /// Sends the plain password field to the service; both the success and error callbacks are
        /// empty, so the result does not affect the UI.
        /// </summary>
        public void ActualizarSHA256()
        {
            ServiciosEntorno.ActualizarSHA256((Central)principalUI, formFactorService, _passwordTxb, () =>
            {

            }, (Exception ex) =>
            {

            });
        }
        /// <summary>
        /// Submits on the Enter key from either input. Other keys do nothing.
        /// </summary>
        public void ManejarEnter(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                // We trigger the button focus first because the focus
                // event stops the jumping caret issue
                botonLogin.FocusAsync();

                // We wait briefly so the user actually see the button appear clicked
                Task.Run(() =>
                {
                    // Waits off the render thread and then calls IniciarSesion through
                    // InvokeAsync, so it runs on the component's context.
                    Thread.Sleep(200);
                    InvokeAsync(() =>
                    {
                        IniciarSesion();
                    });
                });
            }
        }
        /// <summary>
        /// Callback from ENEncuesta; it keeps the answers for GBUsuarioCrear and rerenders the
        /// CrearCuenta view.
        /// </summary>
        public void EnviarEncuesta(DataTable dt)
        {
            DTEncuesta = dt;
            StateHasChanged();
        }
        /// <summary>
        /// Loads the survey in the background and rerenders whether or not it succeeded.
        /// </summary>
        public void Encuesta()
        {
            Task.Run(async () =>
            {
                try
                {
                    // The parameter is encrypted with EncriptarFijo and appended directly to the
                    // encuestas route of the API server.
                    var parameters = ((Central)principalUI).EncriptarFijo("1");
                    string endpoint = principalUI._servers._APIServer + "api/encuestas/" + parameters;
                    string jsonString = api.DataGet(endpoint);

                    // The JSON is deserialized to a DataSet and converted to the survey model; any
                    // exception on the way is caught below.
                    OEncuesta = HEncuesta.FromDataSet(SerializadorJSON.DeSerializar<DataSet>(jsonString));
                    principalUI.Log(Clases.Helpers.Entorno.HLogEvento.EventosTipo.Informacion, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Hito, "Encuestas", "Crear usuario", new() { "loaded" });


                }
                catch (Exception ex)
                {
                    principalUI.Log(ex, Clases.Helpers.Entorno.HLogEvento.EventosSeveridad.Hito, "Encuestas", "Crear usuario");
                    // On failure the survey is skipped and CrearCuenta goes straight to
                    // GBUsuarioCrear.
                    EncuestaOverride = true;
                }
                // The rerender runs after either branch, replacing the loading view.
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            });
        }
        /// <summary>
        /// Cancel on the login form closes the app through the form factor service, the same as the
        /// close button on the probe failure panel.
        /// </summary>
        private void Cerrar()
        {
            formFactorService.Cerrar();
        }
    }
}
