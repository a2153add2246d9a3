namespace SelroTro.MotoDB.WSMotoKlientRef {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WSMotoKlientSoap", Namespace="http://parts-wholesale.example/")]
    public partial class WSMotoKlient : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyKOIPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyPBOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyWlasneOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenySerwerOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryFakturOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryFakturFlotaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryLZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryFKZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeLZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeFKZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryWZDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNumeryWZWszystkieOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeFakturyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeFakturyFlotaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeWZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPrzekierowanieOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPBOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPBNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryKOOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryKONrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryKOIPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryKOIPNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryMCOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryMCNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryGPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryGPNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPBGPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPBGPNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryMOOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryMONrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryWarIpNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailMCOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailMOOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryWlasneEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryWlasneEmailNrZamowieniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocDepozytyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocInformacjeKontrahentaOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZarejestrujPlanowaneZamowienieOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZarejestrujPlanowaneZamowienieMCOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZarejestrujPlanowaneZamowienieKOOperationCompleted;
        
        private System.Threading.SendOrPostCallback AutoryzacjaKlientOperationCompleted;
        
        private System.Threading.SendOrPostCallback PotwierdzZamowienieOperationCompleted;
        
        private System.Threading.SendOrPostCallback PotwierdzZamowienieIPOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStringOperationCompleted;
        
        private System.Threading.SendOrPostCallback AutoryzacjaKlientFiliaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZarejestrujWydrukDokumentuOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNoweFakturyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocDaneFakturyDostawcyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocPozycjeFakturyDostawcyOperationCompleted;
        
        private System.Threading.SendOrPostCallback PotwierdzenieOdbioruDokumentuOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocDaneArtykuluOperationCompleted;
        
        private System.Threading.SendOrPostCallback DajSlownikMarekOperationCompleted;
        
        private System.Threading.SendOrPostCallback DajSlownikGenerykowOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanyOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNaglowkiLZOperationCompleted;
        
        private System.Threading.SendOrPostCallback PobierzDaneLZOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZapiszPobranieDanychLZOperationCompleted;
        
        private System.Threading.SendOrPostCallback InformacjaOKontrahencieOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZafakturujSprzedazKomisowaOperationCompleted;
        
        private System.Threading.SendOrPostCallback PobierzWzKomisowaOperationCompleted;
        
        private System.Threading.SendOrPostCallback PobierzWZKomisoweDoSkanowaniaOperationCompleted;
        
        private System.Threading.SendOrPostCallback AnulujPobranieWZKomisowejOperationCompleted;
        
        private System.Threading.SendOrPostCallback PobierzLZMuPaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocNiepobraneFakturyKomisoweOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocWartoscKomisuOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocSkasowanePozycjeKomisOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocDokumentyPoGUIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocWszystkiePozycjeKomisoweOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyPHOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZwrocStanCenyPHFilieOperationCompleted;
        
        private System.Threading.SendOrPostCallback ZamowTowaryPHOperationCompleted;
        
        private System.Threading.SendOrPostCallback PotwierdzZamowieniePHOperationCompleted;
        
        private System.Threading.SendOrPostCallback SprawdzWersjeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public WSMotoKlient() {
            this.Url = global::SelroTro.MotoDB.Properties.Settings.Default.MotoDB_WSMotoKlientRef_WSMotoKlient;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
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
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event ZwrocStanCenyCompletedEventHandler ZwrocStanCenyCompleted;
        
        public event ZwrocStanCenyKOIPCompletedEventHandler ZwrocStanCenyKOIPCompleted;
        
        public event ZwrocStanCenyPBCompletedEventHandler ZwrocStanCenyPBCompleted;
        
        public event ZwrocStanCenyWlasneCompletedEventHandler ZwrocStanCenyWlasneCompleted;
        
        public event ZwrocStanCenySerwerCompletedEventHandler ZwrocStanCenySerwerCompleted;
        
        public event ZwrocNumeryFakturCompletedEventHandler ZwrocNumeryFakturCompleted;
        
        public event ZwrocNumeryFakturFlotaCompletedEventHandler ZwrocNumeryFakturFlotaCompleted;
        
        public event ZwrocNumeryLZCompletedEventHandler ZwrocNumeryLZCompleted;
        
        public event ZwrocNumeryFKZCompletedEventHandler ZwrocNumeryFKZCompleted;
        
        public event ZwrocPozycjeLZCompletedEventHandler ZwrocPozycjeLZCompleted;
        
        public event ZwrocPozycjeFKZCompletedEventHandler ZwrocPozycjeFKZCompleted;
        
        public event ZwrocNumeryWZDataCompletedEventHandler ZwrocNumeryWZDataCompleted;
        
        public event ZwrocNumeryWZWszystkieCompletedEventHandler ZwrocNumeryWZWszystkieCompleted;
        
        public event ZwrocPozycjeFakturyCompletedEventHandler ZwrocPozycjeFakturyCompleted;
        
        public event ZwrocPozycjeFakturyFlotaCompletedEventHandler ZwrocPozycjeFakturyFlotaCompleted;
        
        public event ZwrocPozycjeWZCompletedEventHandler ZwrocPozycjeWZCompleted;
        
        public event ZamowTowaryCompletedEventHandler ZamowTowaryCompleted;
        
        public event ZamowTowaryPrzekierowanieCompletedEventHandler ZamowTowaryPrzekierowanieCompleted;
        
        public event ZamowTowaryPBCompletedEventHandler ZamowTowaryPBCompleted;
        
        public event ZamowTowaryPBNrZamowieniaCompletedEventHandler ZamowTowaryPBNrZamowieniaCompleted;
        
        public event ZamowTowaryKOCompletedEventHandler ZamowTowaryKOCompleted;
        
        public event ZamowTowaryKONrZamowieniaCompletedEventHandler ZamowTowaryKONrZamowieniaCompleted;
        
        public event ZamowTowaryKOIPCompletedEventHandler ZamowTowaryKOIPCompleted;
        
        public event ZamowTowaryKOIPNrZamowieniaCompletedEventHandler ZamowTowaryKOIPNrZamowieniaCompleted;
        
        public event ZamowTowaryMCCompletedEventHandler ZamowTowaryMCCompleted;
        
        public event ZamowTowaryMCNrZamowieniaCompletedEventHandler ZamowTowaryMCNrZamowieniaCompleted;
        
        public event ZamowTowaryGPCompletedEventHandler ZamowTowaryGPCompleted;
        
        public event ZamowTowaryGPNrZamowieniaCompletedEventHandler ZamowTowaryGPNrZamowieniaCompleted;
        
        public event ZamowTowaryPBGPCompletedEventHandler ZamowTowaryPBGPCompleted;
        
        public event ZamowTowaryPBGPNrZamowieniaCompletedEventHandler ZamowTowaryPBGPNrZamowieniaCompleted;
        
        public event ZamowTowaryMOCompletedEventHandler ZamowTowaryMOCompleted;
        
        public event ZamowTowaryMONrZamowieniaCompletedEventHandler ZamowTowaryMONrZamowieniaCompleted;
        
        public event ZamowTowaryWarIpNrZamowieniaCompletedEventHandler ZamowTowaryWarIpNrZamowieniaCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailNrZamowieniaCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailNrZamowieniaCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailKOIPCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailKOIPCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailMCCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailMCCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailMOCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailMOCompleted;
        
        public event ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaCompletedEventHandler ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaCompleted;
        
        public event ZamowTowaryWlasneEmailCompletedEventHandler ZamowTowaryWlasneEmailCompleted;
        
        public event ZamowTowaryWlasneEmailNrZamowieniaCompletedEventHandler ZamowTowaryWlasneEmailNrZamowieniaCompleted;
        
        public event ZwrocDepozytyCompletedEventHandler ZwrocDepozytyCompleted;
        
        public event ZwrocInformacjeKontrahentaCompletedEventHandler ZwrocInformacjeKontrahentaCompleted;
        
        public event TestCompletedEventHandler TestCompleted;
        
        public event ZarejestrujPlanowaneZamowienieCompletedEventHandler ZarejestrujPlanowaneZamowienieCompleted;
        
        public event ZarejestrujPlanowaneZamowienieMCCompletedEventHandler ZarejestrujPlanowaneZamowienieMCCompleted;
        
        public event ZarejestrujPlanowaneZamowienieKOCompletedEventHandler ZarejestrujPlanowaneZamowienieKOCompleted;
        
        public event AutoryzacjaKlientCompletedEventHandler AutoryzacjaKlientCompleted;
        
        public event PotwierdzZamowienieCompletedEventHandler PotwierdzZamowienieCompleted;
        
        public event PotwierdzZamowienieIPCompletedEventHandler PotwierdzZamowienieIPCompleted;
        
        public event ZwrocStringCompletedEventHandler ZwrocStringCompleted;
        
        public event AutoryzacjaKlientFiliaCompletedEventHandler AutoryzacjaKlientFiliaCompleted;
        
        public event ZarejestrujWydrukDokumentuCompletedEventHandler ZarejestrujWydrukDokumentuCompleted;
        
        public event ZwrocNoweFakturyCompletedEventHandler ZwrocNoweFakturyCompleted;
        
        public event ZwrocDaneFakturyDostawcyCompletedEventHandler ZwrocDaneFakturyDostawcyCompleted;
        
        public event ZwrocPozycjeFakturyDostawcyCompletedEventHandler ZwrocPozycjeFakturyDostawcyCompleted;
        
        public event PotwierdzenieOdbioruDokumentuCompletedEventHandler PotwierdzenieOdbioruDokumentuCompleted;
        
        public event ZwrocDaneArtykuluCompletedEventHandler ZwrocDaneArtykuluCompleted;
        
        public event DajSlownikMarekCompletedEventHandler DajSlownikMarekCompleted;
        
        public event DajSlownikGenerykowCompletedEventHandler DajSlownikGenerykowCompleted;
        
        public event ZwrocStanyCompletedEventHandler ZwrocStanyCompleted;
        
        public event ZwrocNaglowkiLZCompletedEventHandler ZwrocNaglowkiLZCompleted;
        
        public event PobierzDaneLZCompletedEventHandler PobierzDaneLZCompleted;
        
        public event ZapiszPobranieDanychLZCompletedEventHandler ZapiszPobranieDanychLZCompleted;
        
        public event InformacjaOKontrahencieCompletedEventHandler InformacjaOKontrahencieCompleted;
        
        public event ZafakturujSprzedazKomisowaCompletedEventHandler ZafakturujSprzedazKomisowaCompleted;
        
        public event PobierzWzKomisowaCompletedEventHandler PobierzWzKomisowaCompleted;
        
        public event PobierzWZKomisoweDoSkanowaniaCompletedEventHandler PobierzWZKomisoweDoSkanowaniaCompleted;
        
        public event AnulujPobranieWZKomisowejCompletedEventHandler AnulujPobranieWZKomisowejCompleted;
        
        public event PobierzLZMuPaCompletedEventHandler PobierzLZMuPaCompleted;
        
        public event ZwrocNiepobraneFakturyKomisoweCompletedEventHandler ZwrocNiepobraneFakturyKomisoweCompleted;
        
        public event ZwrocWartoscKomisuCompletedEventHandler ZwrocWartoscKomisuCompleted;
        
        public event ZwrocSkasowanePozycjeKomisCompletedEventHandler ZwrocSkasowanePozycjeKomisCompleted;
        
        public event ZwrocDokumentyPoGUIDCompletedEventHandler ZwrocDokumentyPoGUIDCompleted;
        
        public event ZwrocWszystkiePozycjeKomisoweCompletedEventHandler ZwrocWszystkiePozycjeKomisoweCompleted;
        
        public event ZwrocStanCenyPHCompletedEventHandler ZwrocStanCenyPHCompleted;
        
        public event ZwrocStanCenyPHFilieCompletedEventHandler ZwrocStanCenyPHFilieCompleted;
        
        public event ZamowTowaryPHCompletedEventHandler ZamowTowaryPHCompleted;
        
        public event PotwierdzZamowieniePHCompletedEventHandler PotwierdzZamowieniePHCompleted;
        
        public event SprawdzWersjeCompletedEventHandler SprawdzWersjeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCeny", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCeny(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            object[] results = this.Invoke("ZwrocStanCeny", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            this.ZwrocStanCenyAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, null);
        }
        
        public void ZwrocStanCenyAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, object userState) {
            if ((this.ZwrocStanCenyOperationCompleted == null)) {
                this.ZwrocStanCenyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCeny", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor}, this.ZwrocStanCenyOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyCompleted(this, new ZwrocStanCenyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenyKOIP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenyKOIP(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string ip) {
            object[] results = this.Invoke("ZwrocStanCenyKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor,
                        ip});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string ip) {
            this.ZwrocStanCenyKOIPAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, ip, null);
        }
        
        public void ZwrocStanCenyKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string ip, object userState) {
            if ((this.ZwrocStanCenyKOIPOperationCompleted == null)) {
                this.ZwrocStanCenyKOIPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyKOIPOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenyKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor,
                        ip}, this.ZwrocStanCenyKOIPOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyKOIPOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyKOIPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyKOIPCompleted(this, new ZwrocStanCenyKOIPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenyPB", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenyPB(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            object[] results = this.Invoke("ZwrocStanCenyPB", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyPBAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            this.ZwrocStanCenyPBAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, null);
        }
        
        public void ZwrocStanCenyPBAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, object userState) {
            if ((this.ZwrocStanCenyPBOperationCompleted == null)) {
                this.ZwrocStanCenyPBOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyPBOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenyPB", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor}, this.ZwrocStanCenyPBOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyPBOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyPBCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyPBCompleted(this, new ZwrocStanCenyPBCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenyWlasne", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenyWlasne(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            object[] results = this.Invoke("ZwrocStanCenyWlasne", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyWlasneAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            this.ZwrocStanCenyWlasneAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, null);
        }
        
        public void ZwrocStanCenyWlasneAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, object userState) {
            if ((this.ZwrocStanCenyWlasneOperationCompleted == null)) {
                this.ZwrocStanCenyWlasneOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyWlasneOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenyWlasne", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor}, this.ZwrocStanCenyWlasneOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyWlasneOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyWlasneCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyWlasneCompleted(this, new ZwrocStanCenyWlasneCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenySerwer", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenySerwer(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string autor) {
            object[] results = this.Invoke("ZwrocStanCenySerwer", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor,
                        autor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenySerwerAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string autor) {
            this.ZwrocStanCenySerwerAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, autor, null);
        }
        
        public void ZwrocStanCenySerwerAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, string autor, object userState) {
            if ((this.ZwrocStanCenySerwerOperationCompleted == null)) {
                this.ZwrocStanCenySerwerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenySerwerOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenySerwer", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor,
                        autor}, this.ZwrocStanCenySerwerOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenySerwerOperationCompleted(object arg) {
            if ((this.ZwrocStanCenySerwerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenySerwerCompleted(this, new ZwrocStanCenySerwerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryFaktur", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryFaktur(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            object[] results = this.Invoke("ZwrocNumeryFaktur", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryFakturAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            this.ZwrocNumeryFakturAsync(fiks, nr_kontrahenta_cyvedor, data, null);
        }
        
        public void ZwrocNumeryFakturAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data, object userState) {
            if ((this.ZwrocNumeryFakturOperationCompleted == null)) {
                this.ZwrocNumeryFakturOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryFakturOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryFaktur", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data}, this.ZwrocNumeryFakturOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryFakturOperationCompleted(object arg) {
            if ((this.ZwrocNumeryFakturCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryFakturCompleted(this, new ZwrocNumeryFakturCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryFakturFlota", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryFakturFlota(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            object[] results = this.Invoke("ZwrocNumeryFakturFlota", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryFakturFlotaAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            this.ZwrocNumeryFakturFlotaAsync(fiks, nr_kontrahenta_cyvedor, data, null);
        }
        
        public void ZwrocNumeryFakturFlotaAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data, object userState) {
            if ((this.ZwrocNumeryFakturFlotaOperationCompleted == null)) {
                this.ZwrocNumeryFakturFlotaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryFakturFlotaOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryFakturFlota", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data}, this.ZwrocNumeryFakturFlotaOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryFakturFlotaOperationCompleted(object arg) {
            if ((this.ZwrocNumeryFakturFlotaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryFakturFlotaCompleted(this, new ZwrocNumeryFakturFlotaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryLZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryLZ(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            object[] results = this.Invoke("ZwrocNumeryLZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryLZAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            this.ZwrocNumeryLZAsync(fiks, nr_kontrahenta_cyvedor, data, null);
        }
        
        public void ZwrocNumeryLZAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data, object userState) {
            if ((this.ZwrocNumeryLZOperationCompleted == null)) {
                this.ZwrocNumeryLZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryLZOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryLZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data}, this.ZwrocNumeryLZOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryLZOperationCompleted(object arg) {
            if ((this.ZwrocNumeryLZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryLZCompleted(this, new ZwrocNumeryLZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryFKZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryFKZ(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            object[] results = this.Invoke("ZwrocNumeryFKZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryFKZAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            this.ZwrocNumeryFKZAsync(fiks, nr_kontrahenta_cyvedor, data, null);
        }
        
        public void ZwrocNumeryFKZAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data, object userState) {
            if ((this.ZwrocNumeryFKZOperationCompleted == null)) {
                this.ZwrocNumeryFKZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryFKZOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryFKZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data}, this.ZwrocNumeryFKZOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryFKZOperationCompleted(object arg) {
            if ((this.ZwrocNumeryFKZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryFKZCompleted(this, new ZwrocNumeryFKZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeLZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocPozycjeLZ(string fiks, string nr_kontrahenta_cyvedor, int identyfikator) {
            object[] results = this.Invoke("ZwrocPozycjeLZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        identyfikator});
            return ((string[])(results[0]));
        }
        
        public void ZwrocPozycjeLZAsync(string fiks, string nr_kontrahenta_cyvedor, int identyfikator) {
            this.ZwrocPozycjeLZAsync(fiks, nr_kontrahenta_cyvedor, identyfikator, null);
        }
        
        public void ZwrocPozycjeLZAsync(string fiks, string nr_kontrahenta_cyvedor, int identyfikator, object userState) {
            if ((this.ZwrocPozycjeLZOperationCompleted == null)) {
                this.ZwrocPozycjeLZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeLZOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeLZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        identyfikator}, this.ZwrocPozycjeLZOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeLZOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeLZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeLZCompleted(this, new ZwrocPozycjeLZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeFKZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocPozycjeFKZ(string fiks, string nr_kontrahenta_cyvedor, int identyfikator) {
            object[] results = this.Invoke("ZwrocPozycjeFKZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        identyfikator});
            return ((string[])(results[0]));
        }
        
        public void ZwrocPozycjeFKZAsync(string fiks, string nr_kontrahenta_cyvedor, int identyfikator) {
            this.ZwrocPozycjeFKZAsync(fiks, nr_kontrahenta_cyvedor, identyfikator, null);
        }
        
        public void ZwrocPozycjeFKZAsync(string fiks, string nr_kontrahenta_cyvedor, int identyfikator, object userState) {
            if ((this.ZwrocPozycjeFKZOperationCompleted == null)) {
                this.ZwrocPozycjeFKZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeFKZOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeFKZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        identyfikator}, this.ZwrocPozycjeFKZOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeFKZOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeFKZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeFKZCompleted(this, new ZwrocPozycjeFKZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryWZData", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryWZData(string fiks, string nr_kontrahenta_cyvedor, string pin, System.DateTime data) {
            object[] results = this.Invoke("ZwrocNumeryWZData", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        pin,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryWZDataAsync(string fiks, string nr_kontrahenta_cyvedor, string pin, System.DateTime data) {
            this.ZwrocNumeryWZDataAsync(fiks, nr_kontrahenta_cyvedor, pin, data, null);
        }
        
        public void ZwrocNumeryWZDataAsync(string fiks, string nr_kontrahenta_cyvedor, string pin, System.DateTime data, object userState) {
            if ((this.ZwrocNumeryWZDataOperationCompleted == null)) {
                this.ZwrocNumeryWZDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryWZDataOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryWZData", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        pin,
                        data}, this.ZwrocNumeryWZDataOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryWZDataOperationCompleted(object arg) {
            if ((this.ZwrocNumeryWZDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryWZDataCompleted(this, new ZwrocNumeryWZDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNumeryWZWszystkie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNumeryWZWszystkie(string fiks, string nr_kontrahenta_cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocNumeryWZWszystkie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNumeryWZWszystkieAsync(string fiks, string nr_kontrahenta_cyvedor, string pin) {
            this.ZwrocNumeryWZWszystkieAsync(fiks, nr_kontrahenta_cyvedor, pin, null);
        }
        
        public void ZwrocNumeryWZWszystkieAsync(string fiks, string nr_kontrahenta_cyvedor, string pin, object userState) {
            if ((this.ZwrocNumeryWZWszystkieOperationCompleted == null)) {
                this.ZwrocNumeryWZWszystkieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNumeryWZWszystkieOperationCompleted);
            }
            this.InvokeAsync("ZwrocNumeryWZWszystkie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        pin}, this.ZwrocNumeryWZWszystkieOperationCompleted, userState);
        }
        
        private void OnZwrocNumeryWZWszystkieOperationCompleted(object arg) {
            if ((this.ZwrocNumeryWZWszystkieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNumeryWZWszystkieCompleted(this, new ZwrocNumeryWZWszystkieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeFaktury", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocPozycjeFaktury(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy) {
            object[] results = this.Invoke("ZwrocPozycjeFaktury", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_ksiegowy});
            return ((string[])(results[0]));
        }
        
        public void ZwrocPozycjeFakturyAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy) {
            this.ZwrocPozycjeFakturyAsync(fiks, nr_kontrahenta_cyvedor, numer_ksiegowy, null);
        }
        
        public void ZwrocPozycjeFakturyAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy, object userState) {
            if ((this.ZwrocPozycjeFakturyOperationCompleted == null)) {
                this.ZwrocPozycjeFakturyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeFakturyOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeFaktury", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_ksiegowy}, this.ZwrocPozycjeFakturyOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeFakturyOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeFakturyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeFakturyCompleted(this, new ZwrocPozycjeFakturyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeFakturyFlota", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocPozycjeFakturyFlota(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy) {
            object[] results = this.Invoke("ZwrocPozycjeFakturyFlota", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_ksiegowy});
            return ((string[])(results[0]));
        }
        
        public void ZwrocPozycjeFakturyFlotaAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy) {
            this.ZwrocPozycjeFakturyFlotaAsync(fiks, nr_kontrahenta_cyvedor, numer_ksiegowy, null);
        }
        
        public void ZwrocPozycjeFakturyFlotaAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_ksiegowy, object userState) {
            if ((this.ZwrocPozycjeFakturyFlotaOperationCompleted == null)) {
                this.ZwrocPozycjeFakturyFlotaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeFakturyFlotaOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeFakturyFlota", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_ksiegowy}, this.ZwrocPozycjeFakturyFlotaOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeFakturyFlotaOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeFakturyFlotaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeFakturyFlotaCompleted(this, new ZwrocPozycjeFakturyFlotaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeWZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocPozycjeWZ(string fiks, string nr_kontrahenta_cyvedor, int id_dokumentu) {
            object[] results = this.Invoke("ZwrocPozycjeWZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        id_dokumentu});
            return ((string[])(results[0]));
        }
        
        public void ZwrocPozycjeWZAsync(string fiks, string nr_kontrahenta_cyvedor, int id_dokumentu) {
            this.ZwrocPozycjeWZAsync(fiks, nr_kontrahenta_cyvedor, id_dokumentu, null);
        }
        
        public void ZwrocPozycjeWZAsync(string fiks, string nr_kontrahenta_cyvedor, int id_dokumentu, object userState) {
            if ((this.ZwrocPozycjeWZOperationCompleted == null)) {
                this.ZwrocPozycjeWZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeWZOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeWZ", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        id_dokumentu}, this.ZwrocPozycjeWZOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeWZOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeWZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeWZCompleted(this, new ZwrocPozycjeWZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowary", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowary(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowary", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryOperationCompleted == null)) {
                this.ZamowTowaryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryOperationCompleted);
            }
            this.InvokeAsync("ZamowTowary", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryOperationCompleted, userState);
        }
        
        private void OnZamowTowaryOperationCompleted(object arg) {
            if ((this.ZamowTowaryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryCompleted(this, new ZamowTowaryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPrzekierowanie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPrzekierowanie(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            object[] results = this.Invoke("ZamowTowaryPrzekierowanie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPrzekierowanieAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryPrzekierowanieAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryPrzekierowanieAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryPrzekierowanieOperationCompleted == null)) {
                this.ZamowTowaryPrzekierowanieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPrzekierowanieOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPrzekierowanie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryPrzekierowanieOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPrzekierowanieOperationCompleted(object arg) {
            if ((this.ZamowTowaryPrzekierowanieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPrzekierowanieCompleted(this, new ZamowTowaryPrzekierowanieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPB", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPB(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, out bool oczekujace_utworzone) {
            object[] results = this.Invoke("ZamowTowaryPB", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            oczekujace_utworzone = ((bool)(results[1]));
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPBAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryPBAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryPBAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryPBOperationCompleted == null)) {
                this.ZamowTowaryPBOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPBOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPB", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryPBOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPBOperationCompleted(object arg) {
            if ((this.ZamowTowaryPBCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPBCompleted(this, new ZamowTowaryPBCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPBNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPBNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, out bool oczekujace_utworzone) {
            object[] results = this.Invoke("ZamowTowaryPBNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            oczekujace_utworzone = ((bool)(results[1]));
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPBNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryPBNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryPBNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryPBNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryPBNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPBNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPBNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryPBNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPBNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryPBNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPBNrZamowieniaCompleted(this, new ZamowTowaryPBNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryKO", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryKO(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            object[] results = this.Invoke("ZamowTowaryKO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryKOAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryKOAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryKOAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryKOOperationCompleted == null)) {
                this.ZamowTowaryKOOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryKOOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryKO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryKOOperationCompleted, userState);
        }
        
        private void OnZamowTowaryKOOperationCompleted(object arg) {
            if ((this.ZamowTowaryKOCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryKOCompleted(this, new ZamowTowaryKOCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryKONrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryKONrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryKONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryKONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryKONrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryKONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryKONrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryKONrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryKONrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryKONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryKONrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryKONrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryKONrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryKONrZamowieniaCompleted(this, new ZamowTowaryKONrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryKOIP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryKOIP(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip) {
            object[] results = this.Invoke("ZamowTowaryKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip) {
            this.ZamowTowaryKOIPAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, ip, null);
        }
        
        public void ZamowTowaryKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, object userState) {
            if ((this.ZamowTowaryKOIPOperationCompleted == null)) {
                this.ZamowTowaryKOIPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryKOIPOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip}, this.ZamowTowaryKOIPOperationCompleted, userState);
        }
        
        private void OnZamowTowaryKOIPOperationCompleted(object arg) {
            if ((this.ZamowTowaryKOIPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryKOIPCompleted(this, new ZamowTowaryKOIPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryKOIPNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryKOIPNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryKOIPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryKOIPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia) {
            this.ZamowTowaryKOIPNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, ip, nr_zamowienia, null);
        }
        
        public void ZamowTowaryKOIPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryKOIPNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryKOIPNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryKOIPNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryKOIPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip,
                        nr_zamowienia}, this.ZamowTowaryKOIPNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryKOIPNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryKOIPNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryKOIPNrZamowieniaCompleted(this, new ZamowTowaryKOIPNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryMC", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryMC(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            object[] results = this.Invoke("ZamowTowaryMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryMCAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryMCAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryMCAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryMCOperationCompleted == null)) {
                this.ZamowTowaryMCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryMCOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryMCOperationCompleted, userState);
        }
        
        private void OnZamowTowaryMCOperationCompleted(object arg) {
            if ((this.ZamowTowaryMCCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryMCCompleted(this, new ZamowTowaryMCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryMCNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryMCNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryMCNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryMCNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryMCNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryMCNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryMCNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryMCNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryMCNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryMCNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryMCNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryMCNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryMCNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryMCNrZamowieniaCompleted(this, new ZamowTowaryMCNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryGP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryGP(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            object[] results = this.Invoke("ZamowTowaryGP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryGPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryGPAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryGPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryGPOperationCompleted == null)) {
                this.ZamowTowaryGPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryGPOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryGP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryGPOperationCompleted, userState);
        }
        
        private void OnZamowTowaryGPOperationCompleted(object arg) {
            if ((this.ZamowTowaryGPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryGPCompleted(this, new ZamowTowaryGPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryGPNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryGPNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryGPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryGPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryGPNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryGPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryGPNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryGPNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryGPNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryGPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryGPNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryGPNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryGPNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryGPNrZamowieniaCompleted(this, new ZamowTowaryGPNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPBGP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPBGP(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, out bool oczekujace) {
            object[] results = this.Invoke("ZamowTowaryPBGP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            oczekujace = ((bool)(results[1]));
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPBGPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryPBGPAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryPBGPAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryPBGPOperationCompleted == null)) {
                this.ZamowTowaryPBGPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPBGPOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPBGP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryPBGPOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPBGPOperationCompleted(object arg) {
            if ((this.ZamowTowaryPBGPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPBGPCompleted(this, new ZamowTowaryPBGPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPBGPNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPBGPNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, out bool oczekujace) {
            object[] results = this.Invoke("ZamowTowaryPBGPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            oczekujace = ((bool)(results[1]));
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPBGPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryPBGPNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryPBGPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryPBGPNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryPBGPNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPBGPNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPBGPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryPBGPNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPBGPNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryPBGPNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPBGPNrZamowieniaCompleted(this, new ZamowTowaryPBGPNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryMO", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryMO(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            object[] results = this.Invoke("ZamowTowaryMO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryMOAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego) {
            this.ZamowTowaryMOAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, null);
        }
        
        public void ZamowTowaryMOAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, object userState) {
            if ((this.ZamowTowaryMOOperationCompleted == null)) {
                this.ZamowTowaryMOOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryMOOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryMO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego}, this.ZamowTowaryMOOperationCompleted, userState);
        }
        
        private void OnZamowTowaryMOOperationCompleted(object arg) {
            if ((this.ZamowTowaryMOCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryMOCompleted(this, new ZamowTowaryMOCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryMONrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryMONrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryMONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryMONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia) {
            this.ZamowTowaryMONrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, nr_zamowienia, null);
        }
        
        public void ZamowTowaryMONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryMONrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryMONrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryMONrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryMONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        nr_zamowienia}, this.ZamowTowaryMONrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryMONrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryMONrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryMONrZamowieniaCompleted(this, new ZamowTowaryMONrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryWarIpNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryWarIpNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryWarIpNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryWarIpNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia) {
            this.ZamowTowaryWarIpNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, nr_przekierowanego, ip, nr_zamowienia, null);
        }
        
        public void ZamowTowaryWarIpNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, string nr_przekierowanego, string ip, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryWarIpNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryWarIpNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryWarIpNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryWarIpNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc,
                        nr_przekierowanego,
                        ip,
                        nr_zamowienia}, this.ZamowTowaryWarIpNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryWarIpNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryWarIpNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryWarIpNrZamowieniaCompleted(this, new ZamowTowaryWarIpNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmail", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmail(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmail", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryZPotwierdzeniemEmailAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmail", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryZPotwierdzeniemEmailOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailCompleted(this, new ZamowTowaryZPotwierdzeniemEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, nr_zamowienia, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia}, this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailNrZamowieniaCompleted(this, new ZamowTowaryZPotwierdzeniemEmailNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailKOIP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailKOIP(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        ip});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip) {
            this.ZamowTowaryZPotwierdzeniemEmailKOIPAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, ip, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailKOIPAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailKOIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        ip}, this.ZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailKOIPOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailKOIPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailKOIPCompleted(this, new ZamowTowaryZPotwierdzeniemEmailKOIPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        ip,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip, string nr_zamowienia) {
            this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, ip, nr_zamowienia, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string ip, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        ip,
                        nr_zamowienia}, this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaCompleted(this, new ZamowTowaryZPotwierdzeniemEmailKOIPNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailMC", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailMC(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMCAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryZPotwierdzeniemEmailMCAsync(fiks, nr_kontrahenta_cyvedor, nr_przekierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMCAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMCOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailMCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailMCOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryZPotwierdzeniemEmailMCOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailMCOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMCCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailMCCompleted(this, new ZamowTowaryZPotwierdzeniemEmailMCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailMCNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailMCNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailMCNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, nr_przekierowanego, lista_nr_cyvedor_ilosc, nr_zamowienia, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailMCNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia}, this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaCompleted(this, new ZamowTowaryZPotwierdzeniemEmailMCNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailMO", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailMO(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailMO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMOAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryZPotwierdzeniemEmailMOAsync(fiks, nr_kontrahenta_cyvedor, nr_przekierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMOAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMOOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailMOOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailMOOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailMO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryZPotwierdzeniemEmailMOOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailMOOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMOCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailMOCompleted(this, new ZamowTowaryZPotwierdzeniemEmailMOCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryZPotwierdzeniemEmailMONrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryZPotwierdzeniemEmailMONrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryZPotwierdzeniemEmailMONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, nr_przekierowanego, lista_nr_cyvedor_ilosc, nr_zamowienia, null);
        }
        
        public void ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przekierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryZPotwierdzeniemEmailMONrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przekierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia}, this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryZPotwierdzeniemEmailMONrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaCompleted(this, new ZamowTowaryZPotwierdzeniemEmailMONrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryWlasneEmail", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryWlasneEmail(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowaryWlasneEmail", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryWlasneEmailAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryWlasneEmailAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryWlasneEmailAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryWlasneEmailOperationCompleted == null)) {
                this.ZamowTowaryWlasneEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryWlasneEmailOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryWlasneEmail", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryWlasneEmailOperationCompleted, userState);
        }
        
        private void OnZamowTowaryWlasneEmailOperationCompleted(object arg) {
            if ((this.ZamowTowaryWlasneEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryWlasneEmailCompleted(this, new ZamowTowaryWlasneEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryWlasneEmailNrZamowienia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryWlasneEmailNrZamowienia(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            object[] results = this.Invoke("ZamowTowaryWlasneEmailNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryWlasneEmailNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia) {
            this.ZamowTowaryWlasneEmailNrZamowieniaAsync(fiks, nr_kontrahenta_cyvedor, nr_przkierowanego, lista_nr_cyvedor_ilosc, nr_zamowienia, null);
        }
        
        public void ZamowTowaryWlasneEmailNrZamowieniaAsync(string fiks, string nr_kontrahenta_cyvedor, string nr_przkierowanego, string[] lista_nr_cyvedor_ilosc, string nr_zamowienia, object userState) {
            if ((this.ZamowTowaryWlasneEmailNrZamowieniaOperationCompleted == null)) {
                this.ZamowTowaryWlasneEmailNrZamowieniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryWlasneEmailNrZamowieniaOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryWlasneEmailNrZamowienia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nr_przkierowanego,
                        lista_nr_cyvedor_ilosc,
                        nr_zamowienia}, this.ZamowTowaryWlasneEmailNrZamowieniaOperationCompleted, userState);
        }
        
        private void OnZamowTowaryWlasneEmailNrZamowieniaOperationCompleted(object arg) {
            if ((this.ZamowTowaryWlasneEmailNrZamowieniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryWlasneEmailNrZamowieniaCompleted(this, new ZamowTowaryWlasneEmailNrZamowieniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocDepozyty", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocDepozyty(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            object[] results = this.Invoke("ZwrocDepozyty", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data});
            return ((string[])(results[0]));
        }
        
        public void ZwrocDepozytyAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data) {
            this.ZwrocDepozytyAsync(fiks, nr_kontrahenta_cyvedor, data, null);
        }
        
        public void ZwrocDepozytyAsync(string fiks, string nr_kontrahenta_cyvedor, System.DateTime data, object userState) {
            if ((this.ZwrocDepozytyOperationCompleted == null)) {
                this.ZwrocDepozytyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocDepozytyOperationCompleted);
            }
            this.InvokeAsync("ZwrocDepozyty", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        data}, this.ZwrocDepozytyOperationCompleted, userState);
        }
        
        private void OnZwrocDepozytyOperationCompleted(object arg) {
            if ((this.ZwrocDepozytyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocDepozytyCompleted(this, new ZwrocDepozytyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocInformacjeKontrahenta", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ZwrocInformacjeKontrahenta(string fiks, string nr_kontrahenta_cyvedor) {
            object[] results = this.Invoke("ZwrocInformacjeKontrahenta", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor});
            return ((string)(results[0]));
        }
        
        public void ZwrocInformacjeKontrahentaAsync(string fiks, string nr_kontrahenta_cyvedor) {
            this.ZwrocInformacjeKontrahentaAsync(fiks, nr_kontrahenta_cyvedor, null);
        }
        
        public void ZwrocInformacjeKontrahentaAsync(string fiks, string nr_kontrahenta_cyvedor, object userState) {
            if ((this.ZwrocInformacjeKontrahentaOperationCompleted == null)) {
                this.ZwrocInformacjeKontrahentaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocInformacjeKontrahentaOperationCompleted);
            }
            this.InvokeAsync("ZwrocInformacjeKontrahenta", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor}, this.ZwrocInformacjeKontrahentaOperationCompleted, userState);
        }
        
        private void OnZwrocInformacjeKontrahentaOperationCompleted(object arg) {
            if ((this.ZwrocInformacjeKontrahentaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocInformacjeKontrahentaCompleted(this, new ZwrocInformacjeKontrahentaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/Test", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Test(string numer) {
            object[] results = this.Invoke("Test", new object[] {
                        numer});
            return ((string)(results[0]));
        }
        
        public void TestAsync(string numer) {
            this.TestAsync(numer, null);
        }
        
        public void TestAsync(string numer, object userState) {
            if ((this.TestOperationCompleted == null)) {
                this.TestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestOperationCompleted);
            }
            this.InvokeAsync("Test", new object[] {
                        numer}, this.TestOperationCompleted, userState);
        }
        
        private void OnTestOperationCompleted(object arg) {
            if ((this.TestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestCompleted(this, new TestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZarejestrujPlanowaneZamowienie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ZarejestrujPlanowaneZamowienie(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZarejestrujPlanowaneZamowienie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((int)(results[0]));
        }
        
        public void ZarejestrujPlanowaneZamowienieAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZarejestrujPlanowaneZamowienieAsync(fiks, nr_kontrahenta_cyvedor, numer_przekierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZarejestrujPlanowaneZamowienieAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZarejestrujPlanowaneZamowienieOperationCompleted == null)) {
                this.ZarejestrujPlanowaneZamowienieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZarejestrujPlanowaneZamowienieOperationCompleted);
            }
            this.InvokeAsync("ZarejestrujPlanowaneZamowienie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZarejestrujPlanowaneZamowienieOperationCompleted, userState);
        }
        
        private void OnZarejestrujPlanowaneZamowienieOperationCompleted(object arg) {
            if ((this.ZarejestrujPlanowaneZamowienieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZarejestrujPlanowaneZamowienieCompleted(this, new ZarejestrujPlanowaneZamowienieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZarejestrujPlanowaneZamowienieMC", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ZarejestrujPlanowaneZamowienieMC(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZarejestrujPlanowaneZamowienieMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((int)(results[0]));
        }
        
        public void ZarejestrujPlanowaneZamowienieMCAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZarejestrujPlanowaneZamowienieMCAsync(fiks, nr_kontrahenta_cyvedor, numer_przekierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZarejestrujPlanowaneZamowienieMCAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZarejestrujPlanowaneZamowienieMCOperationCompleted == null)) {
                this.ZarejestrujPlanowaneZamowienieMCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZarejestrujPlanowaneZamowienieMCOperationCompleted);
            }
            this.InvokeAsync("ZarejestrujPlanowaneZamowienieMC", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZarejestrujPlanowaneZamowienieMCOperationCompleted, userState);
        }
        
        private void OnZarejestrujPlanowaneZamowienieMCOperationCompleted(object arg) {
            if ((this.ZarejestrujPlanowaneZamowienieMCCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZarejestrujPlanowaneZamowienieMCCompleted(this, new ZarejestrujPlanowaneZamowienieMCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZarejestrujPlanowaneZamowienieKO", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ZarejestrujPlanowaneZamowienieKO(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZarejestrujPlanowaneZamowienieKO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc});
            return ((int)(results[0]));
        }
        
        public void ZarejestrujPlanowaneZamowienieKOAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc) {
            this.ZarejestrujPlanowaneZamowienieKOAsync(fiks, nr_kontrahenta_cyvedor, numer_przekierowanego, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZarejestrujPlanowaneZamowienieKOAsync(string fiks, string nr_kontrahenta_cyvedor, string numer_przekierowanego, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZarejestrujPlanowaneZamowienieKOOperationCompleted == null)) {
                this.ZarejestrujPlanowaneZamowienieKOOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZarejestrujPlanowaneZamowienieKOOperationCompleted);
            }
            this.InvokeAsync("ZarejestrujPlanowaneZamowienieKO", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        numer_przekierowanego,
                        lista_nr_cyvedor_ilosc}, this.ZarejestrujPlanowaneZamowienieKOOperationCompleted, userState);
        }
        
        private void OnZarejestrujPlanowaneZamowienieKOOperationCompleted(object arg) {
            if ((this.ZarejestrujPlanowaneZamowienieKOCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZarejestrujPlanowaneZamowienieKOCompleted(this, new ZarejestrujPlanowaneZamowienieKOCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/AutoryzacjaKlient", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] AutoryzacjaKlient(string kod, string wersja, string fiks, string cyvedor, out bool poprawny) {
            object[] results = this.Invoke("AutoryzacjaKlient", new object[] {
                        kod,
                        wersja,
                        fiks,
                        cyvedor});
            poprawny = ((bool)(results[1]));
            return ((byte[])(results[0]));
        }
        
        public void AutoryzacjaKlientAsync(string kod, string wersja, string fiks, string cyvedor) {
            this.AutoryzacjaKlientAsync(kod, wersja, fiks, cyvedor, null);
        }
        
        public void AutoryzacjaKlientAsync(string kod, string wersja, string fiks, string cyvedor, object userState) {
            if ((this.AutoryzacjaKlientOperationCompleted == null)) {
                this.AutoryzacjaKlientOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAutoryzacjaKlientOperationCompleted);
            }
            this.InvokeAsync("AutoryzacjaKlient", new object[] {
                        kod,
                        wersja,
                        fiks,
                        cyvedor}, this.AutoryzacjaKlientOperationCompleted, userState);
        }
        
        private void OnAutoryzacjaKlientOperationCompleted(object arg) {
            if ((this.AutoryzacjaKlientCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AutoryzacjaKlientCompleted(this, new AutoryzacjaKlientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PotwierdzZamowienie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PotwierdzZamowienie(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid) {
            object[] results = this.Invoke("PotwierdzZamowienie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid});
            return ((string[])(results[0]));
        }
        
        public void PotwierdzZamowienieAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid) {
            this.PotwierdzZamowienieAsync(fiks, nr_kontrahenta_cyvedor, zamowienie_guid, null);
        }
        
        public void PotwierdzZamowienieAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid, object userState) {
            if ((this.PotwierdzZamowienieOperationCompleted == null)) {
                this.PotwierdzZamowienieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPotwierdzZamowienieOperationCompleted);
            }
            this.InvokeAsync("PotwierdzZamowienie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid}, this.PotwierdzZamowienieOperationCompleted, userState);
        }
        
        private void OnPotwierdzZamowienieOperationCompleted(object arg) {
            if ((this.PotwierdzZamowienieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PotwierdzZamowienieCompleted(this, new PotwierdzZamowienieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PotwierdzZamowienieIP", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PotwierdzZamowienieIP(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid, string ip) {
            object[] results = this.Invoke("PotwierdzZamowienieIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid,
                        ip});
            return ((string[])(results[0]));
        }
        
        public void PotwierdzZamowienieIPAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid, string ip) {
            this.PotwierdzZamowienieIPAsync(fiks, nr_kontrahenta_cyvedor, zamowienie_guid, ip, null);
        }
        
        public void PotwierdzZamowienieIPAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid, string ip, object userState) {
            if ((this.PotwierdzZamowienieIPOperationCompleted == null)) {
                this.PotwierdzZamowienieIPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPotwierdzZamowienieIPOperationCompleted);
            }
            this.InvokeAsync("PotwierdzZamowienieIP", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid,
                        ip}, this.PotwierdzZamowienieIPOperationCompleted, userState);
        }
        
        private void OnPotwierdzZamowienieIPOperationCompleted(object arg) {
            if ((this.PotwierdzZamowienieIPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PotwierdzZamowienieIPCompleted(this, new PotwierdzZamowienieIPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocString", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ZwrocString(string s) {
            object[] results = this.Invoke("ZwrocString", new object[] {
                        s});
            return ((string)(results[0]));
        }
        
        public void ZwrocStringAsync(string s) {
            this.ZwrocStringAsync(s, null);
        }
        
        public void ZwrocStringAsync(string s, object userState) {
            if ((this.ZwrocStringOperationCompleted == null)) {
                this.ZwrocStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStringOperationCompleted);
            }
            this.InvokeAsync("ZwrocString", new object[] {
                        s}, this.ZwrocStringOperationCompleted, userState);
        }
        
        private void OnZwrocStringOperationCompleted(object arg) {
            if ((this.ZwrocStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStringCompleted(this, new ZwrocStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/AutoryzacjaKlientFilia", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AutoryzacjaKlientFilia(string fiks, string nr_kontrahenta_cyvedor, string nazwa_filli) {
            object[] results = this.Invoke("AutoryzacjaKlientFilia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nazwa_filli});
            return ((bool)(results[0]));
        }
        
        public void AutoryzacjaKlientFiliaAsync(string fiks, string nr_kontrahenta_cyvedor, string nazwa_filli) {
            this.AutoryzacjaKlientFiliaAsync(fiks, nr_kontrahenta_cyvedor, nazwa_filli, null);
        }
        
        public void AutoryzacjaKlientFiliaAsync(string fiks, string nr_kontrahenta_cyvedor, string nazwa_filli, object userState) {
            if ((this.AutoryzacjaKlientFiliaOperationCompleted == null)) {
                this.AutoryzacjaKlientFiliaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAutoryzacjaKlientFiliaOperationCompleted);
            }
            this.InvokeAsync("AutoryzacjaKlientFilia", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        nazwa_filli}, this.AutoryzacjaKlientFiliaOperationCompleted, userState);
        }
        
        private void OnAutoryzacjaKlientFiliaOperationCompleted(object arg) {
            if ((this.AutoryzacjaKlientFiliaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AutoryzacjaKlientFiliaCompleted(this, new AutoryzacjaKlientFiliaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZarejestrujWydrukDokumentu", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ZarejestrujWydrukDokumentu(string fiks, string nr_cyvedor, string nr_dokumentu, System.DateTime data) {
            object[] results = this.Invoke("ZarejestrujWydrukDokumentu", new object[] {
                        fiks,
                        nr_cyvedor,
                        nr_dokumentu,
                        data});
            return ((bool)(results[0]));
        }
        
        public void ZarejestrujWydrukDokumentuAsync(string fiks, string nr_cyvedor, string nr_dokumentu, System.DateTime data) {
            this.ZarejestrujWydrukDokumentuAsync(fiks, nr_cyvedor, nr_dokumentu, data, null);
        }
        
        public void ZarejestrujWydrukDokumentuAsync(string fiks, string nr_cyvedor, string nr_dokumentu, System.DateTime data, object userState) {
            if ((this.ZarejestrujWydrukDokumentuOperationCompleted == null)) {
                this.ZarejestrujWydrukDokumentuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZarejestrujWydrukDokumentuOperationCompleted);
            }
            this.InvokeAsync("ZarejestrujWydrukDokumentu", new object[] {
                        fiks,
                        nr_cyvedor,
                        nr_dokumentu,
                        data}, this.ZarejestrujWydrukDokumentuOperationCompleted, userState);
        }
        
        private void OnZarejestrujWydrukDokumentuOperationCompleted(object arg) {
            if ((this.ZarejestrujWydrukDokumentuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZarejestrujWydrukDokumentuCompleted(this, new ZarejestrujWydrukDokumentuCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNoweFaktury", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable ZwrocNoweFaktury(string cyvedor, string fiks, string pin) {
            object[] results = this.Invoke("ZwrocNoweFaktury", new object[] {
                        cyvedor,
                        fiks,
                        pin});
            return ((System.Data.DataTable)(results[0]));
        }
        
        public void ZwrocNoweFakturyAsync(string cyvedor, string fiks, string pin) {
            this.ZwrocNoweFakturyAsync(cyvedor, fiks, pin, null);
        }
        
        public void ZwrocNoweFakturyAsync(string cyvedor, string fiks, string pin, object userState) {
            if ((this.ZwrocNoweFakturyOperationCompleted == null)) {
                this.ZwrocNoweFakturyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNoweFakturyOperationCompleted);
            }
            this.InvokeAsync("ZwrocNoweFaktury", new object[] {
                        cyvedor,
                        fiks,
                        pin}, this.ZwrocNoweFakturyOperationCompleted, userState);
        }
        
        private void OnZwrocNoweFakturyOperationCompleted(object arg) {
            if ((this.ZwrocNoweFakturyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNoweFakturyCompleted(this, new ZwrocNoweFakturyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocDaneFakturyDostawcy", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable ZwrocDaneFakturyDostawcy(string numerFaktury, string cyvedor, string fiks, string pin) {
            object[] results = this.Invoke("ZwrocDaneFakturyDostawcy", new object[] {
                        numerFaktury,
                        cyvedor,
                        fiks,
                        pin});
            return ((System.Data.DataTable)(results[0]));
        }
        
        public void ZwrocDaneFakturyDostawcyAsync(string numerFaktury, string cyvedor, string fiks, string pin) {
            this.ZwrocDaneFakturyDostawcyAsync(numerFaktury, cyvedor, fiks, pin, null);
        }
        
        public void ZwrocDaneFakturyDostawcyAsync(string numerFaktury, string cyvedor, string fiks, string pin, object userState) {
            if ((this.ZwrocDaneFakturyDostawcyOperationCompleted == null)) {
                this.ZwrocDaneFakturyDostawcyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocDaneFakturyDostawcyOperationCompleted);
            }
            this.InvokeAsync("ZwrocDaneFakturyDostawcy", new object[] {
                        numerFaktury,
                        cyvedor,
                        fiks,
                        pin}, this.ZwrocDaneFakturyDostawcyOperationCompleted, userState);
        }
        
        private void OnZwrocDaneFakturyDostawcyOperationCompleted(object arg) {
            if ((this.ZwrocDaneFakturyDostawcyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocDaneFakturyDostawcyCompleted(this, new ZwrocDaneFakturyDostawcyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocPozycjeFakturyDostawcy", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataTable ZwrocPozycjeFakturyDostawcy(long idFaktury, string cyvedor, string fiks, string pin) {
            object[] results = this.Invoke("ZwrocPozycjeFakturyDostawcy", new object[] {
                        idFaktury,
                        cyvedor,
                        fiks,
                        pin});
            return ((System.Data.DataTable)(results[0]));
        }
        
        public void ZwrocPozycjeFakturyDostawcyAsync(long idFaktury, string cyvedor, string fiks, string pin) {
            this.ZwrocPozycjeFakturyDostawcyAsync(idFaktury, cyvedor, fiks, pin, null);
        }
        
        public void ZwrocPozycjeFakturyDostawcyAsync(long idFaktury, string cyvedor, string fiks, string pin, object userState) {
            if ((this.ZwrocPozycjeFakturyDostawcyOperationCompleted == null)) {
                this.ZwrocPozycjeFakturyDostawcyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocPozycjeFakturyDostawcyOperationCompleted);
            }
            this.InvokeAsync("ZwrocPozycjeFakturyDostawcy", new object[] {
                        idFaktury,
                        cyvedor,
                        fiks,
                        pin}, this.ZwrocPozycjeFakturyDostawcyOperationCompleted, userState);
        }
        
        private void OnZwrocPozycjeFakturyDostawcyOperationCompleted(object arg) {
            if ((this.ZwrocPozycjeFakturyDostawcyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocPozycjeFakturyDostawcyCompleted(this, new ZwrocPozycjeFakturyDostawcyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PotwierdzenieOdbioruDokumentu", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PotwierdzenieOdbioruDokumentu(string numer, string cyvedor, string fiks, string pin) {
            this.Invoke("PotwierdzenieOdbioruDokumentu", new object[] {
                        numer,
                        cyvedor,
                        fiks,
                        pin});
        }
        
        public void PotwierdzenieOdbioruDokumentuAsync(string numer, string cyvedor, string fiks, string pin) {
            this.PotwierdzenieOdbioruDokumentuAsync(numer, cyvedor, fiks, pin, null);
        }
        
        public void PotwierdzenieOdbioruDokumentuAsync(string numer, string cyvedor, string fiks, string pin, object userState) {
            if ((this.PotwierdzenieOdbioruDokumentuOperationCompleted == null)) {
                this.PotwierdzenieOdbioruDokumentuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPotwierdzenieOdbioruDokumentuOperationCompleted);
            }
            this.InvokeAsync("PotwierdzenieOdbioruDokumentu", new object[] {
                        numer,
                        cyvedor,
                        fiks,
                        pin}, this.PotwierdzenieOdbioruDokumentuOperationCompleted, userState);
        }
        
        private void OnPotwierdzenieOdbioruDokumentuOperationCompleted(object arg) {
            if ((this.PotwierdzenieOdbioruDokumentuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PotwierdzenieOdbioruDokumentuCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocDaneArtykulu", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocDaneArtykulu(string cyvedor, string fiks, string[] lista) {
            object[] results = this.Invoke("ZwrocDaneArtykulu", new object[] {
                        cyvedor,
                        fiks,
                        lista});
            return ((string[])(results[0]));
        }
        
        public void ZwrocDaneArtykuluAsync(string cyvedor, string fiks, string[] lista) {
            this.ZwrocDaneArtykuluAsync(cyvedor, fiks, lista, null);
        }
        
        public void ZwrocDaneArtykuluAsync(string cyvedor, string fiks, string[] lista, object userState) {
            if ((this.ZwrocDaneArtykuluOperationCompleted == null)) {
                this.ZwrocDaneArtykuluOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocDaneArtykuluOperationCompleted);
            }
            this.InvokeAsync("ZwrocDaneArtykulu", new object[] {
                        cyvedor,
                        fiks,
                        lista}, this.ZwrocDaneArtykuluOperationCompleted, userState);
        }
        
        private void OnZwrocDaneArtykuluOperationCompleted(object arg) {
            if ((this.ZwrocDaneArtykuluCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocDaneArtykuluCompleted(this, new ZwrocDaneArtykuluCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/DajSlownikMarek", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] DajSlownikMarek(string jezyk) {
            object[] results = this.Invoke("DajSlownikMarek", new object[] {
                        jezyk});
            return ((string[])(results[0]));
        }
        
        public void DajSlownikMarekAsync(string jezyk) {
            this.DajSlownikMarekAsync(jezyk, null);
        }
        
        public void DajSlownikMarekAsync(string jezyk, object userState) {
            if ((this.DajSlownikMarekOperationCompleted == null)) {
                this.DajSlownikMarekOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDajSlownikMarekOperationCompleted);
            }
            this.InvokeAsync("DajSlownikMarek", new object[] {
                        jezyk}, this.DajSlownikMarekOperationCompleted, userState);
        }
        
        private void OnDajSlownikMarekOperationCompleted(object arg) {
            if ((this.DajSlownikMarekCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DajSlownikMarekCompleted(this, new DajSlownikMarekCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/DajSlownikGenerykow", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] DajSlownikGenerykow(string jezyk) {
            object[] results = this.Invoke("DajSlownikGenerykow", new object[] {
                        jezyk});
            return ((string[])(results[0]));
        }
        
        public void DajSlownikGenerykowAsync(string jezyk) {
            this.DajSlownikGenerykowAsync(jezyk, null);
        }
        
        public void DajSlownikGenerykowAsync(string jezyk, object userState) {
            if ((this.DajSlownikGenerykowOperationCompleted == null)) {
                this.DajSlownikGenerykowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDajSlownikGenerykowOperationCompleted);
            }
            this.InvokeAsync("DajSlownikGenerykow", new object[] {
                        jezyk}, this.DajSlownikGenerykowOperationCompleted, userState);
        }
        
        private void OnDajSlownikGenerykowOperationCompleted(object arg) {
            if ((this.DajSlownikGenerykowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DajSlownikGenerykowCompleted(this, new DajSlownikGenerykowCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStany", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStany(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocStany", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanyAsync(string fiks, string cyvedor, string pin) {
            this.ZwrocStanyAsync(fiks, cyvedor, pin, null);
        }
        
        public void ZwrocStanyAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.ZwrocStanyOperationCompleted == null)) {
                this.ZwrocStanyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanyOperationCompleted);
            }
            this.InvokeAsync("ZwrocStany", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.ZwrocStanyOperationCompleted, userState);
        }
        
        private void OnZwrocStanyOperationCompleted(object arg) {
            if ((this.ZwrocStanyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanyCompleted(this, new ZwrocStanyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNaglowkiLZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNaglowkiLZ(string cyvedor, string fiks, System.DateTime data_wprowadzenia) {
            object[] results = this.Invoke("ZwrocNaglowkiLZ", new object[] {
                        cyvedor,
                        fiks,
                        data_wprowadzenia});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNaglowkiLZAsync(string cyvedor, string fiks, System.DateTime data_wprowadzenia) {
            this.ZwrocNaglowkiLZAsync(cyvedor, fiks, data_wprowadzenia, null);
        }
        
        public void ZwrocNaglowkiLZAsync(string cyvedor, string fiks, System.DateTime data_wprowadzenia, object userState) {
            if ((this.ZwrocNaglowkiLZOperationCompleted == null)) {
                this.ZwrocNaglowkiLZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNaglowkiLZOperationCompleted);
            }
            this.InvokeAsync("ZwrocNaglowkiLZ", new object[] {
                        cyvedor,
                        fiks,
                        data_wprowadzenia}, this.ZwrocNaglowkiLZOperationCompleted, userState);
        }
        
        private void OnZwrocNaglowkiLZOperationCompleted(object arg) {
            if ((this.ZwrocNaglowkiLZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNaglowkiLZCompleted(this, new ZwrocNaglowkiLZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PobierzDaneLZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PobierzDaneLZ(string fiks, string cyvedor, int doksp_id) {
            object[] results = this.Invoke("PobierzDaneLZ", new object[] {
                        fiks,
                        cyvedor,
                        doksp_id});
            return ((string)(results[0]));
        }
        
        public void PobierzDaneLZAsync(string fiks, string cyvedor, int doksp_id) {
            this.PobierzDaneLZAsync(fiks, cyvedor, doksp_id, null);
        }
        
        public void PobierzDaneLZAsync(string fiks, string cyvedor, int doksp_id, object userState) {
            if ((this.PobierzDaneLZOperationCompleted == null)) {
                this.PobierzDaneLZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPobierzDaneLZOperationCompleted);
            }
            this.InvokeAsync("PobierzDaneLZ", new object[] {
                        fiks,
                        cyvedor,
                        doksp_id}, this.PobierzDaneLZOperationCompleted, userState);
        }
        
        private void OnPobierzDaneLZOperationCompleted(object arg) {
            if ((this.PobierzDaneLZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PobierzDaneLZCompleted(this, new PobierzDaneLZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZapiszPobranieDanychLZ", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ZapiszPobranieDanychLZ(string fiks, string cyvedor, int pobrane_id) {
            object[] results = this.Invoke("ZapiszPobranieDanychLZ", new object[] {
                        fiks,
                        cyvedor,
                        pobrane_id});
            return ((bool)(results[0]));
        }
        
        public void ZapiszPobranieDanychLZAsync(string fiks, string cyvedor, int pobrane_id) {
            this.ZapiszPobranieDanychLZAsync(fiks, cyvedor, pobrane_id, null);
        }
        
        public void ZapiszPobranieDanychLZAsync(string fiks, string cyvedor, int pobrane_id, object userState) {
            if ((this.ZapiszPobranieDanychLZOperationCompleted == null)) {
                this.ZapiszPobranieDanychLZOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZapiszPobranieDanychLZOperationCompleted);
            }
            this.InvokeAsync("ZapiszPobranieDanychLZ", new object[] {
                        fiks,
                        cyvedor,
                        pobrane_id}, this.ZapiszPobranieDanychLZOperationCompleted, userState);
        }
        
        private void OnZapiszPobranieDanychLZOperationCompleted(object arg) {
            if ((this.ZapiszPobranieDanychLZCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZapiszPobranieDanychLZCompleted(this, new ZapiszPobranieDanychLZCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/InformacjaOKontrahencie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string InformacjaOKontrahencie(string fiks, string nr_cyvedor) {
            object[] results = this.Invoke("InformacjaOKontrahencie", new object[] {
                        fiks,
                        nr_cyvedor});
            return ((string)(results[0]));
        }
        
        public void InformacjaOKontrahencieAsync(string fiks, string nr_cyvedor) {
            this.InformacjaOKontrahencieAsync(fiks, nr_cyvedor, null);
        }
        
        public void InformacjaOKontrahencieAsync(string fiks, string nr_cyvedor, object userState) {
            if ((this.InformacjaOKontrahencieOperationCompleted == null)) {
                this.InformacjaOKontrahencieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInformacjaOKontrahencieOperationCompleted);
            }
            this.InvokeAsync("InformacjaOKontrahencie", new object[] {
                        fiks,
                        nr_cyvedor}, this.InformacjaOKontrahencieOperationCompleted, userState);
        }
        
        private void OnInformacjaOKontrahencieOperationCompleted(object arg) {
            if ((this.InformacjaOKontrahencieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InformacjaOKontrahencieCompleted(this, new InformacjaOKontrahencieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZafakturujSprzedazKomisowa", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ZafakturujSprzedazKomisowa(string fiks, string cyvedor, string pin, string[] pozycje) {
            object[] results = this.Invoke("ZafakturujSprzedazKomisowa", new object[] {
                        fiks,
                        cyvedor,
                        pin,
                        pozycje});
            return ((string)(results[0]));
        }
        
        public void ZafakturujSprzedazKomisowaAsync(string fiks, string cyvedor, string pin, string[] pozycje) {
            this.ZafakturujSprzedazKomisowaAsync(fiks, cyvedor, pin, pozycje, null);
        }
        
        public void ZafakturujSprzedazKomisowaAsync(string fiks, string cyvedor, string pin, string[] pozycje, object userState) {
            if ((this.ZafakturujSprzedazKomisowaOperationCompleted == null)) {
                this.ZafakturujSprzedazKomisowaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZafakturujSprzedazKomisowaOperationCompleted);
            }
            this.InvokeAsync("ZafakturujSprzedazKomisowa", new object[] {
                        fiks,
                        cyvedor,
                        pin,
                        pozycje}, this.ZafakturujSprzedazKomisowaOperationCompleted, userState);
        }
        
        private void OnZafakturujSprzedazKomisowaOperationCompleted(object arg) {
            if ((this.ZafakturujSprzedazKomisowaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZafakturujSprzedazKomisowaCompleted(this, new ZafakturujSprzedazKomisowaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PobierzWzKomisowa", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PobierzWzKomisowa(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("PobierzWzKomisowa", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void PobierzWzKomisowaAsync(string fiks, string cyvedor, string pin) {
            this.PobierzWzKomisowaAsync(fiks, cyvedor, pin, null);
        }
        
        public void PobierzWzKomisowaAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.PobierzWzKomisowaOperationCompleted == null)) {
                this.PobierzWzKomisowaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPobierzWzKomisowaOperationCompleted);
            }
            this.InvokeAsync("PobierzWzKomisowa", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.PobierzWzKomisowaOperationCompleted, userState);
        }
        
        private void OnPobierzWzKomisowaOperationCompleted(object arg) {
            if ((this.PobierzWzKomisowaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PobierzWzKomisowaCompleted(this, new PobierzWzKomisowaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PobierzWZKomisoweDoSkanowania", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PobierzWZKomisoweDoSkanowania(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("PobierzWZKomisoweDoSkanowania", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void PobierzWZKomisoweDoSkanowaniaAsync(string fiks, string cyvedor, string pin) {
            this.PobierzWZKomisoweDoSkanowaniaAsync(fiks, cyvedor, pin, null);
        }
        
        public void PobierzWZKomisoweDoSkanowaniaAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.PobierzWZKomisoweDoSkanowaniaOperationCompleted == null)) {
                this.PobierzWZKomisoweDoSkanowaniaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPobierzWZKomisoweDoSkanowaniaOperationCompleted);
            }
            this.InvokeAsync("PobierzWZKomisoweDoSkanowania", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.PobierzWZKomisoweDoSkanowaniaOperationCompleted, userState);
        }
        
        private void OnPobierzWZKomisoweDoSkanowaniaOperationCompleted(object arg) {
            if ((this.PobierzWZKomisoweDoSkanowaniaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PobierzWZKomisoweDoSkanowaniaCompleted(this, new PobierzWZKomisoweDoSkanowaniaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/AnulujPobranieWZKomisowej", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AnulujPobranieWZKomisowej(string fiks, string cyvedor, string pin, string numer) {
            this.Invoke("AnulujPobranieWZKomisowej", new object[] {
                        fiks,
                        cyvedor,
                        pin,
                        numer});
        }
        
        public void AnulujPobranieWZKomisowejAsync(string fiks, string cyvedor, string pin, string numer) {
            this.AnulujPobranieWZKomisowejAsync(fiks, cyvedor, pin, numer, null);
        }
        
        public void AnulujPobranieWZKomisowejAsync(string fiks, string cyvedor, string pin, string numer, object userState) {
            if ((this.AnulujPobranieWZKomisowejOperationCompleted == null)) {
                this.AnulujPobranieWZKomisowejOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAnulujPobranieWZKomisowejOperationCompleted);
            }
            this.InvokeAsync("AnulujPobranieWZKomisowej", new object[] {
                        fiks,
                        cyvedor,
                        pin,
                        numer}, this.AnulujPobranieWZKomisowejOperationCompleted, userState);
        }
        
        private void OnAnulujPobranieWZKomisowejOperationCompleted(object arg) {
            if ((this.AnulujPobranieWZKomisowejCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AnulujPobranieWZKomisowejCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PobierzLZMuPa", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PobierzLZMuPa(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("PobierzLZMuPa", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void PobierzLZMuPaAsync(string fiks, string cyvedor, string pin) {
            this.PobierzLZMuPaAsync(fiks, cyvedor, pin, null);
        }
        
        public void PobierzLZMuPaAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.PobierzLZMuPaOperationCompleted == null)) {
                this.PobierzLZMuPaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPobierzLZMuPaOperationCompleted);
            }
            this.InvokeAsync("PobierzLZMuPa", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.PobierzLZMuPaOperationCompleted, userState);
        }
        
        private void OnPobierzLZMuPaOperationCompleted(object arg) {
            if ((this.PobierzLZMuPaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PobierzLZMuPaCompleted(this, new PobierzLZMuPaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocNiepobraneFakturyKomisowe", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocNiepobraneFakturyKomisowe(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocNiepobraneFakturyKomisowe", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void ZwrocNiepobraneFakturyKomisoweAsync(string fiks, string cyvedor, string pin) {
            this.ZwrocNiepobraneFakturyKomisoweAsync(fiks, cyvedor, pin, null);
        }
        
        public void ZwrocNiepobraneFakturyKomisoweAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.ZwrocNiepobraneFakturyKomisoweOperationCompleted == null)) {
                this.ZwrocNiepobraneFakturyKomisoweOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocNiepobraneFakturyKomisoweOperationCompleted);
            }
            this.InvokeAsync("ZwrocNiepobraneFakturyKomisowe", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.ZwrocNiepobraneFakturyKomisoweOperationCompleted, userState);
        }
        
        private void OnZwrocNiepobraneFakturyKomisoweOperationCompleted(object arg) {
            if ((this.ZwrocNiepobraneFakturyKomisoweCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocNiepobraneFakturyKomisoweCompleted(this, new ZwrocNiepobraneFakturyKomisoweCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocWartoscKomisu", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ZwrocWartoscKomisu(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocWartoscKomisu", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string)(results[0]));
        }
        
        public void ZwrocWartoscKomisuAsync(string fiks, string cyvedor, string pin) {
            this.ZwrocWartoscKomisuAsync(fiks, cyvedor, pin, null);
        }
        
        public void ZwrocWartoscKomisuAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.ZwrocWartoscKomisuOperationCompleted == null)) {
                this.ZwrocWartoscKomisuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocWartoscKomisuOperationCompleted);
            }
            this.InvokeAsync("ZwrocWartoscKomisu", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.ZwrocWartoscKomisuOperationCompleted, userState);
        }
        
        private void OnZwrocWartoscKomisuOperationCompleted(object arg) {
            if ((this.ZwrocWartoscKomisuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocWartoscKomisuCompleted(this, new ZwrocWartoscKomisuCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocSkasowanePozycjeKomis", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocSkasowanePozycjeKomis(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocSkasowanePozycjeKomis", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void ZwrocSkasowanePozycjeKomisAsync(string fiks, string cyvedor, string pin) {
            this.ZwrocSkasowanePozycjeKomisAsync(fiks, cyvedor, pin, null);
        }
        
        public void ZwrocSkasowanePozycjeKomisAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.ZwrocSkasowanePozycjeKomisOperationCompleted == null)) {
                this.ZwrocSkasowanePozycjeKomisOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocSkasowanePozycjeKomisOperationCompleted);
            }
            this.InvokeAsync("ZwrocSkasowanePozycjeKomis", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.ZwrocSkasowanePozycjeKomisOperationCompleted, userState);
        }
        
        private void OnZwrocSkasowanePozycjeKomisOperationCompleted(object arg) {
            if ((this.ZwrocSkasowanePozycjeKomisCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocSkasowanePozycjeKomisCompleted(this, new ZwrocSkasowanePozycjeKomisCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocDokumentyPoGUID", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocDokumentyPoGUID(string fiks, string cyvedor, string guid) {
            object[] results = this.Invoke("ZwrocDokumentyPoGUID", new object[] {
                        fiks,
                        cyvedor,
                        guid});
            return ((string[])(results[0]));
        }
        
        public void ZwrocDokumentyPoGUIDAsync(string fiks, string cyvedor, string guid) {
            this.ZwrocDokumentyPoGUIDAsync(fiks, cyvedor, guid, null);
        }
        
        public void ZwrocDokumentyPoGUIDAsync(string fiks, string cyvedor, string guid, object userState) {
            if ((this.ZwrocDokumentyPoGUIDOperationCompleted == null)) {
                this.ZwrocDokumentyPoGUIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocDokumentyPoGUIDOperationCompleted);
            }
            this.InvokeAsync("ZwrocDokumentyPoGUID", new object[] {
                        fiks,
                        cyvedor,
                        guid}, this.ZwrocDokumentyPoGUIDOperationCompleted, userState);
        }
        
        private void OnZwrocDokumentyPoGUIDOperationCompleted(object arg) {
            if ((this.ZwrocDokumentyPoGUIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocDokumentyPoGUIDCompleted(this, new ZwrocDokumentyPoGUIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocWszystkiePozycjeKomisowe", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocWszystkiePozycjeKomisowe(string fiks, string cyvedor, string pin) {
            object[] results = this.Invoke("ZwrocWszystkiePozycjeKomisowe", new object[] {
                        fiks,
                        cyvedor,
                        pin});
            return ((string[])(results[0]));
        }
        
        public void ZwrocWszystkiePozycjeKomisoweAsync(string fiks, string cyvedor, string pin) {
            this.ZwrocWszystkiePozycjeKomisoweAsync(fiks, cyvedor, pin, null);
        }
        
        public void ZwrocWszystkiePozycjeKomisoweAsync(string fiks, string cyvedor, string pin, object userState) {
            if ((this.ZwrocWszystkiePozycjeKomisoweOperationCompleted == null)) {
                this.ZwrocWszystkiePozycjeKomisoweOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocWszystkiePozycjeKomisoweOperationCompleted);
            }
            this.InvokeAsync("ZwrocWszystkiePozycjeKomisowe", new object[] {
                        fiks,
                        cyvedor,
                        pin}, this.ZwrocWszystkiePozycjeKomisoweOperationCompleted, userState);
        }
        
        private void OnZwrocWszystkiePozycjeKomisoweOperationCompleted(object arg) {
            if ((this.ZwrocWszystkiePozycjeKomisoweCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocWszystkiePozycjeKomisoweCompleted(this, new ZwrocWszystkiePozycjeKomisoweCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenyPH", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenyPH(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            object[] results = this.Invoke("ZwrocStanCenyPH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyPHAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            this.ZwrocStanCenyPHAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, null);
        }
        
        public void ZwrocStanCenyPHAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, object userState) {
            if ((this.ZwrocStanCenyPHOperationCompleted == null)) {
                this.ZwrocStanCenyPHOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyPHOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenyPH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor}, this.ZwrocStanCenyPHOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyPHOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyPHCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyPHCompleted(this, new ZwrocStanCenyPHCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZwrocStanCenyPHFilie", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZwrocStanCenyPHFilie(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            object[] results = this.Invoke("ZwrocStanCenyPHFilie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor});
            return ((string[])(results[0]));
        }
        
        public void ZwrocStanCenyPHFilieAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor) {
            this.ZwrocStanCenyPHFilieAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor, null);
        }
        
        public void ZwrocStanCenyPHFilieAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor, object userState) {
            if ((this.ZwrocStanCenyPHFilieOperationCompleted == null)) {
                this.ZwrocStanCenyPHFilieOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZwrocStanCenyPHFilieOperationCompleted);
            }
            this.InvokeAsync("ZwrocStanCenyPHFilie", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor}, this.ZwrocStanCenyPHFilieOperationCompleted, userState);
        }
        
        private void OnZwrocStanCenyPHFilieOperationCompleted(object arg) {
            if ((this.ZwrocStanCenyPHFilieCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZwrocStanCenyPHFilieCompleted(this, new ZwrocStanCenyPHFilieCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/ZamowTowaryPH", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ZamowTowaryPH(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc) {
            object[] results = this.Invoke("ZamowTowaryPH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc});
            return ((string[])(results[0]));
        }
        
        public void ZamowTowaryPHAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc) {
            this.ZamowTowaryPHAsync(fiks, nr_kontrahenta_cyvedor, lista_nr_cyvedor_ilosc, null);
        }
        
        public void ZamowTowaryPHAsync(string fiks, string nr_kontrahenta_cyvedor, string[] lista_nr_cyvedor_ilosc, object userState) {
            if ((this.ZamowTowaryPHOperationCompleted == null)) {
                this.ZamowTowaryPHOperationCompleted = new System.Threading.SendOrPostCallback(this.OnZamowTowaryPHOperationCompleted);
            }
            this.InvokeAsync("ZamowTowaryPH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        lista_nr_cyvedor_ilosc}, this.ZamowTowaryPHOperationCompleted, userState);
        }
        
        private void OnZamowTowaryPHOperationCompleted(object arg) {
            if ((this.ZamowTowaryPHCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ZamowTowaryPHCompleted(this, new ZamowTowaryPHCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/PotwierdzZamowieniePH", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PotwierdzZamowieniePH(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid) {
            object[] results = this.Invoke("PotwierdzZamowieniePH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid});
            return ((string[])(results[0]));
        }
        
        public void PotwierdzZamowieniePHAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid) {
            this.PotwierdzZamowieniePHAsync(fiks, nr_kontrahenta_cyvedor, zamowienie_guid, null);
        }
        
        public void PotwierdzZamowieniePHAsync(string fiks, string nr_kontrahenta_cyvedor, string zamowienie_guid, object userState) {
            if ((this.PotwierdzZamowieniePHOperationCompleted == null)) {
                this.PotwierdzZamowieniePHOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPotwierdzZamowieniePHOperationCompleted);
            }
            this.InvokeAsync("PotwierdzZamowieniePH", new object[] {
                        fiks,
                        nr_kontrahenta_cyvedor,
                        zamowienie_guid}, this.PotwierdzZamowieniePHOperationCompleted, userState);
        }
        
        private void OnPotwierdzZamowieniePHOperationCompleted(object arg) {
            if ((this.PotwierdzZamowieniePHCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PotwierdzZamowieniePHCompleted(this, new PotwierdzZamowieniePHCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://parts-wholesale.example/SprawdzWersje", RequestNamespace="http://parts-wholesale.example/", ResponseNamespace="http://parts-wholesale.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WersjaWS[] SprawdzWersje(string param) {
            object[] results = this.Invoke("SprawdzWersje", new object[] {
                        param});
            return ((WersjaWS[])(results[0]));
        }
        
        public void SprawdzWersjeAsync(string param) {
            this.SprawdzWersjeAsync(param, null);
        }
        
        public void SprawdzWersjeAsync(string param, object userState) {
            if ((this.SprawdzWersjeOperationCompleted == null)) {
                this.SprawdzWersjeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSprawdzWersjeOperationCompleted);
            }
            this.InvokeAsync("SprawdzWersje", new object[] {
                        param}, this.SprawdzWersjeOperationCompleted, userState);
        }
        
        private void OnSprawdzWersjeOperationCompleted(object arg) {
            if ((this.SprawdzWersjeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SprawdzWersjeCompleted(this, new SprawdzWersjeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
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
}
