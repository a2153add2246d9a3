namespace SelroTro.MotoDB.WSMotoKlientRef
{
    // Data type of the WSMotoKlient proxy (SprawdzWersje): one application version as the service lists it,
    // the fields of the terminal_wersje rows (application, version number, path, date).
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://parts-wholesale.example/")]
    public partial class WersjaWS
    {
        public int WersjaId { get; set; }
        public string Aplikacja { get; set; }
        public string NrWersji { get; set; }
        public string SciezkaDoWersji { get; set; }
        public System.DateTime DataWersji { get; set; }
    }
}
