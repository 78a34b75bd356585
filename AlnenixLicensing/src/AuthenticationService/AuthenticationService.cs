namespace Alnenix.Licensing.AuthenticationService
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AuthenticateRequest {
        
        [MessageBodyMemberAttribute(Name="Authenticate", Namespace="http://services.alnenix.com/", Order=0)]
        public Alnenix.Licensing.AuthenticationService.AuthenticateRequestBody Body;
        
        public AuthenticateRequest() {
        }
        
        public AuthenticateRequest(Alnenix.Licensing.AuthenticationService.AuthenticateRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [DataContractAttribute(Namespace="http://services.alnenix.com/")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AuthenticateRequestBody {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string authRequest;
        
        public AuthenticateRequestBody() {
        }
        
        public AuthenticateRequestBody(string authRequest) {
            this.authRequest = authRequest;
        }
    }
    
    [MessageContractAttribute(IsWrapped=false)]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AuthenticateResponse {
        
        [MessageBodyMemberAttribute(Name="AuthenticateResponse", Namespace="http://services.alnenix.com/", Order=0)]
        public Alnenix.Licensing.AuthenticationService.AuthenticateResponseBody Body;
        
        public AuthenticateResponse() {
        }
        
        public AuthenticateResponse(Alnenix.Licensing.AuthenticationService.AuthenticateResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [DataContractAttribute(Namespace="http://services.alnenix.com/")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class AuthenticateResponseBody {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string AuthenticateResult;
        
        public AuthenticateResponseBody() {
        }
        
        public AuthenticateResponseBody(string AuthenticateResult) {
            this.AuthenticateResult = AuthenticateResult;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AuthenticationServiceSoapClient : System.ServiceModel.ClientBase<Alnenix.Licensing.AuthenticationService.AuthenticationServiceSoap>, Alnenix.Licensing.AuthenticationService.AuthenticationServiceSoap {
        
        public AuthenticationServiceSoapClient() {
        }
        
        public AuthenticationServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AuthenticationServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthenticationServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthenticationServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        Alnenix.Licensing.AuthenticationService.AuthenticateResponse Alnenix.Licensing.AuthenticationService.AuthenticationServiceSoap.Authenticate(Alnenix.Licensing.AuthenticationService.AuthenticateRequest request) {
            return base.Channel.Authenticate(request);
        }
        
        public string Authenticate(string authRequest) {
            Alnenix.Licensing.AuthenticationService.AuthenticateRequest inValue = new Alnenix.Licensing.AuthenticationService.AuthenticateRequest();
            inValue.Body = new Alnenix.Licensing.AuthenticationService.AuthenticateRequestBody();
            inValue.Body.authRequest = authRequest;
            Alnenix.Licensing.AuthenticationService.AuthenticateResponse retVal = ((Alnenix.Licensing.AuthenticationService.AuthenticationServiceSoap)(this)).Authenticate(inValue);
            return retVal.Body.AuthenticateResult;
        }
    }
}
