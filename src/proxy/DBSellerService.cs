namespace proxy {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
        [DebuggerStepThroughAttribute()]
        [DesignerCategoryAttribute("code")]
        [WebServiceBindingAttribute(Name="DBSellerBinding", Namespace="https://nfe.sdolivramento.com.br/webservice/index/producao")]
        [GeneratedCodeAttribute("SharpDevelop", "4.4.1.9729-7196a277")]
    public class DBSellerService : SoapHttpClientProtocol {
        
        public DBSellerService() {
            this.Url = "https://nfe.sdolivramento.com.br/webservice/index/producao";
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string RecepcionarLoteRps(string xml) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRecepcionarLoteRps(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RecepcionarLoteRps", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndRecepcionarLoteRps(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string ConsultarSituacaoLoteRps(string xml) {
            object[] results = this.Invoke("ConsultarSituacaoLoteRps", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarSituacaoLoteRps(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarSituacaoLoteRps", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndConsultarSituacaoLoteRps(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string ConsultarNfsePorRps(string xml) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarNfsePorRps(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarNfsePorRps", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndConsultarNfsePorRps(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string ConsultarLoteRps(string xml) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarLoteRps(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarLoteRps", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndConsultarLoteRps(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string CancelarNfse(string xml) {
            object[] results = this.Invoke("CancelarNfse", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCancelarNfse(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CancelarNfse", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndCancelarNfse(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [SoapRpcMethodAttribute("", RequestNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", ResponseNamespace="https://nfe.sdolivramento.com.br/webservice/index/producao", Use=System.Web.Services.Description.SoapBindingUse.Literal)]
        
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public string ConsultarNfse(string xml) {
            object[] results = this.Invoke("ConsultarNfse", new object[] {
                        xml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarNfse(string xml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarNfse", new object[] {
                        xml}, callback, asyncState);
        }
        
        public string EndConsultarNfse(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
