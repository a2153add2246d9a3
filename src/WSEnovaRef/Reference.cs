#pragma warning disable 1591

namespace SelroTro.MotoDB.WSEnovaRef {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WSEnovaSoap", Namespace="http://selrotro.pl/")]
    public class WSEnova : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ReturnContractorOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnWzOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnPzOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnZdOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnRwOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnPlusROperationCompleted;
        
        private System.Threading.SendOrPostCallback ReturnMinROperationCompleted;
        
        private System.Threading.SendOrPostCallback TestPathOfertaOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public WSEnova() {
            this.Url = global::SelroTro.MotoDB.Properties.Settings.Default.MotoDB_WSEnovaRef_WSEnova;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event ReturnContractorCompletedEventHandler ReturnContractorCompleted;
        
        /// <remarks/>
        public event ReturnWzCompletedEventHandler ReturnWzCompleted;
        
        /// <remarks/>
        public event ReturnPzCompletedEventHandler ReturnPzCompleted;
        
        /// <remarks/>
        public event ReturnZdCompletedEventHandler ReturnZdCompleted;
        
        /// <remarks/>
        public event ReturnRwCompletedEventHandler ReturnRwCompleted;
        
        /// <remarks/>
        public event ReturnPlusRCompletedEventHandler ReturnPlusRCompleted;
        
        /// <remarks/>
        public event ReturnMinRCompletedEventHandler ReturnMinRCompleted;
        
        /// <remarks/>
        public event TestPathOfertaCompletedEventHandler TestPathOfertaCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnContractor", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnContractor(string fiks) {
            this.Invoke("ReturnContractor", new object[] {
                        fiks});
        }
        
        /// <remarks/>
        public void ReturnContractorAsync(string fiks) {
            this.ReturnContractorAsync(fiks, null);
        }
        
        /// <remarks/>
        public void ReturnContractorAsync(string fiks, object userState) {
            if ((this.ReturnContractorOperationCompleted == null)) {
                this.ReturnContractorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnContractorOperationCompleted);
            }
            this.InvokeAsync("ReturnContractor", new object[] {
                        fiks}, this.ReturnContractorOperationCompleted, userState);
        }
        
        private void OnReturnContractorOperationCompleted(object arg) {
            if ((this.ReturnContractorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnContractorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnWz", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnWz(int docId) {
            this.Invoke("ReturnWz", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnWzAsync(int docId) {
            this.ReturnWzAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnWzAsync(int docId, object userState) {
            if ((this.ReturnWzOperationCompleted == null)) {
                this.ReturnWzOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnWzOperationCompleted);
            }
            this.InvokeAsync("ReturnWz", new object[] {
                        docId}, this.ReturnWzOperationCompleted, userState);
        }
        
        private void OnReturnWzOperationCompleted(object arg) {
            if ((this.ReturnWzCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnWzCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnPz", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnPz(int docId) {
            this.Invoke("ReturnPz", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnPzAsync(int docId) {
            this.ReturnPzAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnPzAsync(int docId, object userState) {
            if ((this.ReturnPzOperationCompleted == null)) {
                this.ReturnPzOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnPzOperationCompleted);
            }
            this.InvokeAsync("ReturnPz", new object[] {
                        docId}, this.ReturnPzOperationCompleted, userState);
        }
        
        private void OnReturnPzOperationCompleted(object arg) {
            if ((this.ReturnPzCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnPzCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnZd", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnZd(int docId) {
            this.Invoke("ReturnZd", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnZdAsync(int docId) {
            this.ReturnZdAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnZdAsync(int docId, object userState) {
            if ((this.ReturnZdOperationCompleted == null)) {
                this.ReturnZdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnZdOperationCompleted);
            }
            this.InvokeAsync("ReturnZd", new object[] {
                        docId}, this.ReturnZdOperationCompleted, userState);
        }
        
        private void OnReturnZdOperationCompleted(object arg) {
            if ((this.ReturnZdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnZdCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnRw", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnRw(int docId) {
            this.Invoke("ReturnRw", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnRwAsync(int docId) {
            this.ReturnRwAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnRwAsync(int docId, object userState) {
            if ((this.ReturnRwOperationCompleted == null)) {
                this.ReturnRwOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnRwOperationCompleted);
            }
            this.InvokeAsync("ReturnRw", new object[] {
                        docId}, this.ReturnRwOperationCompleted, userState);
        }
        
        private void OnReturnRwOperationCompleted(object arg) {
            if ((this.ReturnRwCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnRwCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnPlusR", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnPlusR(int docId) {
            this.Invoke("ReturnPlusR", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnPlusRAsync(int docId) {
            this.ReturnPlusRAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnPlusRAsync(int docId, object userState) {
            if ((this.ReturnPlusROperationCompleted == null)) {
                this.ReturnPlusROperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnPlusROperationCompleted);
            }
            this.InvokeAsync("ReturnPlusR", new object[] {
                        docId}, this.ReturnPlusROperationCompleted, userState);
        }
        
        private void OnReturnPlusROperationCompleted(object arg) {
            if ((this.ReturnPlusRCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnPlusRCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/ReturnMinR", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReturnMinR(int docId) {
            this.Invoke("ReturnMinR", new object[] {
                        docId});
        }
        
        /// <remarks/>
        public void ReturnMinRAsync(int docId) {
            this.ReturnMinRAsync(docId, null);
        }
        
        /// <remarks/>
        public void ReturnMinRAsync(int docId, object userState) {
            if ((this.ReturnMinROperationCompleted == null)) {
                this.ReturnMinROperationCompleted = new System.Threading.SendOrPostCallback(this.OnReturnMinROperationCompleted);
            }
            this.InvokeAsync("ReturnMinR", new object[] {
                        docId}, this.ReturnMinROperationCompleted, userState);
        }
        
        private void OnReturnMinROperationCompleted(object arg) {
            if ((this.ReturnMinRCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReturnMinRCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://selrotro.pl/TestPathOferta", RequestNamespace="http://selrotro.pl/", ResponseNamespace="http://selrotro.pl/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string TestPathOferta() {
            object[] results = this.Invoke("TestPathOferta", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void TestPathOfertaAsync() {
            this.TestPathOfertaAsync(null);
        }
        
        /// <remarks/>
        public void TestPathOfertaAsync(object userState) {
            if ((this.TestPathOfertaOperationCompleted == null)) {
                this.TestPathOfertaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestPathOfertaOperationCompleted);
            }
            this.InvokeAsync("TestPathOferta", new object[0], this.TestPathOfertaOperationCompleted, userState);
        }
        
        private void OnTestPathOfertaOperationCompleted(object arg) {
            if ((this.TestPathOfertaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestPathOfertaCompleted(this, new TestPathOfertaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TestPathOfertaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal TestPathOfertaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
