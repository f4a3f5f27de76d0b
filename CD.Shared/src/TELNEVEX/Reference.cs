/*
 * Defines the SOAP client for the AIS service. It has three message-contract pairs (EmpresaCrear,
 * EmpresaAbrir, LicenciasOpciones) and AISClient, which forwards each call to the channel that
 * ClientBase creates. Every constructor taking an EndpointConfiguration gets both binding and
 * address from GetBindingForEndpoint and GetEndpointAddress. Those two methods know only
 * CustomBinding_AIS and throw InvalidOperationException for any other value. The address is read
 * from the CD_AIS_SVC environment variable, with a built-in fallback. The binding is
 * binary-encoded SOAP over HTTP or HTTPS, picked from that address's scheme.
 */
namespace TELNEVEX
{
    /// <summary>
    /// IsWrapped puts the body members inside an EmpresaCrear element with an empty namespace. The
    /// Order values fix token before datos on the wire, so changing them changes the message the
    /// service reads.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="EmpresaCrear", WrapperNamespace="", IsWrapped=true)]
    public class EmpresaCrearRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? datos;
        
        public EmpresaCrearRequest()
        {
        }
        
        public EmpresaCrearRequest(string? token, string? datos)
        {
            this.token = token;
            this.datos = datos;
        }
    }
    
    /// <summary>
    /// The reply is an EmpresaCrearResponse element holding one string, EmpresaCrearResult. This
    /// class does no further decoding; whatever format the string has is left to the caller.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="EmpresaCrearResponse", WrapperNamespace="", IsWrapped=true)]
    public class EmpresaCrearResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string EmpresaCrearResult;
        
        public EmpresaCrearResponse()
        {
        }
        
        public EmpresaCrearResponse(string EmpresaCrearResult)
        {
            this.EmpresaCrearResult = EmpresaCrearResult;
        }
    }
    
    /// <summary>
    /// Same layout as EmpresaCrearRequest, with token at Order 0 and datos at Order 1, but wrapped
    /// in an EmpresaAbrir element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="EmpresaAbrir", WrapperNamespace="", IsWrapped=true)]
    public class EmpresaAbrirRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? datos;
        
        public EmpresaAbrirRequest()
        {
        }
        
        public EmpresaAbrirRequest(string? token, string? datos)
        {
            this.token = token;
            this.datos = datos;
        }
    }
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="EmpresaAbrirResponse", WrapperNamespace="", IsWrapped=true)]
    public class EmpresaAbrirResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string EmpresaAbrirResult;
        
        public EmpresaAbrirResponse()
        {
        }
        
        public EmpresaAbrirResponse(string EmpresaAbrirResult)
        {
            this.EmpresaAbrirResult = EmpresaAbrirResult;
        }
    }
    
    /// <summary>
    /// Carries only the token, so the wrapped LicenciasOpciones element has a single child.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="LicenciasOpciones", WrapperNamespace="", IsWrapped=true)]
    public class LicenciasOpcionesRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        public LicenciasOpcionesRequest()
        {
        }
        
        public LicenciasOpcionesRequest(string? token)
        {
            this.token = token;
        }
    }
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="LicenciasOpcionesResponse", WrapperNamespace="", IsWrapped=true)]
    public class LicenciasOpcionesResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string LicenciasOpcionesResult;
        
        public LicenciasOpcionesResponse()
        {
        }
        
        public LicenciasOpcionesResponse(string LicenciasOpcionesResult)
        {
            this.LicenciasOpcionesResult = LicenciasOpcionesResult;
        }
    }

    /// <summary>
    /// Every service method here is a one-line forward to base.Channel. The synchronous and Async
    /// forms send the same request type and differ only in whether the caller blocks or gets a
    /// Task.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    public class AISClient : System.ServiceModel.ClientBase<TELNEVEX.AIS>, TELNEVEX.AIS
    {
        /// <summary>
        /// Uses CustomBinding_AIS for both binding and address. The environment variable is
        /// therefore read when the client is built, and a later change to it affects only clients
        /// created afterwards.
        /// </summary>
        public AISClient() : 
                base(AISClient.GetDefaultBinding(), AISClient.GetDefaultEndpointAddress())
        {
            this.Endpoint.Name = EndpointConfiguration.CustomBinding_AIS.ToString();
        }
        
        public AISClient(EndpointConfiguration endpointConfiguration) : 
                base(AISClient.GetBindingForEndpoint(endpointConfiguration), AISClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <summary>
        /// remoteAddress replaces the configured address, but the transport element is still chosen
        /// from the CD_AIS_SVC address. The two addresses therefore need the same scheme: for
        /// example, an https remoteAddress with an http variable keeps the plain HTTP transport.
        /// </summary>
        public AISClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(AISClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public AISClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(AISClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <summary>
        /// Binding and address are used as given, no environment variable is read, and the endpoint
        /// name is left as ClientBase sets it.
        /// </summary>
        public AISClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public TELNEVEX.EmpresaCrearResponse EmpresaCrear(TELNEVEX.EmpresaCrearRequest request)
        {
            return base.Channel.EmpresaCrear(request);
        }

        public System.Threading.Tasks.Task<TELNEVEX.EmpresaCrearResponse> EmpresaCrearAsync(TELNEVEX.EmpresaCrearRequest request)
        {
            return base.Channel.EmpresaCrearAsync(request);
        }

        public TELNEVEX.EmpresaAbrirResponse EmpresaAbrir(TELNEVEX.EmpresaAbrirRequest request)
        {
            return base.Channel.EmpresaAbrir(request);
        }

        public System.Threading.Tasks.Task<TELNEVEX.EmpresaAbrirResponse> EmpresaAbrirAsync(TELNEVEX.EmpresaAbrirRequest request)
        {
            return base.Channel.EmpresaAbrirAsync(request);
        }

        public TELNEVEX.LicenciasOpcionesResponse LicenciasOpciones(TELNEVEX.LicenciasOpcionesRequest request)
        {
            return base.Channel.LicenciasOpciones(request);
        }

        public System.Threading.Tasks.Task<TELNEVEX.LicenciasOpcionesResponse> LicenciasOpcionesAsync(TELNEVEX.LicenciasOpcionesRequest request)
        {
            return base.Channel.LicenciasOpcionesAsync(request);
        }
        
        /// <summary>
        /// Wraps the ICommunicationObject BeginOpen/EndOpen pair in a Task, so callers can await
        /// opening the channel on its own.
        /// </summary>
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CustomBinding_AIS))
            {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                // A CustomBinding lists its elements in stack order, so the encoder is added
                // before the transport, which must come last.
                result.Elements.Add(new System.ServiceModel.Channels.BinaryMessageEncodingBindingElement());
                // The transport follows the scheme of the configured address. An https scheme
                // selects HttpsTransportBindingElement; any other scheme gives the plain HTTP
                // element.
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = GetEndpointAddress(endpointConfiguration).Uri.Scheme == System.Uri.UriSchemeHttps ? new System.ServiceModel.Channels.HttpsTransportBindingElement() : new System.ServiceModel.Channels.HttpTransportBindingElement();
                // With AllowCookies set, the channel keeps cookies the service sets and sends them
                // back on later calls through the same client.
                httpBindingElement.AllowCookies = true;
                // Both limits are raised to int.MaxValue (2147483647), so large replies are not
                // rejected at WCF's default 65536-byte receive limit.
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            // The enum has a single member, so this line is reached only with a value cast from
            // some other integer.
            throw new System.InvalidOperationException(string.Format("No se pudo encontrar un punto de conexión con el nombre \"{0}\".", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CustomBinding_AIS))
            {
                // GetEndpointAddress reads the variable on every call. When it is unset or empty,
                // the address written here is used.
                return new System.ServiceModel.EndpointAddress(SYSATIX.Shared.StaticValues.Valor("CD_AIS_SVC", "https://w.sample-host.example/Servicios/AIS.svc"));
            }
            throw new System.InvalidOperationException(string.Format("No se pudo encontrar un punto de conexión con el nombre \"{0}\".", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding()
        {
            return AISClient.GetBindingForEndpoint(EndpointConfiguration.CustomBinding_AIS);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress()
        {
            return AISClient.GetEndpointAddress(EndpointConfiguration.CustomBinding_AIS);
        }
        
        public enum EndpointConfiguration
        {
            CustomBinding_AIS,
        }
    }
}
