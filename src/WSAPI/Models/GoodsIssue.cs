/*
 * Holds a goods issue document for the API. The constructor copies a header row read by the
 * repository and starts an empty entry list, which AddEntries then fills from line rows.
 */
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.WSAPI.Models
{
    public class GoodsIssue
    {
        public GoodsIssue(GoodsIssueHeaderDto item)
        {
            ID = item.ID;
            Number = item.Number;
            IssueDate = item.IssueDate;
            NetWorth = item.NetWorth;
            VatWorth = item.VatWorth;
            Notes = item.Notes;
            Entries = new List<GoodsIssueEntry>();
        }        

        public int ID { get; set; }
        public string Number { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal NetWorth { get; set; }
        public decimal VatWorth { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Computed on each read, not stored: net 100.00 with VAT 23.00 gives 123.00.
        /// </summary>
        public decimal GrossWorth { get { return NetWorth + VatWorth; } }

        public IList<GoodsIssueEntry> Entries { get; set; }

        /// <summary>
        /// Appends one GoodsIssueEntry per row without clearing Entries, so a second call
        /// duplicates the lines. A null list throws in the foreach.
        /// </summary>
        internal void AddEntries(IList<GoodsIssueEntryDto> entries)
        {
            foreach (GoodsIssueEntryDto entry in entries)
            {
                Entries.Add(new GoodsIssueEntry(entry));
            }
        }
    }

    public class GoodsIssueHeaderDto
    {
        public int ID { get; set; }
        public string Number { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal NetWorth { get; set; }
        public decimal VatWorth { get; set; }
        public string Notes { get; set; }
    }
}
