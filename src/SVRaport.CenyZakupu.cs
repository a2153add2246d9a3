/*
 * Looks up purchase prices for stock entries with Dapper queries on the given connection, and
 * offers receivables-report overloads that fill in default arguments and forward to a longer
 * overload of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.Common;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;


namespace SelroTro.MotoDB
{
	public partial class SVRaport : SVDBManager
	{
		/// <summary>
		/// Returns the stored average purchase price when asked and it is nonzero; otherwise
		/// computes a quantity-weighted price from the source entries, for example 10 units at 5.00
		/// and 30 at 7.00, rate 1, give (50+210)/40 = 6.50.
		/// </summary>
		internal decimal GetPurchasePriceFor(int entryId, bool shouldCheckAverage, IDbConnection dbConnection)
		{
			decimal? purchasePrice = 0;
			if (shouldCheckAverage)
			{
				purchasePrice = Dapper.SqlMapper.QueryFirst<decimal?>(dbConnection, @"select POZ.SREDNIA_CENA_ZAKUPU from pozycja poz 
										where poz.poz_id = :entryId", new { entryId });
			}
			// A null average does not match the pattern 0, so it skips the fallback and the method
			// returns 0.
			if (purchasePrice is 0)
			{
				// With no source rows the SUMs are null, so the method returns 0.
				purchasePrice = Dapper.SqlMapper.QueryFirst<decimal?>(dbConnection, @"select round(sum(pz.cena*kurs*pzr.ilosc)/sum(pzr.ilosc),2) cena_zakupu 
                                        from pozycja pz 
                                            join pozycja_zrodlo pzr on pz.poz_id=pzr.pz_id and pzr.poz_id=:entryId
                                            join dokument_mag dm on dm.dokmag_id=pz.dokmag_id ", new { entryId });
			}

			return purchasePrice.GetValueOrDefault();
		}

		/// <summary>
		/// Sums price times rate times quantity over entries that point at the correction entry,
		/// which gives a total value, not a unit price; no such rows yields 0.
		/// </summary>
		internal decimal GetPurchasePriceForCorrectionEntry(int correctionPosId, IDbConnection dbConnection)
		{
			decimal? purchasePrice = default;
			purchasePrice = Dapper.SqlMapper.QueryFirst<decimal?>(dbConnection, @"SELECT SUM(pz.cena * dm.kurs * pz.ilosc)
									FROM pozycja p
									JOIN pozycja pz ON pz.poz_id_pzkfk = p.poz_id
									JOIN dokument_mag dm ON dm.dokmag_id = pz.dokmag_id
									WHERE p.poz_id = :correctionPosId", new { correctionPosId });

			return purchasePrice.GetValueOrDefault();
		}

    public DataTable ZwrocWierzytelnosciRaport(DateTime dataOd, DateTime dataDo, DateTime terminPlat, int kontr_id, MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia opcjaSplacenia, int[] filia, string rodzaj, bool aktywni_wszyscy, int nr_obslugi, string fiks, bool wgDatySplaty, int sposob_plat)
    {
      // Uses the current time as the report day.
      return this.ZwrocWierzytelnosciRaport(dataOd, dataDo, terminPlat, kontr_id, opcjaSplacenia, filia, rodzaj, aktywni_wszyscy, nr_obslugi, fiks, wgDatySplaty, sposob_plat, DateTime.Now);
    }

    public DataTable ZwrocWierzytelnosciRaport(DateTime dataOd, DateTime dataDo, DateTime terminPlat, int kontr_id, MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia opcjaSplacenia, int[] filia, string rodzaj, bool aktywni_wszyscy, int nr_obslugi, string fiks, bool wgDatySplaty, int sposob_plat, DateTime dzien)
    {
      // Defaults to no document id, invoice-number aggregation, false and -1 for both trailing
      // numbers.
      return this.ZwrocWierzytelnosciRaport(dataOd, dataDo, terminPlat, kontr_id, opcjaSplacenia, filia, rodzaj, aktywni_wszyscy, nr_obslugi, fiks, wgDatySplaty, sposob_plat, dzien, (string) null, MotoCls.WierzytelnosciAgregacja.RodzajAgregacji.NUMER_FAKTURY, false, -1, -1);
    }

    public DataTable ZwrocWierzytelnosciRaport(DateTime dataOd, DateTime dataDo, DateTime terminPlat, int kontr_id, MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia opcjaSplacenia, int[] filia, string rodzaj, bool aktywni_wszyscy, int nr_obslugi, string fiks, bool wgDatySplaty, int sposob_plat, DateTime dzien, string dokspId)
    {
      // Same defaults as the shorter overload, but keeps the given document id.
      return this.ZwrocWierzytelnosciRaport(dataOd, dataDo, terminPlat, kontr_id, opcjaSplacenia, filia, rodzaj, aktywni_wszyscy, nr_obslugi, fiks, wgDatySplaty, sposob_plat, dzien, dokspId, MotoCls.WierzytelnosciAgregacja.RodzajAgregacji.NUMER_FAKTURY, false, -1, -1);
    }
	}
}
