using System.Data;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using EvveTor;
using Newtonsoft.Json;
using SYSATIX.Shared.Clases.Herramientas;
using TELNEVEX;

namespace Servidor;

/// <summary>Global.svc y AIS.svc: SOAP binario sobre HTTP, con token, datos y resultados cifrados con la sesión.</summary>
public partial class ServidorLocal
{
    private readonly MessageEncoder _encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
    private long _siguienteUID = 1000;

    private async Task Wcf(HttpContext ctx, string servicio)
    {
        var cuerpo = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(cuerpo);
        cuerpo.Position = 0;
        var peticion = _encoder.ReadMessage(cuerpo, int.MaxValue, ctx.Request.ContentType);
        string accion = peticion.Headers.Action;
        Message respuesta;
        try
        {
            object resultado = Operar(accion[(accion.LastIndexOf('/') + 1)..], peticion, accion);
            respuesta = TypedMessageConverter.Create(resultado.GetType(), accion + "Response").ToMessage(resultado, _encoder.MessageVersion);
        }
        catch (Exception ex)
        {
            Consola.WriteLine($"{servicio}: {accion} rechazado: {ex.Message}");
            respuesta = Message.CreateMessage(_encoder.MessageVersion, new FaultCode("Sender"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            ctx.Response.StatusCode = 500;
        }
        var salida = new MemoryStream();
        _encoder.WriteMessage(respuesta, salida);
        ctx.Response.ContentType = _encoder.ContentType;
        await ctx.Response.Body.WriteAsync(salida.ToArray());
    }

    private object Operar(string operacion, Message m, string accion) => operacion switch
    {
        "Login" => Login(Leer<LoginRequest>(m, accion)),
        "CrearUsuario" => CrearUsuario(Leer<CrearUsuarioRequest>(m, accion)),
        "OneTimePassGet" => OneTimePassGet(Leer<OneTimePassGetRequest>(m, accion)),
        "OneTimePassVerify" => OneTimePassVerify(Leer<OneTimePassVerifyRequest>(m, accion)),
        "UsuarioActivar" => UsuarioActivar(Leer<UsuarioActivarRequest>(m, accion)),
        "OneTimePassReset" => OneTimePassReset(Leer<OneTimePassResetRequest>(m, accion)),
        "ActualizarSHA256" => ActualizarSHA256(Leer<ActualizarSHA256Request>(m, accion)),
        "GetLicenses" => throw new Exception("El servidor de licencias rechazó la solicitud"),
        "EmpresaCrear" => EmpresaCrear(Leer<EmpresaCrearRequest>(m, accion)),
        "EmpresaAbrir" => EmpresaAbrir(Leer<EmpresaAbrirRequest>(m, accion)),
        "LicenciasOpciones" => LicenciasOpciones(Leer<LicenciasOpcionesRequest>(m, accion)),
        _ => throw new Exception("Operación no disponible: " + operacion)
    };

    private static T Leer<T>(Message m, string accion) => (T)TypedMessageConverter.Create(typeof(T), accion).FromMessage(m);

    /// <summary>El token es "IdSesion|hora" cifrado con la llave de tokens.</summary>
    private Sesion SesionDe(string token)
    {
        var id = Guid.Parse(_token.DecriptarTexto(token).Split('|')[0]);
        return _sesiones.TryGetValue(id, out var sesion) ? sesion : throw new Exception("Sesión inválida");
    }

    /// <summary>Los datos llegan con la llave de sesión, o (usuario y contraseña) en RSA sobre la sesión comprimida.</summary>
    private Dictionary<string, string> Datos(Sesion sesion, string datos)
    {
        Dictionary<string, string> Leer(string json) => JsonConvert.DeserializeObject<Dictionary<string, string>>(json)!;
        try
        {
            return Leer(sesion.Llave.DecriptarTexto(datos));
        }
        catch (Exception)
        {
            return Leer(Encoding.UTF8.GetString(sesion.Llave.Decriptar(_rsa.Decrypt(Convert.FromBase64String(datos), RSAEncryptionPadding.Pkcs1), true)));
        }
    }

    private static string Resultado(Sesion sesion, object valor) => sesion.Llave.EncriptarTexto(valor as string ?? JsonConvert.SerializeObject(valor), true);

    private Cuenta CuentaDe(string email) => Cuentas.TryGetValue(email, out var cuenta) ? cuenta : throw new Exception("No existe una cuenta con ese correo electrónico");

    private Codigo CodigoValido(string token, string codigo, string? email = null) =>
        _codigos.TryGetValue(token, out var c) && c.Valor == codigo && (email == null || c.Email.Equals(email, StringComparison.OrdinalIgnoreCase)) ? c : null;

    /// <summary>La sesión queda con el usuario; la credencial guardada por el cliente sirve para entrar después.</summary>
    private string Credencial(Sesion sesion, Cuenta cuenta)
    {
        sesion.Usuario = cuenta.Email;
        _usuarios[sesion.Dispositivo] = cuenta.Email;
        string credencial = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        _credenciales[credencial] = cuenta.Email;
        var tabla = new DataTable("Usuario");
        tabla.Columns.Add("Nombre");
        tabla.Columns.Add("Apellidos");
        tabla.Columns.Add("Email");
        tabla.Columns.Add("UID", typeof(long));
        tabla.Columns.Add("Encriptado");
        tabla.Rows.Add(cuenta.Nombre, cuenta.Apellidos, cuenta.Email, cuenta.UID, credencial);
        var ds = new DataSet();
        ds.Tables.Add(tabla);
        Consola.WriteLine($"Sesión iniciada: {cuenta.Email}");
        return Resultado(sesion, ds);
    }

    private LoginResponse Login(LoginRequest r)
    {
        var sesion = SesionDe(r.token);
        var datos = Datos(sesion, r.data);
        if (datos.TryGetValue("credencialEncriptada", out var credencial))
        {
            return new(Credencial(sesion, CuentaDe(_credenciales.TryGetValue(credencial, out var email) ? email : throw new Exception("Credencial inválida"))));
        }
        if (!Cuentas.TryGetValue(datos["usuario"], out var cuenta) || !cuenta.Hash.Equals(datos["password"], StringComparison.OrdinalIgnoreCase))
            throw new Exception("Usuario y/o contraseña inválida");
        if (!cuenta.Verificada)
            throw new Exception("La cuenta necesita verificación, verifique su correo electrónico");
        return new(Credencial(sesion, cuenta));
    }

    private CrearUsuarioResponse CrearUsuario(CrearUsuarioRequest r)
    {
        var datos = Datos(SesionDe(r.token), r.datos);
        var cuenta = new Cuenta
        {
            UID = Interlocked.Increment(ref _siguienteUID),
            Nombre = datos["nombre"],
            Apellidos = $"{datos["ap"]} {datos["am"]}".Trim(),
            Email = datos["email"],
            Telefono = datos["telefono"],
            Hash = datos["password"],
            Encuesta = datos["encuesta"]
        };
        if (!Cuentas.TryAdd(cuenta.Email, cuenta))
            throw new Exception("Ya existe una cuenta con el correo electrónico " + cuenta.Email);
        Consola.WriteLine($"Cuenta creada sin verificar: {cuenta.Email}");
        return new(true);
    }

    private OneTimePassGetResponse OneTimePassGet(OneTimePassGetRequest r)
    {
        var sesion = SesionDe(r.token);
        var cuenta = CuentaDe(Datos(sesion, r.data)["email"]);
        return new(Resultado(sesion, NuevoCodigo(cuenta.Email)));
    }

    private OneTimePassVerifyResponse OneTimePassVerify(OneTimePassVerifyRequest r)
    {
        var datos = Datos(SesionDe(r.token), r.data);
        return new(CodigoValido(datos["token"], datos["codigo"], datos["email"]) != null);
    }

    private UsuarioActivarResponse UsuarioActivar(UsuarioActivarRequest r)
    {
        var datos = Datos(SesionDe(r.token), r.data);
        var codigo = CodigoValido(datos["token"], datos["codigo"]);
        if (codigo == null)
            return new(false);
        CuentaDe(codigo.Email).Verificada = true;
        _codigos.TryRemove(datos["token"], out _);
        return new(true);
    }

    private OneTimePassResetResponse OneTimePassReset(OneTimePassResetRequest r)
    {
        var sesion = SesionDe(r.token);
        var datos = Datos(sesion, r.data);
        var codigo = CodigoValido(datos["token"], datos["codigo"], datos["email"]) ?? throw new Exception("Código inválido");
        var cuenta = CuentaDe(codigo.Email);
        cuenta.Hash = datos["password"];
        cuenta.Verificada = true;
        _codigos.TryRemove(datos["token"], out _);
        return new(Credencial(sesion, cuenta));
    }

    private ActualizarSHA256Response ActualizarSHA256(ActualizarSHA256Request r)
    {
        var sesion = SesionDe(r.token);
        CuentaDe(sesion.Usuario ?? throw new Exception("Sesión sin usuario")).Hash = Datos(sesion, r.data)["password"];
        return new(true);
    }

    private static DataTable TablaEmpresa(Empresa empresa)
    {
        var tabla = new DataTable("Empresa");
        tabla.Columns.Add("Asignacion");
        tabla.Columns.Add("EmpresaNombre");
        tabla.Rows.Add(empresa.Asignacion, empresa.Nombre);
        return tabla;
    }

    private EmpresaCrearResponse EmpresaCrear(EmpresaCrearRequest r)
    {
        var sesion = SesionDe(r.token);
        var datos = Datos(sesion, r.datos);
        var empresa = new Empresa(datos["Asignacion"], datos["EmpresaNombre"], datos["PasswordMD5"]);
        if (!_empresas.TryAdd($"{sesion.Usuario ?? throw new Exception("Sesión sin usuario")}|{empresa.Asignacion}", empresa))
            throw new Exception("La empresa " + empresa.Asignacion + " ya existe");
        return new(Resultado(sesion, TablaEmpresa(empresa)));
    }

    private EmpresaAbrirResponse EmpresaAbrir(EmpresaAbrirRequest r)
    {
        var sesion = SesionDe(r.token);
        var datos = Datos(sesion, r.datos);
        if (!_empresas.TryGetValue($"{sesion.Usuario}|{datos["Asignacion"]}", out var empresa) || !empresa.Hash.Equals(datos["PasswordMD5"], StringComparison.OrdinalIgnoreCase))
            throw new Exception("Registro patronal o contraseña inválida");
        return new(Resultado(sesion, TablaEmpresa(empresa)));
    }

    private LicenciasOpcionesResponse LicenciasOpciones(LicenciasOpcionesRequest r) =>
        new(Resultado(SesionDe(r.token), _datos["licencias"]!.ToString()));
}
