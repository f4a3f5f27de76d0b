#pragma warning disable

namespace EvveTor {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="EvveTor.Global")]
    public interface Global {
        
        // CODEGEN: Generating message contract since the operation GetLicenses is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/GetLicenses", ReplyAction="urn:Global/GetLicensesResponse")]
        EvveTor.GetLicensesResponse GetLicenses(EvveTor.GetLicensesRequest request);
        
        // CODEGEN: Generating message contract since the operation GetLicenses is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/GetLicenses", ReplyAction="urn:Global/GetLicensesResponse")]
        System.Threading.Tasks.Task<EvveTor.GetLicensesResponse> GetLicensesAsync(EvveTor.GetLicensesRequest request);
        
        // CODEGEN: Generating message contract since the operation CrearUsuario is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/CrearUsuario", ReplyAction="urn:Global/CrearUsuarioResponse")]
        EvveTor.CrearUsuarioResponse CrearUsuario(EvveTor.CrearUsuarioRequest request);
        
        // CODEGEN: Generating message contract since the operation CrearUsuario is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/CrearUsuario", ReplyAction="urn:Global/CrearUsuarioResponse")]
        System.Threading.Tasks.Task<EvveTor.CrearUsuarioResponse> CrearUsuarioAsync(EvveTor.CrearUsuarioRequest request);
        
        // CODEGEN: Generating message contract since the operation Login is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/Login", ReplyAction="urn:Global/LoginResponse")]
        EvveTor.LoginResponse Login(EvveTor.LoginRequest request);
        
        // CODEGEN: Generating message contract since the operation Login is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/Login", ReplyAction="urn:Global/LoginResponse")]
        System.Threading.Tasks.Task<EvveTor.LoginResponse> LoginAsync(EvveTor.LoginRequest request);
        
        // CODEGEN: Generating message contract since the operation ActualizarSHA256 is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/ActualizarSHA256", ReplyAction="urn:Global/ActualizarSHA256Response")]
        EvveTor.ActualizarSHA256Response ActualizarSHA256(EvveTor.ActualizarSHA256Request request);
        
        // CODEGEN: Generating message contract since the operation ActualizarSHA256 is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/ActualizarSHA256", ReplyAction="urn:Global/ActualizarSHA256Response")]
        System.Threading.Tasks.Task<EvveTor.ActualizarSHA256Response> ActualizarSHA256Async(EvveTor.ActualizarSHA256Request request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassGet is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassGet", ReplyAction="urn:Global/OneTimePassGetResponse")]
        EvveTor.OneTimePassGetResponse OneTimePassGet(EvveTor.OneTimePassGetRequest request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassGet is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassGet", ReplyAction="urn:Global/OneTimePassGetResponse")]
        System.Threading.Tasks.Task<EvveTor.OneTimePassGetResponse> OneTimePassGetAsync(EvveTor.OneTimePassGetRequest request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassReset is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassReset", ReplyAction="urn:Global/OneTimePassResetResponse")]
        EvveTor.OneTimePassResetResponse OneTimePassReset(EvveTor.OneTimePassResetRequest request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassReset is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassReset", ReplyAction="urn:Global/OneTimePassResetResponse")]
        System.Threading.Tasks.Task<EvveTor.OneTimePassResetResponse> OneTimePassResetAsync(EvveTor.OneTimePassResetRequest request);
        
        // CODEGEN: Generating message contract since the operation UsuarioActivar is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/UsuarioActivar", ReplyAction="urn:Global/UsuarioActivarResponse")]
        EvveTor.UsuarioActivarResponse UsuarioActivar(EvveTor.UsuarioActivarRequest request);
        
        // CODEGEN: Generating message contract since the operation UsuarioActivar is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/UsuarioActivar", ReplyAction="urn:Global/UsuarioActivarResponse")]
        System.Threading.Tasks.Task<EvveTor.UsuarioActivarResponse> UsuarioActivarAsync(EvveTor.UsuarioActivarRequest request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassVerify is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassVerify", ReplyAction="urn:Global/OneTimePassVerifyResponse")]
        EvveTor.OneTimePassVerifyResponse OneTimePassVerify(EvveTor.OneTimePassVerifyRequest request);
        
        // CODEGEN: Generating message contract since the operation OneTimePassVerify is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/OneTimePassVerify", ReplyAction="urn:Global/OneTimePassVerifyResponse")]
        System.Threading.Tasks.Task<EvveTor.OneTimePassVerifyResponse> OneTimePassVerifyAsync(EvveTor.OneTimePassVerifyRequest request);
        
        // CODEGEN: Generating message contract since the operation SetCookie is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/SetCookie", ReplyAction="urn:Global/SetCookieResponse")]
        EvveTor.SetCookieResponse SetCookie(EvveTor.SetCookieRequest request);
        
        // CODEGEN: Generating message contract since the operation SetCookie is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/SetCookie", ReplyAction="urn:Global/SetCookieResponse")]
        System.Threading.Tasks.Task<EvveTor.SetCookieResponse> SetCookieAsync(EvveTor.SetCookieRequest request);
        
        // CODEGEN: Generating message contract since the operation GetCookie is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/GetCookie", ReplyAction="urn:Global/GetCookieResponse")]
        EvveTor.GetCookieResponse GetCookie(EvveTor.GetCookieRequest request);
        
        // CODEGEN: Generating message contract since the operation GetCookie is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:Global/GetCookie", ReplyAction="urn:Global/GetCookieResponse")]
        System.Threading.Tasks.Task<EvveTor.GetCookieResponse> GetCookieAsync(EvveTor.GetCookieRequest request);
    }
}
