/*
 * Formats history document headers from a running number and the current local month and year,
 * with the month not zero-padded. Three prefixes mark ordinary changes, reverted changes and
 * price-modifier changes.
 */
using System;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers
{
    internal class DocumentNameGenerator
    {
        internal string GenerateHistoryDocumentHeader(int nextNumber)
        {
            return string.Format("ZM/{0}/{1}/{2}",
                                nextNumber,
                                DateTime.Now.Month,
                                DateTime.Now.Year);
        }

        internal string GenerateHistoryDocumentHeader_revertChanges(int nextNumber)
        {
            return string.Format("Rev_ZM/{0}/{1}/{2}",
                                nextNumber,
                                DateTime.Now.Month,
                                DateTime.Now.Year);
        }

        internal string GenerateHistoryDocumentHeader_PriceModifier(int nextNumber, Decimal priceModifier)
        {
            // The modifier is a multiplier shown as a percentage: 1.15 gives "15.00", 1.05 gives
            // "05.00" and 0.9 gives "-10.00".
            Decimal PM = (priceModifier - 1) * 100;
            return string.Format("ZM_PM_{0}/{1}/{2}/{3}",
                                PM.ToString("00.00"),
                                nextNumber,
                                DateTime.Now.Month,
                                DateTime.Now.Year);
        }
    }
}
