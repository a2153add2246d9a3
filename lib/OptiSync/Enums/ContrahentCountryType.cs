/*
 * Country group of a contractor, sent as its number, 0 to 2.
 */
namespace OptiSync.Enums
{
    public enum ContrahentCountryType
    {
        Domestic = 0,
        Eu = 1,
        NonEu = 2,
    }
}
