/*
 * Defines the wire messages and the typed client for a remote service contract named Global, where
 * each operation takes one wrapped request and returns one wrapped response. A caller builds a
 * request object and passes it to the matching GlobalClient method. That method hands it unchanged
 * to the channel supplied by the ClientBase base class and returns whatever response the channel
 * decodes. Every request except GetCookieRequest carries two strings in a fixed order, and every
 * response carries one result field. The binding and address come from static helpers keyed on the
 * single EndpointConfiguration value, using binary encoding over HTTP or HTTPS depending on the
 * configured address's scheme.
 */
namespace EvveTor
{
    /// <summary>
    /// Wrapped message contract: the body is one element named by WrapperName, with the fields
    /// below as its children. Changing WrapperName, IsWrapped or either empty namespace changes the
    /// XML the service receives.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="GetLicenses", WrapperNamespace="", IsWrapped=true)]
    public class GetLicensesRequest
    {
        /// <summary>
        /// Order fixes the element sequence, with token first (0) and datos second (1). The field
        /// name is also the element name, so renaming a field changes the wire format.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? datos;
        
        /// <summary>
        /// The parameterless constructor leaves both fields null until they are assigned.
        /// </summary>
        public GetLicensesRequest()
        {
        }
        
        /// <summary>
        /// Stores both arguments exactly as given, with no null, empty or format checks.
        /// </summary>
        public GetLicensesRequest(string? token, string? datos)
        {
            this.token = token;
            this.datos = datos;
        }
    }
    
    /// <summary>
    /// Reply wrapper for GetLicenses: the GetLicensesResponse body element holds a single string
    /// result.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="GetLicensesResponse", WrapperNamespace="", IsWrapped=true)]
    public class GetLicensesResponse
    {
        /// <summary>
        /// Filled from the reply during deserialization; an instance built with the parameterless
        /// constructor holds null here.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string GetLicensesResult;
        
        public GetLicensesResponse()
        {
        }
        
        public GetLicensesResponse(string GetLicensesResult)
        {
            this.GetLicensesResult = GetLicensesResult;
        }
    }
    
    /// <summary>
    /// Same shape as GetLicensesRequest: token at Order 0 and datos at Order 1, each field name
    /// serving as its element name.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="CrearUsuario", WrapperNamespace="", IsWrapped=true)]
    public class CrearUsuarioRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? datos;
        
        public CrearUsuarioRequest()
        {
        }
        
        public CrearUsuarioRequest(string? token, string? datos)
        {
            this.token = token;
            this.datos = datos;
        }
    }
    
    /// <summary>
    /// The only reply content is a bool, so a default-constructed instance reads false.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="CrearUsuarioResponse", WrapperNamespace="", IsWrapped=true)]
    public class CrearUsuarioResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool CrearUsuarioResult;
        
        public CrearUsuarioResponse()
        {
        }
        
        public CrearUsuarioResponse(bool CrearUsuarioResult)
        {
            this.CrearUsuarioResult = CrearUsuarioResult;
        }
    }
    
    /// <summary>
    /// Unlike the two requests above, the second field here is named data, so its element on the
    /// wire is data rather than datos.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="Login", WrapperNamespace="", IsWrapped=true)]
    public class LoginRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public LoginRequest()
        {
        }
        
        public LoginRequest(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply for Login carrying a single string result. The parameterless constructor leaves it
    /// null.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="LoginResponse", WrapperNamespace="", IsWrapped=true)]
    public class LoginResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string LoginResult;
        
        public LoginResponse()
        {
        }
        
        public LoginResponse(string LoginResult)
        {
            this.LoginResult = LoginResult;
        }
    }
    
    /// <summary>
    /// Same token and data pair as LoginRequest, sent under the ActualizarSHA256 wrapper element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="ActualizarSHA256", WrapperNamespace="", IsWrapped=true)]
    public class ActualizarSHA256Request
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public ActualizarSHA256Request()
        {
        }
        
        public ActualizarSHA256Request(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply that carries only a bool result, defaulting to false when built with the parameterless
    /// constructor.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="ActualizarSHA256Response", WrapperNamespace="", IsWrapped=true)]
    public class ActualizarSHA256Response
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool ActualizarSHA256Result;
        
        public ActualizarSHA256Response()
        {
        }
        
        public ActualizarSHA256Response(bool ActualizarSHA256Result)
        {
            this.ActualizarSHA256Result = ActualizarSHA256Result;
        }
    }
    
    /// <summary>
    /// Request for OneTimePassGet using the token and data pair, in that order.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassGet", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassGetRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public OneTimePassGetRequest()
        {
        }
        
        public OneTimePassGetRequest(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply for OneTimePassGet carrying a single string result.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassGetResponse", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassGetResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string OneTimePassGetResult;
        
        public OneTimePassGetResponse()
        {
        }
        
        public OneTimePassGetResponse(string OneTimePassGetResult)
        {
            this.OneTimePassGetResult = OneTimePassGetResult;
        }
    }
    
    /// <summary>
    /// Request for OneTimePassReset, with the same two ordered string fields as
    /// OneTimePassGetRequest.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassReset", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassResetRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public OneTimePassResetRequest()
        {
        }
        
        public OneTimePassResetRequest(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply for OneTimePassReset; its result is a string, unlike the bool result of
    /// OneTimePassVerify.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassResetResponse", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassResetResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string OneTimePassResetResult;
        
        public OneTimePassResetResponse()
        {
        }
        
        public OneTimePassResetResponse(string OneTimePassResetResult)
        {
            this.OneTimePassResetResult = OneTimePassResetResult;
        }
    }
    
    /// <summary>
    /// Request for UsuarioActivar using token then data.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="UsuarioActivar", WrapperNamespace="", IsWrapped=true)]
    public class UsuarioActivarRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public UsuarioActivarRequest()
        {
        }
        
        public UsuarioActivarRequest(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply for UsuarioActivar whose only content is a bool.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="UsuarioActivarResponse", WrapperNamespace="", IsWrapped=true)]
    public class UsuarioActivarResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool UsuarioActivarResult;
        
        public UsuarioActivarResponse()
        {
        }
        
        public UsuarioActivarResponse(bool UsuarioActivarResult)
        {
            this.UsuarioActivarResult = UsuarioActivarResult;
        }
    }
    
    /// <summary>
    /// Request for OneTimePassVerify with the same token and data pair as the other OneTimePass
    /// requests.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassVerify", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassVerifyRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? token;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? data;
        
        public OneTimePassVerifyRequest()
        {
        }
        
        public OneTimePassVerifyRequest(string? token, string? data)
        {
            this.token = token;
            this.data = data;
        }
    }
    
    /// <summary>
    /// Reply for OneTimePassVerify carrying a single bool.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="OneTimePassVerifyResponse", WrapperNamespace="", IsWrapped=true)]
    public class OneTimePassVerifyResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool OneTimePassVerifyResult;
        
        public OneTimePassVerifyResponse()
        {
        }
        
        public OneTimePassVerifyResponse(bool OneTimePassVerifyResult)
        {
            this.OneTimePassVerifyResult = OneTimePassVerifyResult;
        }
    }
    
    /// <summary>
    /// The two ordered fields here are key then value, rather than token and data.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="SetCookie", WrapperNamespace="", IsWrapped=true)]
    public class SetCookieRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string? key;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string? value;
        
        public SetCookieRequest()
        {
        }
        
        public SetCookieRequest(string? key, string? value)
        {
            this.key = key;
            this.value = value;
        }
    }
    
    /// <summary>
    /// Reply for SetCookie carrying a single string result.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="SetCookieResponse", WrapperNamespace="", IsWrapped=true)]
    public class SetCookieResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string SetCookieResult;
        
        public SetCookieResponse()
        {
        }
        
        public SetCookieResponse(string SetCookieResult)
        {
            this.SetCookieResult = SetCookieResult;
        }
    }
    
    /// <summary>
    /// The only request with a single body field, and that field is a Guid rather than a string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="GetCookie", WrapperNamespace="", IsWrapped=true)]
    public class GetCookieRequest
    {
        /// <summary>
        /// Guid is a value type, so this field cannot be null and is always present in the body.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.Guid token;
        
        public GetCookieRequest()
        {
        }
        
        public GetCookieRequest(System.Guid token)
        {
            this.token = token;
        }
    }
    
    /// <summary>
    /// Reply for GetCookie carrying a single string result.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="GetCookieResponse", WrapperNamespace="", IsWrapped=true)]
    public class GetCookieResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string GetCookieResult;
        
        public GetCookieResponse()
        {
        }
        
        public GetCookieResponse(string GetCookieResult)
        {
            this.GetCookieResult = GetCookieResult;
        }
    }

    /// <summary>
    /// Typed client: ClientBase supplies the channel, the Endpoint and the open/close lifecycle.
    /// Implementing Global lets an instance be used wherever that interface is expected.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    public class GlobalClient : System.ServiceModel.ClientBase<EvveTor.Global>, EvveTor.Global
    {
        /// <summary>
        /// Uses the single configured binding and address, then sets Endpoint.Name to the enum
        /// member's name, CustomBinding_Global.
        /// </summary>
        public GlobalClient() : 
                base(GlobalClient.GetDefaultBinding(), GlobalClient.GetDefaultEndpointAddress())
        {
            this.Endpoint.Name = EndpointConfiguration.CustomBinding_Global.ToString();
        }
        
        /// <summary>
        /// Resolves both binding and address from the enum. A value other than CustomBinding_Global
        /// makes the helpers throw InvalidOperationException before the base constructor runs.
        /// </summary>
        public GlobalClient(EndpointConfiguration endpointConfiguration) : 
                base(GlobalClient.GetBindingForEndpoint(endpointConfiguration), GlobalClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <summary>
        /// Replaces only the address. The string must be an absolute URI, because the
        /// EndpointAddress constructor rejects anything else. The binding, including its choice of
        /// HTTP or HTTPS transport, is still built from the configured address's scheme.
        /// </summary>
        public GlobalClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(GlobalClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <summary>
        /// Same as the string overload, but takes an EndpointAddress that has already been built.
        /// </summary>
        public GlobalClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(GlobalClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <summary>
        /// The caller supplies both binding and address. Endpoint.Name is not set here because no
        /// enum value is given.
        /// </summary>
        public GlobalClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each operation method forwards the request to base.Channel as is. The first use of
        /// Channel creates the channel from the endpoint, and service faults or communication
        /// errors surface as exceptions from this call.
        /// </summary>
        public EvveTor.GetLicensesResponse GetLicenses(EvveTor.GetLicensesRequest request)
        {
            return base.Channel.GetLicenses(request);
        }

        /// <summary>
        /// Returns the channel's Task directly, with no await or continuation added here.
        /// </summary>
        public System.Threading.Tasks.Task<EvveTor.GetLicensesResponse> GetLicensesAsync(EvveTor.GetLicensesRequest request)
        {
            return base.Channel.GetLicensesAsync(request);
        }

        /// <summary>
        /// Synchronous call that blocks until the CrearUsuario reply arrives or the channel fails.
        /// </summary>
        public EvveTor.CrearUsuarioResponse CrearUsuario(EvveTor.CrearUsuarioRequest request)
        {
            return base.Channel.CrearUsuario(request);
        }

        public System.Threading.Tasks.Task<EvveTor.CrearUsuarioResponse> CrearUsuarioAsync(EvveTor.CrearUsuarioRequest request)
        {
            return base.Channel.CrearUsuarioAsync(request);
        }

        /// <summary>
        /// Login returns the reply object; callers read LoginResult from it.
        /// </summary>
        public EvveTor.LoginResponse Login(EvveTor.LoginRequest request)
        {
            return base.Channel.Login(request);
        }

        public System.Threading.Tasks.Task<EvveTor.LoginResponse> LoginAsync(EvveTor.LoginRequest request)
        {
            return base.Channel.LoginAsync(request);
        }

        /// <summary>
        /// ActualizarSHA256 returns its bool wrapped in a response object rather than a bare bool.
        /// </summary>
        public EvveTor.ActualizarSHA256Response ActualizarSHA256(EvveTor.ActualizarSHA256Request request)
        {
            return base.Channel.ActualizarSHA256(request);
        }

        public System.Threading.Tasks.Task<EvveTor.ActualizarSHA256Response> ActualizarSHA256Async(EvveTor.ActualizarSHA256Request request)
        {
            return base.Channel.ActualizarSHA256Async(request);
        }

        /// <summary>
        /// The OneTimePass operations follow the same forwarding pattern, each paired with an Async
        /// twin below it.
        /// </summary>
        public EvveTor.OneTimePassGetResponse OneTimePassGet(EvveTor.OneTimePassGetRequest request)
        {
            return base.Channel.OneTimePassGet(request);
        }

        public System.Threading.Tasks.Task<EvveTor.OneTimePassGetResponse> OneTimePassGetAsync(EvveTor.OneTimePassGetRequest request)
        {
            return base.Channel.OneTimePassGetAsync(request);
        }

        public EvveTor.OneTimePassResetResponse OneTimePassReset(EvveTor.OneTimePassResetRequest request)
        {
            return base.Channel.OneTimePassReset(request);
        }

        public System.Threading.Tasks.Task<EvveTor.OneTimePassResetResponse> OneTimePassResetAsync(EvveTor.OneTimePassResetRequest request)
        {
            return base.Channel.OneTimePassResetAsync(request);
        }

        public EvveTor.UsuarioActivarResponse UsuarioActivar(EvveTor.UsuarioActivarRequest request)
        {
            return base.Channel.UsuarioActivar(request);
        }

        public System.Threading.Tasks.Task<EvveTor.UsuarioActivarResponse> UsuarioActivarAsync(EvveTor.UsuarioActivarRequest request)
        {
            return base.Channel.UsuarioActivarAsync(request);
        }

        public EvveTor.OneTimePassVerifyResponse OneTimePassVerify(EvveTor.OneTimePassVerifyRequest request)
        {
            return base.Channel.OneTimePassVerify(request);
        }

        public System.Threading.Tasks.Task<EvveTor.OneTimePassVerifyResponse> OneTimePassVerifyAsync(EvveTor.OneTimePassVerifyRequest request)
        {
            return base.Channel.OneTimePassVerifyAsync(request);
        }

        /// <summary>
        /// SetCookie sends the key and value pair as a normal service operation through the same
        /// channel.
        /// </summary>
        public EvveTor.SetCookieResponse SetCookie(EvveTor.SetCookieRequest request)
        {
            return base.Channel.SetCookie(request);
        }

        public System.Threading.Tasks.Task<EvveTor.SetCookieResponse> SetCookieAsync(EvveTor.SetCookieRequest request)
        {
            return base.Channel.SetCookieAsync(request);
        }

        /// <summary>
        /// The only operation whose request carries a Guid rather than strings.
        /// </summary>
        public EvveTor.GetCookieResponse GetCookie(EvveTor.GetCookieRequest request)
        {
            return base.Channel.GetCookie(request);
        }

        public System.Threading.Tasks.Task<EvveTor.GetCookieResponse> GetCookieAsync(EvveTor.GetCookieRequest request)
        {
            return base.Channel.GetCookieAsync(request);
        }
        
        /// <summary>
        /// Opens the client without blocking. Calling it is optional, because ClientBase opens
        /// itself on the first operation call if it is not already open.
        /// </summary>
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            // Task.Factory.FromAsync turns the BeginOpen/EndOpen pair into a Task. The casts reach
            // the ICommunicationObject members, and a null callback and state are passed because
            // FromAsync completes the Task through EndOpen itself.
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        /// <summary>
        /// Builds the binding stack for a configuration: binary message encoding layered over an
        /// HTTP or HTTPS transport.
        /// </summary>
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            // Only one configuration exists. Any other value, such as (EndpointConfiguration)1,
            // falls through to the throw below.
            if ((endpointConfiguration == EndpointConfiguration.CustomBinding_Global))
            {
                // A CustomBinding starts empty, and its elements form the channel stack in the
                // order they are added.
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                // The encoder is added before the transport because a CustomBinding must end with
                // its transport element.
                result.Elements.Add(new System.ServiceModel.Channels.BinaryMessageEncodingBindingElement());
                // Picks the HTTPS transport when the configured address's scheme is https,
                // otherwise plain HTTP. This calls GetEndpointAddress, so the address lookup runs
                // again each time a binding is built.
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = GetEndpointAddress(endpointConfiguration).Uri.Scheme == System.Uri.UriSchemeHttps ? new System.ServiceModel.Channels.HttpsTransportBindingElement() : new System.ServiceModel.Channels.HttpTransportBindingElement();
                // Lets the transport keep cookies set by the service and send them back on later
                // calls through the same client.
                httpBindingElement.AllowCookies = true;
                // MaxBufferSize is int.MaxValue and MaxReceivedMessageSize is 2147483647, the same
                // number. In buffered transfer mode the two must be equal, and together they allow
                // messages up to about 2 GiB.
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                // Adding the transport last completes the stack: binary encoder first, transport
                // second.
                result.Elements.Add(httpBindingElement);
                return result;
            }
            // The Spanish message says no endpoint with the given name could be found, and the
            // enum value fills in {0}.
            throw new System.InvalidOperationException(string.Format("No se pudo encontrar un punto de conexión con el nombre \"{0}\".", endpointConfiguration));
        }
        
        /// <summary>
        /// Mirrors GetBindingForEndpoint: one known configuration, and any other value throws.
        /// </summary>
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CustomBinding_Global))
            {
                // The address string comes from StaticValues.Valor, called with the key
                // CD_GLOBAL_SVC and a second string argument. EndpointAddress throws if the
                // returned string is not an absolute URI.
                return new System.ServiceModel.EndpointAddress(SYSATIX.Shared.StaticValues.Valor("CD_GLOBAL_SVC", "https://w.sample-host.example/Servicios/Global.svc"));
            }
            throw new System.InvalidOperationException(string.Format("No se pudo encontrar un punto de conexión con el nombre \"{0}\".", endpointConfiguration));
        }
        
        /// <summary>
        /// Fixes the enum value so the parameterless constructor shares the same binding logic as
        /// the enum-based constructors.
        /// </summary>
        private static System.ServiceModel.Channels.Binding GetDefaultBinding()
        {
            return GlobalClient.GetBindingForEndpoint(EndpointConfiguration.CustomBinding_Global);
        }
        
        /// <summary>
        /// Address counterpart of GetDefaultBinding, used only by the parameterless constructor.
        /// </summary>
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress()
        {
            return GlobalClient.GetEndpointAddress(EndpointConfiguration.CustomBinding_Global);
        }
        
        /// <summary>
        /// Lists the known endpoint configurations. The constructors that take a member store its
        /// name in Endpoint.Name.
        /// </summary>
        public enum EndpointConfiguration
        {
            CustomBinding_Global,
        }
    }
}
