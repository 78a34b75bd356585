namespace Alnenix.Licensing.AuthenticationService
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://services.alnenix.com/", ConfigurationName="AuthenticationService.AuthenticationServiceSoap")]
    public interface AuthenticationServiceSoap {
        
        [OperationContractAttribute(Action="http://services.alnenix.com/Authenticate", ReplyAction="*")]
        Alnenix.Licensing.AuthenticationService.AuthenticateResponse Authenticate(Alnenix.Licensing.AuthenticationService.AuthenticateRequest request);
    }
}
