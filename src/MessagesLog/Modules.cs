/*
 * Module tags for the message log; OptiSync is the zero default.
 */
namespace SelroTro.MotoDB.MessagesLog
{
    public enum Modules
    {
        OptiSync,
        OnlineSuppliers
    }
}
