namespace Alnenix.Licensing.RegistrationService
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using Alnenix.Utilities;
    
    
    /// <summary>
    ///     SOAP client of the registration web service. Each call takes an encrypted request string. The address is the
    ///     appSettings value "RegistrationServiceUrl", by default the service beside AuthenticationService.asmx.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="RegistrationServiceSoap", Namespace="http://services.alnenix.com/")]
    public class RegistrationService : SoapHttpClientProtocol {
        
        public RegistrationService() {
            this.Url = ConfigurationUtils.GetAppSetting("RegistrationServiceUrl", "http://www.licensing-service.example/services/v2/licensing/RegistrationService.asmx");
        }
        
        [SoapDocumentMethodAttribute("http://services.alnenix.com/Register", RequestNamespace="http://services.alnenix.com/", ResponseNamespace="http://services.alnenix.com/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string Register(string request) {
            object[] results = this.Invoke("Register", new object[] {
                        request});
            return ((string)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://services.alnenix.com/RequestTrial", RequestNamespace="http://services.alnenix.com/", ResponseNamespace="http://services.alnenix.com/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RequestTrial(string request) {
            object[] results = this.Invoke("RequestTrial", new object[] {
                        request});
            return ((string)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://services.alnenix.com/Unregister", RequestNamespace="http://services.alnenix.com/", ResponseNamespace="http://services.alnenix.com/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void Unregister(string request) {
            this.Invoke("Unregister", new object[] {
                        request});
        }
    }
}
