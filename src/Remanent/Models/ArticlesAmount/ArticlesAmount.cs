/*
 * Three int ids kept in declared order with 4-byte packing, so the struct is 12 bytes.
 */
using System.Runtime.InteropServices;

namespace SelroTro.MotoDB.Remanent.Models.ArticlesAmount
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ArticlesAmount
    {
        public int ArticleId;
        public int LocalizationId;
        public int UserId;
    }
}
