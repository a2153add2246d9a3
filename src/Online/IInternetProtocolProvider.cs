/*
 * Returns an address string for a given host IP address string.
 */
namespace SelroTro.MotoDB.Online
{
    public interface IInternetProtocolProvider
    {
        string GetAddress(string hostIPAddress);
    }
}
