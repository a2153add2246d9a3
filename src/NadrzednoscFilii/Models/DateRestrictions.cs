/*
 * Two stock states with fixed values: NoStock is 0, OnStock is 1.
 */
namespace SelroTro.MotoDB.NadrzednoscFilii.Models
{
    public enum DateRestrictions
    {
        NoStock = 0,
        OnStock = 1
    }
}
