/*
 * Builds a whole-period turnover summary from PostgreSQL. RaportCalosciowy runs a set sequence of
 * queries over sales documents (dokument_sp), warehouse documents (dokument_mag) and their
 * positions for one date range, optionally narrowed to a branch and a warehouse, and turns each
 * result into one pipe-separated text line. Simple document kinds are summed in SQL. Invoice kinds
 * F and G and correction kinds K and T are read row by row, priced in C# with staged rounding,
 * grouped per VAT rate in dictionaries keyed by conversion mode, and then folded into totals. All
 * lines go into one list in a set order, so callers read each field by its position.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB
{
    public partial class SVRaport : SVDBManager
    {
        public string[] RaportCalosciowy(DateTime dataOd, DateTime dataDo, int nrFili, int nr_magazynu, bool marzaNaUslugach)
        {
            // Every command below shares this connection, which is disposed when the using block
            // ends. Each reader is closed before the next command runs on the same connection.
            using (var conn = GetConnectionPostG())
            {
                // This branch filter fragment is spliced into the SQL text. It stays empty for 0,
                // and the :fiid parameter is added only when the fragment is present, so the text
                // and the parameters must change together. The fragment assumes the query aliases
                // its document table as d.
                var filial = "";
                if (nrFili != 0)
                {
                    filial = " and d.filia_id = :fiid ";
                }
                // This warehouse filter on the position's warehouse number follows the same
                // pattern as the branch fragment. It assumes positions are aliased poz.
                var magazyn = "";
                if (nr_magazynu != 0)
                {
                    magazyn = " and poz.nr_magazynu_poz = :nrmag ";
                }

                // Collects the result lines in output order. Each step below appends exactly one
                // line.
                var reply = new List<string>();

                // Sums quantity and value of posted positions on warehouse documents whose article
                // kind is not 'U'. The price is converted by the document rate and rounded to 2
                // places, then multiplied by quantity and rounded again. For example, price 3.335
                // at rate 1 rounds to 3.34, and times 3 that gives 10.02.
                var cmd = new PgSqlCommand($@"select sum(ilosc),sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2))
                                        from dokument_mag d,pozycja poz, artykul a 
                                        where d.dokmag_id = poz.dokmag_id
											and a.art_id = poz.art_id 
											and a.rodzaj <> 'U'
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                // Only the calendar date is passed. The SQL compares date(d.data_wystawienia), so
                // both ends of the range are inclusive whole days.
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                // The kind parameter is declared as Char here, and its value is set just before
                // execution.
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                // This test must mirror the fragment test above so that every placeholder spliced
                // into the text has a bound value.
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                // 'P' selects warehouse documents of this kind. Together with document status 'W'
                // and position status 'O', it decides which rows are summed.
                cmd.Parameters["rodz"].Value = 'P';
                // The timeout is set on this first command only. Commands created later keep the
                // provider default.
                cmd.CommandTimeout = 1800;
                var reader = cmd.ExecuteReader();
                // An aggregate without GROUP BY returns one row even when nothing matches. In that
                // case both sums are NULL, DBNull.ToString() yields an empty string, and the line
                // is just "|".
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(ilosc),sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2))
                                        from dokument_mag d,pozycja poz, artykul a 
                                        where d.dokmag_id = poz.dokmag_id
											and a.art_id = poz.art_id 
											and a.rodzaj = 'U'
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'P';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(ilosc), sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2))
                                        from dokument_sp d,pozycja poz 
                                        where d.doksp_id = poz.doksp_id
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'Z';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(ilosc),sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2))  
                                        from dokument_mag d, pozycja poz 
                                        where d.dokmag_id = poz.dokmag_id
                                             and d.dokmag_id not in (select  dokmag_id  from dokument_sp ds , pozycja poz where ds.doksp_id = poz.doksp_id and ds.rodzaj = 'J' and poz.status = 'O')
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat 
                                            and d.docelowo = 'N' {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'B';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(ilosc),sum(round(round(poz.cena * d.kurs,2) * poz.ilosc,2)) 
                                        from dokument_mag d,pozycja poz 
                                        where d.dokmag_id = poz.dokmag_id
                                            and d.rodzaj = :rodz
                                            and d.status = :dstat
                                            and poz.status =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'A';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(ilosc) , sum(round(round(poz.cena * ds.kurs,2) * poz.ilosc,2))
										from pozycja poz, dokument_sp ds where poz.doksp_id = ds.doksp_id 
										and POZ.zrodlo = 'F' 
										and poz.status = 'O' 										
										and poz.doksp_id in ( 
							select poz.doksp_id from dokument_mag d,pozycja poz , dokument_sp ds
                                        where d.dokmag_id = poz.dokmag_id
                                            and d.rodzaj = :rodz
                                            --and d.status = :dstat
											and poz.docelowo = :pdocel
                                            and poz.status =  :pstat 
											and ds.doksp_id = poz.doksp_id {filial} {magazyn} and date(ds.data_wystawienia) >= :dataOd and date(ds.data_wystawienia) <= :dataDo)", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                // No dstat parameter is added here, because the document-status condition in this
                // SQL is commented out.
                cmd.Parameters.AddWithValue("pstat", 'O');
                // This is the position docelowo value the inner query requires.
                cmd.Parameters.AddWithValue("pdocel", 'A');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'W';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                // Reads, row by row, the posted positions of documents of kind 'F' (the value is
                // set below) whose znacznik does not have bit 32 set. Branch and warehouse use the
                // 'column = :param or :param = 0' form, so both parameters are always bound and 0
                // disables the filter. The contractor is left-joined, so RODZAJ_KRAJ can be NULL.
                cmd = new PgSqlCommand(@"select
	poz.poz_id,
	poz.ilosc as ilosc,
	poz.cena,
	d.kurs,
	d.skonto,
	poz.nr_stawki_vat,
	sv.procent_vat,
	a.rodzaj,
	d.sposob_przelicz,
	poz.srednia_cena_zakupu,
	k.RODZAJ_KRAJ,
	a.prefiks,
	d.znacznik,
	d.data_wystawienia,
    a.litraz
from
	dokument_sp d left outer join kontrahent k on
	d.kontr_id = k.kontr_id join pozycja poz on
	d.doksp_id = poz.doksp_id join s_stawka_vat sv on
	poz.nr_stawki_vat = sv.nr_stawki_vat join artykul a on
	poz.art_id = a.art_id
where
	d.RODZAJ =:rodz
	and d.status =:dstat
	and POZ.STATUS =:pstat
	and(
		d.znacznik & 32
	)<> 32
	and(
		d.filia_id =:branchId
		or :branchId = 0
	)
	and(
		poz.nr_magazynu_poz = :depotId
		or :depotId = 0
	)
	  and date(d.data_wystawienia) between date(:dataOd) and date(:dataDo)
", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                // These are bound unconditionally, unlike the spliced fragments, because this SQL
                // always references them.
                cmd.Parameters.AddWithValue("branchId", nrFili);
                cmd.Parameters.AddWithValue("depotId", nr_magazynu);

                // Accumulators are keyed first by conversion mode ('F' or 'G') and then by VAT
                // rate id. FSpoz arrays hold [qty, value, purchase, vat %, REG value]; USpoz
                // (service articles) holds [qty, value, vat %, purchase]; USpozV (articles of kind
                // 'K') holds [qty, value, vat %]; FSpozV (contractors whose region is not 'K')
                // holds [qty, value, purchase, vat %]. The value is net for mode 'F' and gross for
                // mode 'G'.
                var FSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                var FSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                var USpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                var USpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                // Only the keys 'F' and 'G' are created. A sposob_przelicz value other than these
                // makes the dictionary indexer throw KeyNotFoundException.
                FSpoz['F'] = new Dictionary<int, decimal[]>();
                FSpoz['G'] = new Dictionary<int, decimal[]>();
                USpozV['F'] = new Dictionary<int, decimal[]>();
                USpozV['G'] = new Dictionary<int, decimal[]>();
                FSpozV['F'] = new Dictionary<int, decimal[]>();
                FSpozV['G'] = new Dictionary<int, decimal[]>();
                USpoz['F'] = new Dictionary<int, decimal[]>();
                USpoz['G'] = new Dictionary<int, decimal[]>();
                cmd.Parameters["rodz"].Value = 'F';
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Each row is one posted position. sposob_przelicz and rodzaj are reduced to
                    // their first character.
                    var skId = reader.GetInt32("poz_id");
                    var skuTowaru = reader.GetString("rodzaj")[0];
                    var sposobPrzelicz = reader.GetString("sposob_przelicz")[0];

                    var prefiks = reader.GetString("prefiks");

                    var ilosc = reader.GetDecimal("ilosc");
                    var pelnaCena = reader.GetDecimal("cena");
                    var kurs = reader.GetDecimal("kurs");
                    var skonto = reader.GetDecimal("skonto");
                    // Net value in the document rate after discount, rounded once. For example,
                    // price 10.00, quantity 3, rate 1 and skonto 5 give 10 × 3 × 1 × 0.95 = 28.50.
                    var wartoscSprzedazy = Math.Round(pelnaCena * ilosc * kurs * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);
                    var vatId = (int)reader.GetDecimal("nr_stawki_vat");
                    var vatProcent = reader.GetDecimal("procent_vat");
                    var sredniaCenaZakupu = reader.GetDecimal("srednia_cena_zakupu");
                    var litraz = reader.GetDecimal("litraz");
                    // Gross value rounded in four stages: the discounted unit price, the unit
                    // price with VAT, times quantity, then times rate. With the same example and
                    // 23 % VAT the stages give 9.50, then 11.685 rounded away from zero to 11.69,
                    // then 35.07, then 35.07. Because each stage is rounded, the result can differ
                    // from net × (1 + VAT).
                    var wartoscSprzedazyV = Math.Round(Math.Round(Math.Round(Math.Round(pelnaCena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);

                    // Net, gross, quantity and litraz are bundled here as the input for the
                    // purchase-value calculation.
                    var info = new TurnoverBasicInfo(wartoscSprzedazy, wartoscSprzedazyV, ilosc, litraz);
                    // A new calculator, over a repository on the same connection, is built for
                    // each row. Its result is added as-is into the purchase slot below.
                    var calculator = new PurchaseWorthCalculator(new PurchasePriceRepository(conn));
                    var wartoscZakupu = calculator.CalculatePositionPrice(skId, (ArticleKind)skuTowaru, info, marzaNaUslugach);
					
                    // The contractor region defaults to 'K' when the column is NULL. Any other
                    // first character also routes the row into the FSpozV group.
                    var spoleczenstwo = 'K';

                    if (!reader.IsDBNull("RODZAJ_KRAJ"))
						spoleczenstwo = reader.GetString("RODZAJ_KRAJ")[0];

                    // This is the value grouped per rate: net for mode 'F' and gross for mode 'G'.
                    // The later fold derives the other figure per rate.
                    var wartoscDoDzieleniaFS = wartoscSprzedazy;
                    if (sposobPrzelicz == 'G')
                        wartoscDoDzieleniaFS = wartoscSprzedazyV;

                    decimal wartoscDoDzieleniaFSZ = 0;
                    // For articles with prefix "REG" whose purchase value is exactly 0, the
                    // grouped value is also tracked separately. It becomes the fifth field of the
                    // totals line.
                    if (prefiks == "REG" && wartoscZakupu == 0)
                    {
                        wartoscDoDzieleniaFSZ = wartoscDoDzieleniaFS;
                    }

                    // The first row for a VAT rate id creates the array, and later rows add to it.
                    // The percentage in slot 3 comes from the row that created the array, and
                    // later rows with the same id leave it unchanged.
                    if (FSpoz[sposobPrzelicz].ContainsKey(vatId))
                    {
                        FSpoz[sposobPrzelicz][vatId][0] += ilosc;
                        FSpoz[sposobPrzelicz][vatId][1] += wartoscDoDzieleniaFS;
                        FSpoz[sposobPrzelicz][vatId][2] += wartoscZakupu;
                        FSpoz[sposobPrzelicz][vatId][4] += wartoscDoDzieleniaFSZ;
                    }
                    else
                    {
                        FSpoz[sposobPrzelicz].Add(vatId, new decimal[] { ilosc, wartoscDoDzieleniaFS, wartoscZakupu, vatProcent, wartoscDoDzieleniaFSZ });
                    }
                    // Service articles ('U') are counted again in their own group. The same row is
                    // still in FSpoz, so the groups overlap rather than partition the rows.
                    if (skuTowaru == 'U')
                    {
                        if (USpoz[sposobPrzelicz].ContainsKey(vatId))
                        {
                            USpoz[sposobPrzelicz][vatId][0] += ilosc;
                            USpoz[sposobPrzelicz][vatId][1] += wartoscDoDzieleniaFS;
                            USpoz[sposobPrzelicz][vatId][3] += wartoscZakupu;
                        }
                        else
                        {
                            USpoz[sposobPrzelicz].Add(vatId, new decimal[] { ilosc, wartoscDoDzieleniaFS, vatProcent, wartoscZakupu });
                        }
                    }
                    // Articles of kind 'K' go to a third group that carries no purchase value.
                    if (skuTowaru == 'K')
                    {
                        if (USpozV[sposobPrzelicz].ContainsKey(vatId))
                        {
                            USpozV[sposobPrzelicz][vatId][0] += ilosc;
                            USpozV[sposobPrzelicz][vatId][1] += wartoscDoDzieleniaFS;
                        }
                        else
                        {
                            USpozV[sposobPrzelicz].Add(vatId, new decimal[] { ilosc, wartoscDoDzieleniaFS, vatProcent });
                        }
                    }
                    // Rows whose contractor region is not 'K' are also collected, together with
                    // their purchase value.
                    if (spoleczenstwo != 'K')
                    {
                        if (FSpozV[sposobPrzelicz].ContainsKey(vatId))
                        {
                            FSpozV[sposobPrzelicz][vatId][0] += ilosc;
                            FSpozV[sposobPrzelicz][vatId][1] += wartoscDoDzieleniaFS;
                            FSpozV[sposobPrzelicz][vatId][2] += wartoscZakupu;
                        }
                        else
                        {
                            FSpozV[sposobPrzelicz].Add(vatId, new decimal[] { ilosc, wartoscDoDzieleniaFS, wartoscZakupu, vatProcent });
                        }
                    }
                }
                reader.Close();

                // These running totals are reused for every group below, and each block resets
                // them before folding. wwZakupu accumulates quantities from slot 0, and reg8
                // accumulates slot 4.
                decimal wwZakupu = 0, wwzVatSp = 0, wwzBezVatSp = 0, wwzBezVatZak = 0, reg8 = 0;

                // Mode 'F' stored net values, so net is summed and gross is rebuilt once per rate.
                // For example, 28.50 net at 23 % gives 35.055, which rounds to 35.06. Because
                // rounding happens per rate rather than per row, these gross totals can differ
                // from the sum of row gross values.
                foreach (var stawka in FSpoz['F'].Keys)
                {
                    wwZakupu += FSpoz['F'][stawka][0];
                    wwzBezVatZak += FSpoz['F'][stawka][2];
                    wwzBezVatSp += FSpoz['F'][stawka][1];
                    wwzVatSp += Math.Round(FSpoz['F'][stawka][1] * (1 + FSpoz['F'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += FSpoz['F'][stawka][4];
                }
                // Mode 'G' stored gross values, so gross is summed and net is derived once per
                // rate. For example, 35.07 / 1.23 = 28.5122, which rounds to 28.51.
                foreach (var stawka in FSpoz['G'].Keys)
                {
                    wwZakupu += FSpoz['G'][stawka][0];
                    wwzBezVatZak += FSpoz['G'][stawka][2];
                    wwzVatSp += FSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(FSpoz['G'][stawka][1] / (1 + FSpoz['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += FSpoz['G'][stawka][4];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString() + "|" + reg8.ToString());

                //suma Ilosc i wartość netto uslug

                wwZakupu = 0;
                // The services fold uses the same net and gross derivation, but here the
                // percentage sits in slot 2 and the purchase value in slot 3.
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in USpoz['F'].Keys)
                {
                    wwZakupu += USpoz['F'][stawka][0];
                    wwzBezVatSp += USpoz['F'][stawka][1];
                    wwzVatSp += Math.Round(USpoz['F'][stawka][1] * (1 + USpoz['F'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += USpoz['F'][stawka][3];
                }
                foreach (var stawka in USpoz['G'].Keys)
                {
                    wwZakupu += USpoz['G'][stawka][0];
                    wwzVatSp += USpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(USpoz['G'][stawka][1] / (1 + USpoz['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += USpoz['G'][stawka][3];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());
                //suma wartość klocow
                wwZakupu = 0;
                // Articles of kind 'K' carry no purchase value, so this fold produces only three
                // fields.
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                foreach (var stawka in USpozV['F'].Keys)
                {
                    wwZakupu += USpozV['F'][stawka][0];
                    wwzBezVatSp += USpozV['F'][stawka][1];
                    wwzVatSp += Math.Round(USpozV['F'][stawka][1] * (1 + USpozV['F'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                foreach (var stawka in USpozV['G'].Keys)
                {
                    wwZakupu += USpozV['G'][stawka][0];
                    wwzVatSp += USpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(USpozV['G'][stawka][1] / (1 + USpozV['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString());
                //suma FS podatników UE

                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in FSpozV['F'].Keys)
                {
                    wwZakupu += FSpozV['F'][stawka][0];
                    wwzBezVatSp += FSpozV['F'][stawka][1];
                    wwzBezVatZak += FSpozV['F'][stawka][2];
                    wwzVatSp += Math.Round(FSpozV['F'][stawka][1] * (1 + FSpozV['F'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                }
                foreach (var stawka in FSpozV['G'].Keys)
                {
                    wwZakupu += FSpozV['G'][stawka][0];
                    wwzVatSp += FSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(FSpozV['G'][stawka][1] / (1 + FSpozV['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += FSpozV['G'][stawka][2];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                // Accumulators for correction documents of kind 'K'. They use the same array
                // layouts as the invoice groups, but the slots hold differences (before minus
                // after) instead of amounts.
                var KSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                var KSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                var KUSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                var KUSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                KSpoz['F'] = new Dictionary<int, decimal[]>();
                KSpoz['G'] = new Dictionary<int, decimal[]>();
                KSpozV['F'] = new Dictionary<int, decimal[]>();
                KSpozV['G'] = new Dictionary<int, decimal[]>();
                KUSpozV['F'] = new Dictionary<int, decimal[]>();
                KUSpozV['G'] = new Dictionary<int, decimal[]>();
                KUSpoz['F'] = new Dictionary<int, decimal[]>();
                KUSpoz['G'] = new Dictionary<int, decimal[]>();

                // Selects correction positions (status 'K') on documents of kind 'K'; ilosc_przed
                // and cena_przed give the state before the correction. Unlike the invoice query,
                // there is no znacznik condition and the document kind is written into the SQL
                // rather than bound.
                cmd = new PgSqlCommand($@"
select
	poz_id poz_id,
	poz.koryg_id,
	poz.ilosc ilosc,
	poz.cena,
	d.kurs,
	d.skonto,
	poz.nr_stawki_vat,
	sv.procent_vat,
	a.rodzaj,
	d.sposob_przelicz,
	poz.srednia_cena_zakupu,
	k.RODZAJ_KRAJ,
	a.prefiks,
	ilosc_przed,
	cena_przed, 
	d.data_wystawienia
from
	dokument_sp d left outer join kontrahent k on
	d.kontr_id = k.kontr_id,
	pozycja poz,
	s_stawka_vat sv,
	artykul a
where
	D.DOKSP_ID = POZ.DOKSP_ID
	and poz.nr_stawki_vat = sv.nr_stawki_vat
	and a.art_id = poz.art_id
	and d.RODZAJ in('K')
	and d.status =:dstat
	and poz.status = 'K'
	and(
		d.filia_id =:branchId
		or :branchId = 0
	)
	and(
		poz.nr_magazynu_poz = :depotId
		or :depotId = 0
	)
	and date(d.data_wystawienia) between date(
		:dataOd
	) and date(
		:dataDo
	)
", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("branchId", nrFili);
                cmd.Parameters.AddWithValue("depotId", nr_magazynu);
                reader = cmd.ExecuteReader();
                // Each correction row contributes the change it made, priced with the document's
                // rate and discount.
                while (reader.Read())
                {
                    var skId = DBExtensions.GetInt(reader, "poz_id");
                    var sposobPrzelicz = reader.GetString("sposob_przelicz")[0];
                    var skuTowaru = reader.GetString("rodzaj")[0];
                    int korId = DBExtensions.GetInt(reader, "koryg_id");

                    var ilosc = reader.GetDecimal("ilosc");
                    var pelnaCena = reader.GetDecimal("cena");
                    var skonto = reader.GetDecimal("skonto");
                    var kurs = reader.GetDecimal("kurs");
                    var vatId = (int)reader.GetDecimal("nr_stawki_vat");
                    var vatProcent = reader.GetDecimal("procent_vat");

                    var prefiks = reader.GetString("prefiks");

                    // These are the price and quantity before the correction.
                    var giltCena = reader.GetDecimal("cena_przed");
                    var giltIlosc = reader.GetDecimal("ilosc_przed");

                    // The after-correction gross uses the same four-stage rounding as invoice
                    // rows, while the net on the next line is rounded once.
                    var wartoscSprzedazyV = Math.Round(Math.Round(Math.Round(Math.Round(pelnaCena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
                    var wartoscSprzedazy = Math.Round(pelnaCena * ilosc * kurs * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);
                    // The before-correction gross is rounded per unit, including the rate, and
                    // then multiplied by quantity without a further rounding. It is therefore
                    // staged differently from the after-correction gross above.
                    var giltWartoscV = Math.Round(giltCena * (1 - skonto / 100) * (1 + vatProcent / 100) * kurs, 2, MidpointRounding.AwayFromZero) * giltIlosc;
                    var giltWartosc = Math.Round(giltCena * giltIlosc * kurs * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);

                    // The purchase value of a correction position comes from a separate lookup by
                    // position id and is added as-is.
                    decimal wartoscZakupu = GetPurchasePriceForCorrectionEntry(skId, conn);

                    var spoleczenstwo = 'K';

                    if (!reader.IsDBNull("RODZAJ_KRAJ"))
                        spoleczenstwo = reader.GetString("RODZAJ_KRAJ")[0];


                    // Differences are taken as before minus after. For example, 3 units at 10.00
                    // corrected to 2 units, at rate 1 with no discount, give a quantity difference
                    // of 1 and a net difference of 30.00 − 20.00 = 10.00.
                    var roznicaIlosci = giltIlosc - ilosc;
                    var roznicaVatBezVatSp = giltWartosc - wartoscSprzedazy;
                    decimal wartoscDoDzieleniaKFZ = 0;
                    // The REG value is taken from the net difference before the mode 'G' switch
                    // below, so it stays net even for gross-mode documents.
                    if (prefiks == "REG" && wartoscZakupu == 0)
                    {
                        wartoscDoDzieleniaKFZ = roznicaVatBezVatSp;
                    }

                    // Mode 'G' groups gross differences instead, matching how the invoice groups
                    // store gross for that mode.
                    if (sposobPrzelicz == 'G')
                    {
                        roznicaVatBezVatSp = giltWartoscV - wartoscSprzedazyV;
                    }

                    // Grouping works as for invoices. The percentage is again taken from the row
                    // that first creates each rate entry.
                    if (KSpoz[sposobPrzelicz].ContainsKey(vatId))
                    {
                        KSpoz[sposobPrzelicz][vatId][0] += roznicaIlosci;
                        KSpoz[sposobPrzelicz][vatId][1] += roznicaVatBezVatSp;
                        KSpoz[sposobPrzelicz][vatId][2] += wartoscZakupu;
                        KSpoz[sposobPrzelicz][vatId][4] += wartoscDoDzieleniaKFZ;
                    }
                    else
                    {
                        KSpoz[sposobPrzelicz].Add(vatId, new decimal[] { roznicaIlosci, roznicaVatBezVatSp, wartoscZakupu, vatProcent, wartoscDoDzieleniaKFZ });
                    }

                    // Service corrections are counted again in their own group, overlapping KSpoz.
                    if (skuTowaru == 'U')
                    {
                        if (KUSpoz[sposobPrzelicz].ContainsKey(vatId))
                        {
                            KUSpoz[sposobPrzelicz][vatId][0] += roznicaIlosci;
                            KUSpoz[sposobPrzelicz][vatId][1] += roznicaVatBezVatSp;
                            KUSpoz[sposobPrzelicz][vatId][3] += wartoscZakupu;
                        }
                        else
                        {
                            KUSpoz[sposobPrzelicz].Add(vatId, new decimal[] { roznicaIlosci, roznicaVatBezVatSp, vatProcent, wartoscZakupu });
                        }
                    }
                    if (skuTowaru == 'K')
                    {
                        if (KUSpozV[sposobPrzelicz].ContainsKey(vatId))
                        {
                            KUSpozV[sposobPrzelicz][vatId][0] += roznicaIlosci;
                            KUSpozV[sposobPrzelicz][vatId][1] += roznicaVatBezVatSp;
                        }
                        else
                        {
                            KUSpozV[sposobPrzelicz].Add(vatId, new decimal[] { roznicaIlosci, roznicaVatBezVatSp, vatProcent });
                        }
                    }
                    // Rows whose contractor region is not 'K' are collected as for invoices.
                    if (spoleczenstwo != 'K')
                    {
                        if (KSpozV[sposobPrzelicz].ContainsKey(vatId))
                        {
                            KSpozV[sposobPrzelicz][vatId][0] += roznicaIlosci;
                            KSpozV[sposobPrzelicz][vatId][1] += roznicaVatBezVatSp;
                            KSpozV[sposobPrzelicz][vatId][2] += wartoscZakupu;
                        }
                        else
                        {
                            KSpozV[sposobPrzelicz].Add(vatId, new decimal[] { roznicaIlosci, roznicaVatBezVatSp, wartoscZakupu, vatProcent });
                        }
                    }
                }
                reader.Close();

                // These folds mirror the invoice folds: mode 'F' sums net and rebuilds gross,
                // while mode 'G' sums gross and derives net, each once per rate.
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                reg8 = 0;
                foreach (var stawka in KSpoz['F'].Keys)
                {
                    wwZakupu += KSpoz['F'][stawka][0];
                    wwzBezVatZak += KSpoz['F'][stawka][2];
                    wwzBezVatSp += KSpoz['F'][stawka][1];
                    wwzVatSp += Math.Round(KSpoz['F'][stawka][1] * (1 + KSpoz['F'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += KSpoz['F'][stawka][4];
                }
                foreach (var stawka in KSpoz['G'].Keys)
                {
                    wwZakupu += KSpoz['G'][stawka][0];
                    wwzBezVatZak += KSpoz['G'][stawka][2];
                    wwzVatSp += KSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KSpoz['G'][stawka][1] / (1 + KSpoz['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += KSpoz['G'][stawka][4];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString() + "|" + reg8.ToString());


                // suma ilosc i wartosc uslug
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in KUSpoz['F'].Keys)
                {
                    wwZakupu += KUSpoz['F'][stawka][0];
                    wwzBezVatSp += KUSpoz['F'][stawka][1];
                    wwzVatSp += Math.Round(KUSpoz['F'][stawka][1] * (1 + KUSpoz['F'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += KUSpoz['F'][stawka][3];
                }
                foreach (var stawka in KUSpoz['G'].Keys)
                {
                    wwZakupu += KUSpoz['G'][stawka][0];
                    wwzVatSp += KUSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KUSpoz['G'][stawka][1] / (1 + KUSpoz['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += KUSpoz['G'][stawka][3];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                //suma wartosc klocow
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                foreach (var stawka in KUSpozV['F'].Keys)
                {
                    wwZakupu += KUSpozV['F'][stawka][0];
                    wwzBezVatSp += KUSpozV['F'][stawka][1];
                    wwzVatSp += Math.Round(KUSpozV['F'][stawka][1] * (1 + KUSpozV['F'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                foreach (var stawka in KUSpozV['G'].Keys)
                {
                    wwZakupu += KUSpozV['G'][stawka][0];
                    wwzVatSp += KUSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KUSpozV['G'][stawka][1] / (1 + KUSpozV['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString());

                //suma K towarow dla EU
                wwZakupu = 0;
                wwzBezVatZak = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                foreach (var stawka in KSpozV['F'].Keys)
                {
                    wwZakupu += KSpozV['F'][stawka][0];
                    wwzBezVatSp += KSpozV['F'][stawka][1];
                    wwzBezVatZak += KSpozV['F'][stawka][2];
                    wwzVatSp += Math.Round(KSpozV['F'][stawka][1] * (1 + KSpozV['F'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                }
                foreach (var stawka in KSpozV['G'].Keys)
                {
                    wwZakupu += KSpozV['G'][stawka][0];
                    wwzVatSp += KSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KSpozV['G'][stawka][1] / (1 + KSpozV['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += KSpozV['G'][stawka][2];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                // New accumulators for documents of kind 'G'. Only the 'G' key is created, because
                // every row of this pass is stored under 'G' and sposob_przelicz is not read.
                FSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                FSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                USpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                USpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                FSpoz['G'] = new Dictionary<int, decimal[]>();
                USpozV['G'] = new Dictionary<int, decimal[]>();
                FSpozV['G'] = new Dictionary<int, decimal[]>();
                USpoz['G'] = new Dictionary<int, decimal[]>();

                // Selects posted positions of documents of kind 'G' whose znacznik lacks bit 32.
                // Positions are left-joined to their source entries and to the source PZ position
                // and document. A position with several sources yields one row per source with
                // that source's quantity; a position with no source yields one row with its own
                // quantity. cenaZPz is the source price converted by the source document's rate,
                // or 0 when there is no source.
                cmd = new PgSqlCommand($@"select poz.poz_id, coalesce (pzr.ilosc, poz.ilosc) ilosc,poz.cena ,poz.nr_stawki_vat,sv.procent_vat,a.rodzaj,d.kurs,	d.skonto,
									poz.srednia_cena_zakupu, k.RODZAJ_KRAJ , a.prefiks, coalesce(round(ppz.cena * dpz.kurs, 2), 0)  cenaZPz, d.data_wystawienia
								from 
									dokument_sp d left outer join kontrahent k on 
										d.kontr_id = k.kontr_id
									join pozycja poz on 
										d.doksp_id = poz.doksp_id  
									join s_stawka_vat sv on 
										poz.nr_stawki_vat = sv.nr_stawki_vat 
									join artykul a on 
										 poz.art_id = a.art_id
									left outer join POZYCJA_ZRODLO pzr on
										POZ.POZ_ID = PZR.POZ_ID
									LEFT OUTER JOIN POZYCJA ppz on 
										PZR.PZ_ID = PPZ.POZ_ID
									LEFT OUTER JOIN dokument_mag dpz on 
										ppz.dokmag_id = dpz.dokmag_id
									where 									
										 d.RODZAJ = :rodz
										and d.status = :dstat
										and POZ.STATUS =  :pstat 
										and (d.znacznik & 32) <> 32 {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'G';
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var sku = reader.GetString("rodzaj")[0];
                    var ilosc = reader.GetDecimal("ilosc");
                    var pelnaCena = reader.GetDecimal("cena");
                    var skonto = reader.GetDecimal("skonto");
                    var vatId = (int)reader.GetDecimal("nr_stawki_vat");
                    var vatProcent = reader.GetDecimal("procent_Vat");
                    var kurs = reader.GetDecimal("kurs");
                    var prefiks = reader.GetString("prefiks");
                    // The issue date decides which purchase price applies.
                    var vaeRef = reader.GetDateTime("data_wystawienia");

                    // The gross value uses the same four-stage rounding as invoice gross.
                    var wartoscSprzedazy = Math.Round(Math.Round(Math.Round(Math.Round(pelnaCena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
                    // Documents dated on or after CLOgolne.DataNowePrzeliczeniaPz use the source
                    // PZ unit price, and earlier ones use the position's stored average purchase
                    // price. Both are read with 0 as the default argument.
                    var wartoscZakupu = vaeRef >= CLOgolne.DataNowePrzeliczeniaPz ? DBExtensions.GetDecimal(reader, "cenaZPz", 0) : DBExtensions.GetDecimal(reader, "srednia_cena_zakupu", 0);
                    // The unit purchase price is multiplied by quantity and rounded to 2 places.
                    // For example, 4.125 × 2 = 8.25.
                    var wartoscZakupuIl = Math.Round(wartoscZakupu * ilosc, 2, MidpointRounding.AwayFromZero);
                    decimal wartoscDoDzieleniaFZ = 0;
                    // The REG value is derived here as net from the gross value. For example,
                    // 35.07 at 23 % gives 28.51.
                    if (prefiks == "REG" && wartoscZakupu == 0)
                    {
                        wartoscDoDzieleniaFZ = Math.Round(wartoscSprzedazy / (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero);
                    }

                    var spoleczenstwo = 'K';

                    if (!reader.IsDBNull("RODZAJ_KRAJ"))
                        spoleczenstwo = reader.GetString("RODZAJ_KRAJ")[0];

                    // The layouts match the F pass, and the value slot holds gross.
                    if (FSpoz['G'].ContainsKey(vatId))
                    {
                        FSpoz['G'][vatId][0] += ilosc;
                        FSpoz['G'][vatId][1] += wartoscSprzedazy;
                        FSpoz['G'][vatId][2] += wartoscZakupuIl;
                        FSpoz['G'][vatId][4] += wartoscDoDzieleniaFZ;
                    }
                    else
                    {
                        FSpoz['G'].Add(vatId, new decimal[] { ilosc, wartoscSprzedazy, wartoscZakupuIl, vatProcent, wartoscDoDzieleniaFZ });
                    }

                    if (sku == 'U')
                    {
                        if (USpoz['G'].ContainsKey(vatId))
                        {
                            USpoz['G'][vatId][0] += ilosc;
                            USpoz['G'][vatId][1] += wartoscSprzedazy;
                            USpoz['G'][vatId][3] += wartoscZakupuIl;
                        }
                        else
                        {
                            USpoz['G'].Add(vatId, new decimal[] { ilosc, wartoscSprzedazy, vatProcent, wartoscZakupuIl });
                        }
                    }

                    if (sku == 'K')
                    {
                        if (USpozV['G'].ContainsKey(vatId))
                        {
                            USpozV['G'][vatId][0] += ilosc;
                            USpozV['G'][vatId][1] += wartoscSprzedazy;
                        }
                        else
                        {
                            USpozV['G'].Add(vatId, new decimal[] { ilosc, wartoscSprzedazy, vatProcent });
                        }
                    }

                    if (spoleczenstwo != 'K')
                    {
                        if (FSpozV['G'].ContainsKey(vatId))
                        {
                            FSpozV['G'][vatId][0] += ilosc;
                            FSpozV['G'][vatId][1] += wartoscSprzedazy;
                            FSpozV['G'][vatId][2] += wartoscZakupuIl;
                        }
                        else
                        {
                            FSpozV['G'].Add(vatId, new decimal[] { ilosc, wartoscSprzedazy, wartoscZakupuIl, vatProcent });
                        }
                    }
                }
                reader.Close();

                //Suma ilosc i wartosc towarow FS
                wwZakupu = 0;
                // Only gross was stored, so net is derived once per rate as in the mode 'G' folds
                // above.
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                reg8 = 0;
                foreach (var stawka in FSpoz['G'].Keys)
                {
                    wwZakupu += FSpoz['G'][stawka][0];
                    wwzBezVatZak += FSpoz['G'][stawka][2];
                    wwzVatSp += FSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(FSpoz['G'][stawka][1] / (1 + FSpoz['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += FSpoz['G'][stawka][4];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString() + "|" + reg8.ToString());

                //Suma ilosc i wartosc uslug FS
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in USpoz['G'].Keys)
                {
                    wwZakupu += USpoz['G'][stawka][0];
                    wwzVatSp += USpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(USpoz['G'][stawka][1] / (1 + USpoz['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += USpoz['G'][stawka][3];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                //Suma ilosc i wartosc klockow
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                foreach (var stawka in USpozV['G'].Keys)
                {
                    wwZakupu += USpozV['G'][stawka][0];
                    wwzVatSp += USpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(USpozV['G'][stawka][1] / (1 + USpozV['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString());

                //Suma ilosc i wartosc FS towarow EU
                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in FSpozV['G'].Keys)
                {
                    wwZakupu += FSpozV['G'][stawka][0];
                    wwzVatSp += FSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(FSpozV['G'][stawka][1] / (1 + FSpozV['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += FSpozV['G'][stawka][2];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                // Fresh accumulators for correction documents of kind 'T', again keyed only by
                // 'G'.
                KSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                KSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                KUSpoz = new Dictionary<char, Dictionary<int, decimal[]>>();
                KUSpozV = new Dictionary<char, Dictionary<int, decimal[]>>();
                KSpoz['G'] = new Dictionary<int, decimal[]>();
                KUSpozV['G'] = new Dictionary<int, decimal[]>();
                KSpozV['G'] = new Dictionary<int, decimal[]>();
                KUSpoz['G'] = new Dictionary<int, decimal[]>();

                // Selects correction positions (status 'K') on documents of kind 'T' (bound
                // below). This query uses the spliced branch and warehouse fragments.
                cmd = new PgSqlCommand($@"select poz.poz_id , poz.koryg_id,poz.ilosc ilosc ,d.kurs,d.skonto, poz.nr_stawki_vat,sv.procent_vat,a.rodzaj,poz.cena,
									poz.srednia_cena_zakupu, k.RODZAJ_KRAJ,a.prefiks  , ilosc_przed, cena_przed, d.data_wystawienia
						from dokument_sp d left outer join kontrahent k on d.kontr_id = k.kontr_id,
										pozycja poz , s_stawka_vat sv,artykul a
					where  d.doksp_id = poz.doksp_id 
						and poz.nr_stawki_vat = sv.nr_stawki_vat 
						and poz.art_id = a.art_id
						and d.RODZAJ = :rodz
						and d.status = :dstat 
						and poz.status = 'K'{filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'T';
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var skId = DBExtensions.GetInt(reader, "poz_id");

                    var skuTowaru = reader.GetString("rodzaj")[0];

                    var ilosc = reader.GetDecimal("ilosc");
                    var pelnaCena = reader.GetDecimal("cena");
                    var skonto = reader.GetDecimal("skonto");
                    var kurs = reader.GetDecimal("kurs");
                    var vatId = (int)reader.GetDecimal("nr_stawki_vat");
                    var vatProcent = reader.GetDecimal("procent_vat");

                    var prefiks = reader.GetString("prefiks");

                    var giltCena = reader.GetDecimal("cena_przed");
                    var giltIlosc = reader.GetDecimal("ilosc_przed");

                    int korId = DBExtensions.GetInt(reader, "koryg_id");
                    // This gross difference runs each side through the four-stage rounding before
                    // subtracting. For example, 3 × 10.00 before and 2 × 10.00 after, at 23 % VAT,
                    // rate 1 and no discount, give 36.90 − 24.60 = 12.30.
                    var roznicaVatBezVatSp = Math.Round(Math.Round(Math.Round(Math.Round(giltCena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero) * giltIlosc, 2, MidpointRounding.AwayFromZero) * kurs,
                        2, MidpointRounding.AwayFromZero) - Math.Round(Math.Round(Math.Round(Math.Round(pelnaCena * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero) * (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);

                    // The purchase value comes from the correction lookup, as for K corrections.
                    var wartoscZakupu = GetPurchasePriceForCorrectionEntry(skId, conn);

                    var spoleczenstwo = 'K';

                    if (!reader.IsDBNull("RODZAJ_KRAJ"))
                        spoleczenstwo = reader.GetString("RODZAJ_KRAJ")[0];

                    // The REG value is derived as net from the gross difference. For example,
                    // 12.30 / 1.23 = 10.00.
                    decimal wartoscDoDzieleniaFZ = 0;
                    if (prefiks == "REG" && wartoscZakupu == 0)
                    {
                        wartoscDoDzieleniaFZ = Math.Round(roznicaVatBezVatSp / (1 + vatProcent / 100), 2, MidpointRounding.AwayFromZero);
                    }

                    // The quantity difference is before minus after and is computed inline for
                    // each group.
                    if (KSpoz['G'].ContainsKey(vatId))
                    {
                        KSpoz['G'][vatId][0] += giltIlosc - ilosc;
                        KSpoz['G'][vatId][1] += roznicaVatBezVatSp;
                        KSpoz['G'][vatId][2] += wartoscZakupu;
                        KSpoz['G'][vatId][4] += wartoscDoDzieleniaFZ;
                    }
                    else
                    {
                        KSpoz['G'].Add(vatId, new decimal[] { giltIlosc - ilosc, roznicaVatBezVatSp, wartoscZakupu, vatProcent, wartoscDoDzieleniaFZ });
                    }

                    if (skuTowaru == 'U')
                    {
                        if (KUSpoz['G'].ContainsKey(vatId))
                        {
                            KUSpoz['G'][vatId][0] += giltIlosc - ilosc;
                            KUSpoz['G'][vatId][1] += roznicaVatBezVatSp;
                            KUSpoz['G'][vatId][3] += wartoscZakupu;
                        }
                        else
                        {
                            KUSpoz['G'].Add(vatId, new decimal[] { giltIlosc - ilosc, roznicaVatBezVatSp, vatProcent, wartoscZakupu });
                        }
                    }
                    if (skuTowaru == 'K')
                    {
                        if (KUSpozV['G'].ContainsKey(vatId))
                        {
                            KUSpozV['G'][vatId][0] += giltIlosc - ilosc;
                            KUSpozV['G'][vatId][1] += roznicaVatBezVatSp;
                        }
                        else
                        {
                            KUSpozV['G'].Add(vatId, new decimal[] { giltIlosc - ilosc, roznicaVatBezVatSp, vatProcent });
                        }
                    }
                    if (spoleczenstwo != 'K')
                    {
                        if (KSpozV['G'].ContainsKey(vatId))
                        {
                            KSpozV['G'][vatId][0] += giltIlosc - ilosc;
                            KSpozV['G'][vatId][1] += roznicaVatBezVatSp;
                            KSpozV['G'][vatId][2] += wartoscZakupu;
                        }
                        else
                        {
                            KSpozV['G'].Add(vatId, new decimal[] { giltIlosc - ilosc, roznicaVatBezVatSp, wartoscZakupu, vatProcent });
                        }
                    }
                }
                reader.Close();

                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                reg8 = 0;
                foreach (var stawka in KSpoz['G'].Keys)
                {
                    wwZakupu += KSpoz['G'][stawka][0];
                    wwzBezVatZak += KSpoz['G'][stawka][2];
                    wwzVatSp += KSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KSpoz['G'][stawka][1] / (1 + KSpoz['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    reg8 += KSpoz['G'][stawka][4];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString() + "|" + reg8.ToString());

                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in KUSpoz['G'].Keys)
                {
                    wwZakupu += KUSpoz['G'][stawka][0];
                    wwzVatSp += KUSpoz['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KUSpoz['G'][stawka][1] / (1 + KUSpoz['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += KUSpoz['G'][stawka][3];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                foreach (var stawka in KUSpozV['G'].Keys)
                {
                    wwZakupu += KUSpozV['G'][stawka][0];
                    wwzVatSp += KUSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KUSpozV['G'][stawka][1] / (1 + KUSpozV['G'][stawka][2] / 100), 2, MidpointRounding.AwayFromZero);
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString());

                wwZakupu = 0;
                wwzBezVatSp = 0;
                wwzVatSp = 0;
                wwzBezVatZak = 0;
                foreach (var stawka in KSpozV['G'].Keys)
                {
                    wwZakupu += KSpozV['G'][stawka][0];
                    wwzVatSp += KSpozV['G'][stawka][1];
                    wwzBezVatSp += Math.Round(KSpozV['G'][stawka][1] / (1 + KSpozV['G'][stawka][3] / 100), 2, MidpointRounding.AwayFromZero);
                    wwzBezVatZak += KSpozV['G'][stawka][2];
                }
                reply.Add(wwZakupu.ToString() + "|" + wwzBezVatSp.ToString() + "|" + wwzVatSp.ToString() + "|" + wwzBezVatZak.ToString());

                cmd = new PgSqlCommand($@"select sum(poz.ilosc),sum(round(poz.ilosc * poz.cena * d.kurs ,2))
									from dokument_sp d, pozycja poz
									where d.doksp_id = poz.doksp_id 
										  and d.RODZAJ = :rodz
										  and d.status = :dstat
										  and POZ.STATUS =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'R';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(poz.ilosc),sum(round(poz.ilosc * poz.cena * d.kurs ,2))
									from dokument_sp d, pozycja poz
									where d.doksp_id = poz.doksp_id 
										  and d.RODZAJ = :rodz
										  and d.status = :dstat
										  and POZ.STATUS =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'N';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                cmd = new PgSqlCommand($@"select sum(poz.ilosc),sum(round(poz.ilosc * poz.cena * d.kurs ,2))
									from dokument_mag d, pozycja poz
									where d.dokmag_id = poz.dokmag_id 
										  and d.RODZAJ = :rodz
										  and d.status = :dstat
										  and POZ.STATUS =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'Y';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                //oddzielonie lu na dostawie

                //FS - bez EURO
                cmd = new PgSqlCommand($@"select sum(poz.ilosc),sum(round(round(poz.ilosc * poz.cena * d.kurs ,2) *(1-skonto/100),2)) ,
										sum(round(round(round(poz.ilosc * poz.cena * d.kurs ,2) *(1-skonto/100),2) * (1+SV.PROCENT_VAT/100),2)),
										sum(round(ilosc * POZ.SREDNIA_CENA_ZAKUPU,2))
                                    from dokument_sp d, pozycja poz ,S_STAWKA_VAT sv, artykul a
                                    where d.doksp_id = poz.doksp_id 
										 and POZ.NR_STAWKI_VAT = sv.nr_stawki_vat
                                          and d.RODZAJ in ('F','G')
                                          and poz.art_id = a.art_id 
                                          and d.status = :dstat
                                          and POZ.STATUS =  :pstat 
										  and (d.znacznik & 32) = 32 
                                          and a.rodzaj = 'U'
                                          and(
											d.filia_id =:branchId
											or :branchId = 0
										)
										and(
											poz.nr_magazynu_poz =:depotId
											or :depotId = 0
										)
					 and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                // Selects posted service positions on documents of kind 'F' or 'G' whose znacznik
                // does have bit 32. Net rounds the converted value and then the discounted value;
                // gross rounds once more after adding VAT; purchase is quantity × average purchase
                // price, rounded.
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                cmd.Parameters.AddWithValue("branchId", nrFili);
                cmd.Parameters.AddWithValue("depotId", nr_magazynu);
                reader = cmd.ExecuteReader();

                decimal iloscFS = 0;
                decimal wartoscZakFS = 0;
                decimal wartoscSprBezVatFs = 0;
                decimal wartoscSprZVatFS = 0;

                // NULL sums, which occur when no rows match, are read as 0 so that the additions
                // after the next query stay valid.
                if (reader.Read())
                {
                    iloscFS = reader.IsDBNull(0) ? 0 : reader.GetDecimal(0);
                    wartoscSprBezVatFs = reader.IsDBNull(1) ? 0 : reader.GetDecimal(1);
                    wartoscSprZVatFS = reader.IsDBNull(2) ? 0 : reader.GetDecimal(2);
                    wartoscZakFS = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3);
                }
                reader.Close();

                //FS - PZ
                cmd = new PgSqlCommand($@"select sum(pzr.ilosc),sum(round(round(pzr.ilosc * poz.cena * d.kurs ,2) *(1-d.skonto/100),2)) ,
                                        sum(round(round(round(pzr.ilosc * poz.cena * d.kurs ,2) *(1-d.skonto/100),2) * (1+SV.PROCENT_VAT/100),2)),
                                        sum(pzr.ilosc * round(pozpz.cena * pz.kurs ,2))
                                    from dokument_sp d, pozycja poz ,S_STAWKA_VAT sv, POZYCJA_ZRODLO pzr, pozycja pozpz, dokument_mag pz
                                    where d.doksp_id = poz.doksp_id 
                                         and POZ.NR_STAWKI_VAT = sv.nr_stawki_vat
                                         and poz.poz_id = PZR.POZ_ID
                                         and PZR.PZ_ID = pozpz.poz_id  
                                         and pozpz.dokmag_id = pz.dokmag_id 
                                         and d.RODZAJ in ('F','G')
                                         and d.status = :dstat
                                         and POZ.STATUS = :pstat 
                                         and (d.znacznik & 32) = 32 
                                         and(
											d.filia_id =:branchId
											or :branchId = 0
										)
										and(
											poz.nr_magazynu_poz =:depotId
											or :depotId = 0
										)
	 
										 and poz.poz_id in (select poz.koryg_id
											from  pozycja poz, dokument_sp ds
											where 
												poz.doksp_id = ds.doksp_id                                            
												and ds.status = 'W'
												and DS.RODZAJ = 'J'
												and POZ.STATUS = 'K'  
												and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo)", conn);

                // The second part covers the same flagged F/G documents, taking quantity from each
                // source entry and the purchase value from the source PZ price converted by its
                // document rate. Only positions referenced by koryg_id from correction positions
                // on 'W'-status documents of kind 'J' are included, and the date range sits inside
                // that subquery.
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                cmd.Parameters.AddWithValue("branchId", nrFili);
                cmd.Parameters.AddWithValue("depotId", nr_magazynu);
                reader = cmd.ExecuteReader();

                // These sums are added to the totals from the first part.
                if (reader.Read())
                {
                    iloscFS += reader.IsDBNull(0) ? 0 : reader.GetDecimal(0);
                    wartoscSprBezVatFs += reader.IsDBNull(1) ? 0 : reader.GetDecimal(1);
                    wartoscSprZVatFS += reader.IsDBNull(2) ? 0 : reader.GetDecimal(2);
                    wartoscZakFS += reader.IsDBNull(3) ? 0 : reader.GetDecimal(3);
                }
                reader.Close();

                //FS - bez EURO
                reply.Add(iloscFS + "|" + wartoscSprBezVatFs + "|" + wartoscSprZVatFS + "|" + wartoscZakFS);

                //klocki FS
                cmd = new PgSqlCommand($@"select sum(poz.ilosc),sum(round(round(poz.ilosc * poz.cena * d.kurs ,2) *(1-ds.skonto/100),2))
                                    from dokument_mag d, pozycja poz, dokument_sp ds
                                    where d.dokmag_id = poz.dokmag_id 
                                          and poz.doksp_id = ds.doksp_id  
                                          and d.RODZAJ = :rodz
                                          and d.status = :dstat
                                          and DS.RODZAJ = 'J'
                                          and POZ.STATUS =  :pstat {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodz", PgSqlType.Char);
                cmd.Parameters.AddWithValue("dstat", 'W');
                cmd.Parameters.AddWithValue("pstat", 'O');
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                cmd.Parameters["rodz"].Value = 'B';
                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                //Dolew

                cmd = new PgSqlCommand($@"select sum((ilosc_przed - ilosc)),sum(((ilosc_przed * cena_przed) - (ilosc * cena))*(1-skonto/100)*d.kurs) 
                        from dokument_sp d, pozycja poz ,artykul a
                                            where D.DOKSP_ID = POZ.DOKSP_ID 
                                            and a.art_id = poz.art_id
                                            and d.RODZAJ = 'J'
                                            and d.status = 'W'
                                            and poz.status = 'K' 
                                            and a.rodzaj = 'U' {filial} {magazyn} and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                if (nr_magazynu != 0)
                {
                    cmd.Parameters.AddWithValue("nrmag", nr_magazynu);
                }

                reader = cmd.ExecuteReader();
                reader.Read();
                reply.Add(reader[0].ToString() + "|" + reader[1].ToString());
                reader.Close();

                //ilosc faktur FS z kontrahentami uz z PL
                cmd = new PgSqlCommand(@"select count(D.DOKSP_ID), K.RODZAJ_KRAJ
							from dokument_sp d left outer join kontrahent k on d.kontr_id = k.kontr_id
							where 
								d.RODZAJ = 'F'
								and (d.znacznik & 32) <> 32  " + filial + @"and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo
								group by rodzaj_kraj", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                // Each row becomes a "count|region" entry, and entries are joined by '$'. A NULL
                // region from the left join shows up as an empty field.
                var sb = new StringBuilder();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sb.Append(reader[0] + "|" + reader[1]);
                    sb.Append('$');
                }
                // Drops the trailing separator. With no rows the builder stays empty, and the line
                // is an empty string.
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                reply.Add(sb.ToString());

                //ilosc faktur FZ z kontrahentami uz z PL

                cmd = new PgSqlCommand(@"select count(D.DOKSP_ID), K.RODZAJ_KRAJ
							from dokument_sp d left outer join kontrahent k on d.kontr_id = k.kontr_id
							where 
								d.RODZAJ = 'F'
								and (d.znacznik & 32) = 32  " + filial + @"and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo
								group by rodzaj_kraj", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                sb = new StringBuilder();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sb.Append(reader[0] + "|" + reader[1]);
                    sb.Append('$');
                }
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                reply.Add(sb.ToString());


                //ilosc korekt sprzedarzy z kontrahentami uz z PL
                cmd = new PgSqlCommand(@"select count(KZ.ZBIORCZA_ID), K.RODZAJ_KRAJ  
							from KOREKTA_ZBIORCZA kz , kontrahent k
							 where KZ.KONTR_ID = k.kontr_id
							   and date(KZ.DATA_WYSTAWIENIA) >= :dataOd
							   and date(kz.data_wystawienia) <= :dataDo  " + filial.Replace("d.filia_id", "kz.filia_id") +
                " group by k.rodzaj_kraj", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                sb = new StringBuilder();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sb.Append(reader[0] + "|" + reader[1]);
                    sb.Append('$');
                }
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                reply.Add(sb.ToString());

                //ilosc faktur Dostawa z kontrahentami uz z PL

                cmd = new PgSqlCommand(@"select count(D.DOKSP_ID), K.RODZAJ_KRAJ
							from dokument_sp d left outer join kontrahent k on d.kontr_id = k.kontr_id
							where 
								d.RODZAJ = 'J'
								and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo  " + filial +
                " group by rodzaj_kraj", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                sb = new StringBuilder();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sb.Append(reader[0] + "|" + reader[1]);
                    sb.Append('$');
                }
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                reply.Add(sb.ToString());

                //ilosc faktur gotowkowych z kontrahentami uz z PL
                cmd = new PgSqlCommand(@"select count(D.DOKSP_ID), K.RODZAJ_KRAJ
                                            from dokument_sp d left outer join kontrahent k on d.kontr_id = k.kontr_id
                                            where 
                                                d.RODZAJ = 'F' and podtyp = 'D'
                                                and (d.znacznik &  32)<>32
                                                and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo
                                                " + filial + " group by rodzaj_kraj ", conn);

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                if (nrFili != 0)
                {
                    cmd.Parameters.AddWithValue("fiid", nrFili);
                }
                sb = new StringBuilder();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    sb.Append(reader[0] + "|" + reader[1]);
                    sb.Append('$');
                }
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                reply.Add(sb.ToString());


                // decimal.ToString follows the current culture, so a comma decimal separator is
                // turned into a dot; for example, "28,50" becomes "28.50". The field separators
                // '|' and '$' are unaffected.
                var wiadomosc = new List<string>();
                foreach (var linia in reply)
                {
                    wiadomosc.Add(linia.Replace(',', '.'));
                }
                // The array keeps the order in which the lines were added, so callers can read
                // each figure by its index.
                return wiadomosc.ToArray();
            }
        }
    }
}
