/*
 * Six named actions; NoAction is the zero default, so an unset value reads as NoAction.
 */
namespace SelroTro.MotoDB.InboundManagement.Models
{
    public enum DiffAction
    {
        NoAction,
        Send,
        Correction,
        Return,
        Invoice,
        Equal
    }
}
