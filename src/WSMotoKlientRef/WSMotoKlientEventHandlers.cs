namespace SelroTro.MotoDB.WSMotoKlientRef
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void AnulujPobranieWZKomisowejCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void AutoryzacjaKlientCompletedEventHandler(object sender, AutoryzacjaKlientCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void AutoryzacjaKlientFiliaCompletedEventHandler(object sender, AutoryzacjaKlientFiliaCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void DajSlownikGenerykowCompletedEventHandler(object sender, DajSlownikGenerykowCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void DajSlownikMarekCompletedEventHandler(object sender, DajSlownikMarekCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void InformacjaOKontrahencieCompletedEventHandler(object sender, InformacjaOKontrahencieCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void PobierzDaneLZCompletedEventHandler(object sender, PobierzDaneLZCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void PobierzLZMuPaCompletedEventHandler(object sender, PobierzLZMuPaCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void PobierzWZKomisoweDoSkanowaniaCompletedEventHandler(object sender, PobierzWZKomisoweDoSkanowaniaCompletedEventArgs e);
}
