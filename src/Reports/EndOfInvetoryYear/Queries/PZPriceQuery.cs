/*
 * Builds the SQL text for the end-of-inventory-year stock report, priced at each position's own
 * price, with one row per position and no grouping. Query joins the clause methods with newlines.
 * Here From holds the whole issued-quantity subquery zd, so Where carries only outer conditions.
 * Columns come from the input list, and warehouse and branch filters are appended as bind
 * parameters unless they are -1.
 */
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.ExceptionHandler;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models;
using System;
using System.Linq;

namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Queries
{
    /// <summary>
    /// Cena pz
    /// </summary>
    public class PZPriceQuery : IQueryBody
    {
        /// <summary>
        /// Select reads Columns without a null check, so Query needs a non-null value.
        /// </summary>
        private InputEOIYReportData _data;

        public PZPriceQuery(InputEOIYReportData data)
        {
            _data = data;
        }

        public string Query()
        {
            return Select() + Environment.NewLine +
                   From() + Environment.NewLine +
                   Where() + Environment.NewLine +
                   GroupBy() + Environment.NewLine +
                   OrderBy();
        }

        public string Select()
        {
            var sql = $"SELECT ";
            foreach (var col in _data.Columns)
            {
                sql += DecodeColumn(col) + ",";
            }

            // Cuts the comma after the last fragment. An empty column list leaves only "SELECT".
            return sql.Substring(0, sql.Length - 1);

        }

        private string DecodeColumn(Columns col)
        {
            switch (col)
            {
                case Columns.Prefiks: return " a.prefiks as Prefix ";
                case Columns.Indeks: return " a.indeks as Index ";
                // Per-position stock is the on-hand quantity plus the zd quantity, with nulls
                // taken as 0: 4 and 0 give 4. It is not summed because rows are not grouped.
                case Columns.Stan_calkowity: return " coalesce(p.ilosc_na_stanie,0) + coalesce(zd.ilosc,0) as StanCalkowity ";
                case Columns.Cena_netto: return " p.cena as CenaNetto ";
                case Columns.Wartośc_netto: return " '' as WartoscNetto ";
                case Columns.Jednostka_miary: return " jm.oznaczenie as JednostkaMiary ";
                case Columns.Dostawca_kontrahent: return " d.kontr_skrot as DostawcaKontrahent";
                case Columns.Numer_Pz: return " d.numer as NumerPz ";
                case Columns.Stawka_VAT: return " sv.procent_vat as StawkaVAT ";
                // Unlisted columns raise ReportException naming the column.
                default: throw new ReportException("Nie rozpoznano kolumny " + col.ToString());
            }
        }

        public string From()
        {
            // zd sums, per source position and warehouse, quantities from V and C documents whose
            // sales document is missing or has status Z. It is matched to the position and its
            // warehouse.
            return @" from

				   dokument_mag d,
				   artykul a,
                   s_jednostka_miary jm,
				   s_stawka_vat sv,
                   pozycja p left outer join
				   (select

					   Sum(pz.ilosc) ilosc,
					   Sum(round(p.cena * d.kurs, 2) * p.ilosc) wartosc_netto_pln,
					   pz.pz_id AS poz_id,
					   d.nr_magazynu

				 from
					   dokument_mag d join pozycja p on p.dokmag_id = d.dokmag_id left outer join dokument_sp ds on p.doksp_id = ds.doksp_id join

					   pozycja_zrodlo pz on pz.poz_id = p.poz_id

				 where

					   d.rodzaj in ('V', 'C')

					   AND coalesce(ds.status, 'Z') = 'Z'
GROUP BY pz.pz_id, d.nr_magazynu) zd on p.poz_id = zd.poz_id and zd.nr_magazynu = p.nr_magazynu_poz";
        }

        public string Where()
        {
            string sql = @" where d.rodzaj in ('B', 'P', 'A')
                and d.status = 'W'
                and p.dokmag_id = d.dokmag_id
                and p.art_id = a.art_id
                and a.nr_jednostki_miary = jm.nr_jednostki_miary
                and a.nr_stawki_vat = sv.nr_stawki_vat
and a.rodzaj <> 'U' 
AND coalesce(p.ilosc_na_stanie,0) + coalesce(zd.ilosc,0) <> 0";
            if (_data == null)
                return sql;

            // A value of -1 skips the filter. Otherwise the caller must bind :warehouseId, and
            // :branchId below.
            if (_data.WarehouseId != -1)
            {
                sql += " AND d.nr_magazynu = :warehouseId ";
            }

            if (_data.BranchId != -1)
            {
                sql += " AND d.filia_id = :branchId ";
            }

            return sql;
        }

        public string GroupBy()
        {
            // Empty, so Query emits a blank line between Where and OrderBy.
            return $"";
        }

        public string OrderBy()
        {
            return " order by a.prefiks, a.indeks ";
        }
    }
}
