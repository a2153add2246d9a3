/*
 * Contractor role, serialized as its number; Both is 3, Recipient plus Supplier.
 */
namespace OptiSync.Enums
{
    public enum ContrahentType
    {
        None = 0,
        Recipient = 1,
        Supplier = 2,
        Both = 3,
    }
}
