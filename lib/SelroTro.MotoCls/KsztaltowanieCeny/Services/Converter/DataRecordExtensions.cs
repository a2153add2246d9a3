using System.Data;
namespace SelroTro.MotoCls.KsztaltowanieCeny.Services.Converter
{
    /// <summary>Reads of a data reader row by column name, for the price-shaping converters (done by SelroTro.Ogolne.DBExtensions).</summary>
    public static class DataRecordExtensions
    {
        /// <summary>The value of the named column (DBNull when NULL).</summary>
        public static object GetValue(this IDataRecord reader, string name) => global::SelroTro.Ogolne.DBExtensions.GetValue(reader, name);
    }
}
