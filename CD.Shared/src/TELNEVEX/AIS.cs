#pragma warning disable

namespace TELNEVEX {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="TELNEVEX.AIS")]
    public interface AIS {
        
        // CODEGEN: Generating message contract since the operation EmpresaCrear is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/EmpresaCrear", ReplyAction="urn:AIS/EmpresaCrearResponse")]
        TELNEVEX.EmpresaCrearResponse EmpresaCrear(TELNEVEX.EmpresaCrearRequest request);
        
        // CODEGEN: Generating message contract since the operation EmpresaCrear is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/EmpresaCrear", ReplyAction="urn:AIS/EmpresaCrearResponse")]
        System.Threading.Tasks.Task<TELNEVEX.EmpresaCrearResponse> EmpresaCrearAsync(TELNEVEX.EmpresaCrearRequest request);
        
        // CODEGEN: Generating message contract since the operation EmpresaAbrir is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/EmpresaAbrir", ReplyAction="urn:AIS/EmpresaAbrirResponse")]
        TELNEVEX.EmpresaAbrirResponse EmpresaAbrir(TELNEVEX.EmpresaAbrirRequest request);
        
        // CODEGEN: Generating message contract since the operation EmpresaAbrir is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/EmpresaAbrir", ReplyAction="urn:AIS/EmpresaAbrirResponse")]
        System.Threading.Tasks.Task<TELNEVEX.EmpresaAbrirResponse> EmpresaAbrirAsync(TELNEVEX.EmpresaAbrirRequest request);
        
        // CODEGEN: Generating message contract since the operation LicenciasOpciones is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/LicenciasOpciones", ReplyAction="urn:AIS/LicenciasOpcionesResponse")]
        TELNEVEX.LicenciasOpcionesResponse LicenciasOpciones(TELNEVEX.LicenciasOpcionesRequest request);
        
        // CODEGEN: Generating message contract since the operation LicenciasOpciones is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="urn:AIS/LicenciasOpciones", ReplyAction="urn:AIS/LicenciasOpcionesResponse")]
        System.Threading.Tasks.Task<TELNEVEX.LicenciasOpcionesResponse> LicenciasOpcionesAsync(TELNEVEX.LicenciasOpcionesRequest request);
    }
}
