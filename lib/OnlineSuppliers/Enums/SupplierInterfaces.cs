namespace OnlineSuppliers.Enums
{
    /// <summary>Id of an online supplier's interface (dostawca_online.interfejs_id); ids without a name print as their number.</summary>
    public enum SupplierInterfaces
    {
    }
}
