/*
 * Adds no members, so the request carries only what UwierzytelnienieZadanie defines.
 */
namespace SelroTro.MotoDB.Serwis.LimityKupieckie
{
    public class DajDaneKupieckieZadanie : UwierzytelnienieZadanie
    {
    }
}
