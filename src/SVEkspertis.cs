/*
 * Reconciles sales documents between an ODBC ledger database and a PostgreSQL database, and writes
 * ledger invoice notes back into the PostgreSQL table. ZwrocRoznice loads ledger VAT rows into a
 * Dokumenty dictionary keyed by document number and looks up each of those numbers on the
 * PostgreSQL side into a second Dokumenty. It then compares amounts and tax IDs and reports ledger
 * documents that have no counterpart, collecting every message in the ledger dictionary's bledy
 * list. ImportNumerowFakturZXpertis reads the previous month's invoice register from the ledger,
 * builds a note text for each row and writes the notes to dokument_sp inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;

namespace SelroTro.MotoDB
{
    public class SVEkspertis : SVDBManager
    {
        /// <summary>
        /// Register code that ZwrocRejestrFakturXpertis filters on; it is written into the SQL text
        /// rather than bound as a parameter.
        /// </summary>
        private const string defFakturyEkspertis = "SP1";
        /// <summary>
        /// Run through one command for all register rows; the :numerXpertis and :numer placeholders
        /// are filled per row in ImportNumerowFakturZXpertis.
        /// </summary>
        private const string DefAktualizujNumerXpretis = "UPDATE dokument_sp SET numerXpertis = :numerXpertis where numer = :numer";

        /// <summary>
        /// Returns lines of the form "number;counterparty;message", or null when the ledger
        /// connection yields none. typDokumentu is the ledger register code: "ZA2" makes both sides
        /// match on the raw supplier number, and "EKSPORT" turns off the tax ID comparison.
        /// </summary>
        public string[] ZwrocRoznice(DateTime dataOd, DateTime dataDo, string typDokumentu)
        {
            Dokumenty dokumentyXpertis = ZwrocDokumentyXpertis(dataOd, dataDo, typDokumentu);
            if (dokumentyXpertis == null) return null;
            // Only numbers present in the ledger are looked up, so the PostgreSQL side holds no
            // document that the ledger lacks.
            Dokumenty dokumentyPb     = ZwrocDaneOracle(typDokumentu, dokumentyXpertis);

            bool eksport = typDokumentu == "EKSPORT";

            // First pass: each PostgreSQL document is compared with the ledger entry of the same
            // number, and mismatches go into dokumentyXpertis.bledy.
            foreach (var dokument in dokumentyPb)            
                dokumentyXpertis.SprawdzRoznice(dokument.Value.NumerKsiegowy, dokument.Value.NettoPLN, dokument.Value.VatPLN, dokument.Value.BruttoPLN, dokument.Value.NettoWaluta, dokument.Value.NIP, eksport);            

            // Second pass: each ledger document missing from the PostgreSQL result adds a message
            // to the same bledy list, so mismatches come first and absences after them.
            foreach (var dokument in dokumentyXpertis)            
                dokumentyPb.SprawdzObecnoscDokumentow(dokument.Value.NumerKsiegowy, dokument.Value.Kontrahent, dokumentyXpertis.bledy);
            

            if (dokumentyXpertis.bledy == null) return null;
            return dokumentyXpertis.bledy.ToArray();
        }


        /// <summary>
        /// Wczytuje dane dotyczące sprzedaży
        /// </summary>
        /// <param name="dataOd"></param>
        /// <param name="dataDo"></param>
        /// <returns></returns>
        private Dokumenty ZwrocDokumentyXpertis(DateTime dataOd, DateTime dataDo, string typDokumentu)
        {
            Dokumenty dokumenty = new Dokumenty();

            // Register "ZA2" goes to a variant that keeps numbers unchanged and takes absolute
            // amounts; every other code runs the query below.
            if(typDokumentu == "ZA2")
            {
                dokumenty = zwrocDokumentyXpertisZA2(dataOd, dataDo, typDokumentu);

                return dokumenty;
            }

            using (var conn = ZwrocBazeXpertis())
            {
                if (conn == null) return null;
                // The register code is bound to the ? placeholder, while both dates are written
                // into the SQL as yyyy-MM-dd text and are inclusive bounds on DVAT.DAT1. Several
                // rows can share one DOK.NK; they are summed per number.
                OdbcCommand cmd = new OdbcCommand(
                   @"SELECT
                                        DOK.NK,
                                        SLO.KOD,
                                        PVAT.SUM1,
                                        PVAT.SUM2,
                                        PVAT.VAT,
                                        PVAT.KURS,
                                        PVAT.WARW,
                                        DVAT.KH,
                                        DVAT.NIP                                      
                                    FROM
                                        PVAT                                     
                                        JOIN DVAT ON PVAT.DVAT = DVAT.REFERENCE
                                        JOIN SLO ON PVAT.STVAT = SLO.REFERENCE
                                        JOIN DOK ON DVAT.DOK = DOK.REFERENCE
                                        JOIN REJ ON DOK.REJ = REJ.REFERENCE                                        
                                    WHERE
                                        REJ.KOD = ? AND                                                                               
                                        DVAT.DAT1 >= to_date('" + dataOd.ToString("yyyy-MM-dd") + @"') AND
                                        DVAT.DAT1 <= to_date('" + dataDo.ToString("yyyy-MM-dd") + "')", conn);
                cmd.Parameters.AddWithValue("kod", typDokumentu);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var nk = reader.GetString(0);
                        var ksko = reader.GetString(1);
                        // Null amount columns count as 0 and null text columns as empty strings,
                        // so a partial row still adds to the totals.
                        var nett = reader.IsDBNull(2) ? 0 : Convert.ToDecimal(reader.GetValue(2));
                        var nettoPLN = reader.IsDBNull(3) ? 0 : Convert.ToDecimal(reader.GetValue(3));
                        var vat = reader.IsDBNull(4) ? 0 : Convert.ToDecimal(reader.GetValue(4));
                        var kurs = reader.IsDBNull(5) ? 0 : Convert.ToDecimal(reader.GetValue(5));
                        var nieznane = reader.IsDBNull(6) ? 0 : Convert.ToDecimal(reader.GetValue(6));
                        var kontrahent = reader.IsDBNull(7) ? "" : reader.GetString(7);
                        var nip = reader.IsDBNull(8) ? "" : reader.GetString(8);

                        // Arguments go by position: SUM2 becomes the net PLN total, VAT the VAT
                        // total, SUM1 the gross total and WARW the net in currency. KURS, NIP and
                        // counterparty are kept only from the first row of a number.
                        dokumenty.DodajDokumentMacro(nk, nettoPLN, vat, nett, nieznane, nip, kontrahent, kurs);                    
                    }

                    reader.Close();
                }
                conn.Close();
            }

            return dokumenty;
        }

        /// <summary>
        /// Same query and column handling as ZwrocDokumentyXpertis, with two differences. Amounts
        /// are made positive with Math.Abs (the rate is not), and dokZd is true, so the ledger
        /// number becomes the key as it stands. Example: two rows with SUM2 of -100 and -50 for one
        /// number add up to a net of 150.
        /// </summary>
        private Dokumenty zwrocDokumentyXpertisZA2(DateTime dataOd, DateTime dataDo, string typDokumentu)
        {
            Dokumenty dokumenty = new Dokumenty();

            using (var conn = ZwrocBazeXpertis())
            {
                if (conn == null) return null;
                OdbcCommand cmd = new OdbcCommand(
                   @"SELECT
                                        DOK.NK,
                                        SLO.KOD,
                                        PVAT.SUM1,
                                        PVAT.SUM2,
                                        PVAT.VAT,
                                        PVAT.KURS,
                                        PVAT.WARW,
                                        DVAT.KH,
                                        DVAT.NIP                                      
                                    FROM
                                        PVAT                                     
                                        JOIN DVAT ON PVAT.DVAT = DVAT.REFERENCE
                                        JOIN SLO ON PVAT.STVAT = SLO.REFERENCE
                                        JOIN DOK ON DVAT.DOK = DOK.REFERENCE
                                        JOIN REJ ON DOK.REJ = REJ.REFERENCE                                        
                                    WHERE
                                        REJ.KOD = ? AND                                                                               
                                        DVAT.DAT1 >= to_date('" + dataOd.ToString("yyyy-MM-dd") + @"') AND
                                        DVAT.DAT1 <= to_date('" + dataDo.ToString("yyyy-MM-dd") + "')", conn);
                cmd.Parameters.AddWithValue("kod", typDokumentu);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var nk = reader.GetString(0);
                        var ksko = reader.GetString(1);
                        var nett = reader.IsDBNull(2) ? 0 : Convert.ToDecimal(reader.GetValue(2));
                        var nettoPLN = reader.IsDBNull(3) ? 0 : Convert.ToDecimal(reader.GetValue(3));
                        var vat = reader.IsDBNull(4) ? 0 : Convert.ToDecimal(reader.GetValue(4));
                        var kurs = reader.IsDBNull(5) ? 0 : Convert.ToDecimal(reader.GetValue(5));
                        var nieznane = reader.IsDBNull(6) ? 0 : Convert.ToDecimal(reader.GetValue(6));
                        var kontrahent = reader.IsDBNull(7) ? "" : reader.GetString(7);
                        var nip = reader.IsDBNull(8) ? "" : reader.GetString(8);

                        dokumenty.DodajDokumentMacro(nk, Math.Abs(nettoPLN), Math.Abs(vat), Math.Abs(nett), Math.Abs(nieznane), nip, kontrahent, kurs, true);
                    }

                    reader.Close();
                }
                conn.Close();
            }

            return dokumenty;
        }


        /// <summary>
        /// Looks up every key of dokumentyMacro on the PostgreSQL side, one query per number, and
        /// collects the rows found into a new Dokumenty. A number with no row is simply absent from
        /// the result.
        /// </summary>
        private Dokumenty ZwrocDaneOracle(string typDokumentu, Dokumenty dokumentyMacro)
        {
            Dokumenty wynik = new Dokumenty();

            using (var conn = GetConnectionPostG())
            {
                string sql = string.Empty;

                // For "ZA2", both the lookup and the returned number use dok.NR_FAKT_DOSTAWCY,
                // matching the raw keys of the ZA2 ledger read. Otherwise dok.numer is used,
                // matching keys rebuilt by DajNumerMacrologic.
                if (typDokumentu == "ZA2")
                {
                    // Net and VAT are multiplied by dok.kurs and each is rounded to 2 places
                    // before being added, so gross is rounded VAT plus rounded net. Example: netto
                    // 100.00 and vat 23.00 at kurs 4.3217 give 432.17 + 99.40 = 531.57.
                    sql = @"select 
                                    dok.NR_FAKT_DOSTAWCY as numer_ksiegowy,
                                    dok.netto nettoWaluta,
									Round(dok.netto * dok.kurs, 2 ) nettoPLN,
									Round( dok.vat * dok.kurs,2) vatPLN,
                                    Round(dok.vat * dok.kurs,2) + round(dok.netto*kurs,2) as bruttoPLN,										
                                    kontr.nip                                               
                                from
                                    dokument_sp dok,
                                    kontrahent kontr                                        
                                where
                                    dok.kontr_id = kontr.kontr_id and dok.NR_FAKT_DOSTAWCY = :numer";
                }
                else
                {
                    sql = @"select 
                                    dok.numer as numer_ksiegowy,
                                    dok.netto nettoWaluta,
									Round(dok.netto * dok.kurs, 2 ) nettoPLN,
									Round( dok.vat * dok.kurs,2) vatPLN,
                                    Round(dok.vat * dok.kurs,2) + round(dok.netto*kurs,2) as bruttoPLN,										
                                    kontr.nip                                               
                                from
                                    dokument_sp dok,
                                    kontrahent kontr                                        
                                where
                                    dok.kontr_id = kontr.kontr_id and dok.numer = :numer";
                }

                // One command and one parameter object are reused for every number; only the
                // parameter value changes between executions.
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;

                var numer = cmd.Parameters.Add("numer", Devart.Data.PostgreSql.PgSqlType.VarChar);

                foreach (var dokument in dokumentyMacro.Keys)
                {

                    numer.Value = dokument;


                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var numerKsiegowy = reader.GetString(0);
                            var nettoWaluta = reader.GetDecimal(1);
                            var nettoPLN = reader.GetDecimal(2);
                            var vatPLN = reader.GetDecimal(3);
                            var bruttoPLN = reader.GetDecimal(4);
                            var nip = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);

                            // Rows with the same number are summed. nettoWaluta stays unconverted;
                            // SprawdzRoznice compares it only for ledger entries whose rate is not
                            // 1.
                            wynik.DodajDokumentPB(numerKsiegowy, nettoPLN, vatPLN, bruttoPLN, nettoWaluta, nip);
                        }

                        reader.Close();
                    }
                }
                conn.Close();
            }

            return wynik;
        }

        /// <summary>
        /// Mutable per-document totals. Because this is a class, the instance held in a Dokumenty
        /// is added to in place without being stored back.
        /// </summary>
        private class DaneDokumentu
        {
            public string NumerKsiegowy;
            public decimal NettoPLN;
            public decimal VatPLN;
            public decimal BruttoPLN;
            public decimal NettoWaluta;
            public string NIP;
            public string Kontrahent;
            public decimal Kurs;

            public DaneDokumentu(string numerKsiegowy, decimal nettoPln, decimal vatPln, decimal bruttoPln, decimal nettoWaluta, string nip, string kontrahent, decimal kurs)
            {
                this.NumerKsiegowy = numerKsiegowy;
                this.NettoPLN = nettoPln;
                this.VatPLN = vatPln;
                this.BruttoPLN = bruttoPln;
                this.NettoWaluta = nettoWaluta;
                this.NIP = nip;
                this.Kontrahent = kontrahent;
                this.Kurs = kurs;
            }
        }

        /// <summary>
        /// Document totals keyed by document number, used for both sides of the comparison. bledy
        /// collects the findings on the ledger side and is passed to the other side's
        /// SprawdzObecnoscDokumentow.
        /// </summary>
        private class Dokumenty : Dictionary<string, DaneDokumentu>
        {
            public List<string> bledy = new List<string>();

            public bool DokZd { get; set; }

            /// <summary>
            /// Later rows with an existing key only add to the four amounts; NIP, counterparty and
            /// rate stay as given by the first row.
            /// </summary>
            public void DodajDokumentMacro(string numerKsiegowy, decimal nettoPln, decimal vatPln, decimal bruttoPln, decimal nettoWaluta, string nip, string kontrahent, decimal kurs, bool dokZd = false)
            {
                string numer = string.Empty;               

                // Without dokZd the ledger number is rewritten into key form by
                // DajNumerMacrologic, so that method's input rules apply to every non-ZA2 ledger
                // number.
                if (!dokZd)
                {
                    numer = DajNumerMacrologic(numerKsiegowy);
                }
                else
                {
                    numer = numerKsiegowy;
                }

                if (this.ContainsKey(numer))
                {
                    var doc = this[numer];
                    doc.NettoPLN += nettoPln;
                    doc.VatPLN += vatPln;
                    doc.BruttoPLN += bruttoPln;
                    doc.NettoWaluta += nettoWaluta;
                }
                else
                {
                    this.Add(numer, new DaneDokumentu(numer, nettoPln, vatPln, bruttoPln, nettoWaluta, nip, kontrahent, kurs));
                }
            }

            public void DodajDokumentPB(string numerKsiegowy, decimal nettoPln, decimal vatPln, decimal bruttoPln, decimal nettoWaluta, string nip)
            {
                // Accumulates the same way as DodajDokumentMacro but keeps the number unchanged;
                // new entries get an empty counterparty and a rate of 1.
                if (this.ContainsKey(numerKsiegowy))
                {
                    var doc = this[numerKsiegowy];
                    doc.NettoPLN += nettoPln;
                    doc.VatPLN += vatPln;
                    doc.BruttoPLN += bruttoPln;
                    doc.NettoWaluta += nettoWaluta;
                }
                else
                {
                    this.Add(numerKsiegowy, new DaneDokumentu(numerKsiegowy, nettoPln, vatPln, bruttoPln, nettoWaluta, nip, "", 1));
                }
            }

            /// <summary>
            /// Porównywanie wartosci pomiędzy MACRO i SIMPLE
            /// </summary>
            /// <param name="numerKsiegowy"></param>
            /// <param name="nettoPln"></param>
            /// <param name="vatPln"></param>
            /// <param name="bruttoPln"></param>
            /// <param name="nettoWaluta"></param>
            /// <param name="nip"></param>
            public void SprawdzRoznice(string numerKsiegowy, decimal nettoPln, decimal vatPln, decimal bruttoPln, decimal nettoWaluta, string nip, bool eksport)
            {
                // Called on the ledger dictionary with PostgreSQL values. Decimal comparisons are
                // exact, so 100.00 matches 100 but 100.01 does not match 100.00.
                if (!this.ContainsKey(numerKsiegowy)) return;
                var doc = this[numerKsiegowy];

                if (doc.NettoPLN != nettoPln) bledy.Add(string.Format("{0};{1};{2}", doc.NumerKsiegowy, doc.Kontrahent, "Niezgodna kwota netto (FIKS: " + doc.NettoPLN.ToString() + " PROFIBIZNES: " + nettoPln.ToString()));
                if (doc.BruttoPLN != bruttoPln) bledy.Add(string.Format("{0};{1};{2}", doc.NumerKsiegowy, doc.Kontrahent, "Niezgodna kwota brutto (FIKS: " + doc.BruttoPLN.ToString() + " PROFIBIZNES: " + bruttoPln.ToString()));
                if (doc.VatPLN != vatPln) bledy.Add(string.Format("{0};{1};{2}", doc.NumerKsiegowy, doc.Kontrahent, "Niezgodna kwota vat (FIKS: " + doc.VatPLN.ToString() + " PROFIBIZNES: " + vatPln.ToString()));

                // Net in currency is compared only when the ledger rate differs from 1, which
                // includes a rate of 0 read from a null KURS column.
                if (doc.Kurs != 1)
                {
                    if (doc.NettoWaluta != nettoWaluta) bledy.Add(string.Format("{0};{1};{2}", doc.NumerKsiegowy, doc.Kontrahent, "Niezgodna kwota netto w walucie (FIKS: " + doc.NettoWaluta.ToString() + " PROFIBIZNES: " + nettoWaluta.ToString()));
                }

                // Hyphens, non-breaking spaces and ordinary spaces are removed from both tax IDs
                // before comparing, so "123-456 78 90" equals "1234567890". The readers turn null
                // NIP columns into empty strings.
                string simpleNIP = doc.NIP.Replace("-", "").Replace("\u00A0", "").Replace(" ", "");
                string nipPB = nip.Replace("-", "").Replace("\u00A0", "").Replace(" ", "");

                // For export documents (eksport true), a tax ID mismatch is not reported.
                if (simpleNIP != nipPB && !eksport)  bledy.Add(string.Format("{0};{1};{2}", doc.NumerKsiegowy, doc.Kontrahent, "Niezgodny NIP (FIKS: " + doc.NIP.ToString() + " PROFIBIZNES: " + nip.ToString()));
            }

            /// <summary>
            /// Called on the PostgreSQL dictionary with a ledger number. A missing number is
            /// reported into the ledger list passed as bledyMacro, not into this dictionary's own
            /// bledy.
            /// </summary>
            public void SprawdzObecnoscDokumentow(string numerKsiegowy, string ikontrahent, List<string> bledyMacro)
            {
                if (this.ContainsKey(numerKsiegowy)) return;
                bledyMacro.Add(string.Format("{0};{1};{2}", numerKsiegowy, ikontrahent, "Dokument istnieje w systemie Xpertis, ale nie istnieje w systemie PB"));
            }

            /// <summary>
            /// Tworzy numer faktury wg. notacji macrologic
            /// </summary>
            /// <param name="inumer"></param>
            /// <returns></returns>
            private string DajNumerMacrologic(string inumer)
            {
                // Expects at least three parts separated by '/', and for non-FKZ prefixes a space
                // between series and number; otherwise indexing throws. Example: "FKZ0012/05/23"
                // gives "FKZ 12/05/2023", and "FS 007/11/2024/K" gives "FS 7/11/2024/K".
                string[] numer = inumer.Split('/');
                string s1 = numer[0];
                string serial = string.Empty;
                string numerKoncowka = string.Empty;

                if (s1.StartsWith("FKZ"))
                {
                    serial = "FKZ";
                    numerKoncowka = s1.Replace("FKZ", "").Trim().TrimStart('0');
                }
                else
                {
                    string[] numers = s1.Split(' ');
                    serial = numers[0];
                    numerKoncowka = numers[1].Trim().TrimStart('0');
                }

                string rok = numer[1];
                string dzien = numer[2];
                // Only a two-digit third part is widened with "20"; a four-digit one is kept as it
                // is.
                if (dzien.Length == 2) dzien = string.Format("20{0}", dzien);
                string indeks = string.Empty;
                // A fourth part is kept as a suffix. With five or more parts, nothing after the
                // third part is kept.
                if (numer.Length == 4) indeks = numer[3];

                if (!String.IsNullOrEmpty(indeks)) return $"{serial} {numerKoncowka}/{rok}/{dzien}/{indeks}";
                else return $"{serial} {numerKoncowka}/{rok}/{dzien}";
            }
        }

        


        /// <summary>
        /// Aktualizuje numery faktur Xpertis
        /// </summary>
        public string ImportNumerowFakturZXpertis()
        {
            // Returns an empty string when every row is written and committed, otherwise an error
            // text. Reading the register and running the updates report failures with separate
            // messages.
            string result = string.Empty;
            var now = DateTime.Now;
            // The range is the whole previous calendar month. On 15 March it is 1 February to 1
            // March, and the register query treats the upper date as exclusive. In January, the
            // start falls in December of the prior year.
            var dataOd = ZwrocDatePoczatekPoprzedniegoMiesiaca(now);
            var dataDo = ZwrocDateKoniecPoprzedniegoMiesiaca(now);
            string[] rejestrFaktur = null;

            try
            {
                rejestrFaktur = ZwrocRejestrFakturXpertis(dataOd, dataDo);
            }
            catch (Exception ex)
            {
                var s = new StringBuilder();
                s.Append("Błąd podczas pobierania danych z Xpertis");
                s.AppendLine();
                s.Append(ex.Message);

                return s.ToString();
            }

            // Note template filled per row with the register code, the first number and its Roman
            // month, then the VAT number and its Roman month, e.g. "SP1 - 17/III - VAT - 5/III".
            string noteXpertis = "{0} - {1}/{2} - VAT - {3}/{4}";

            using (var conn = GetConnectionPostG())
            {
                // All updates run in one transaction, so on any exception the rollback discards
                // the rows already written.
                var t = conn.BeginTransaction();
                try
                {
                    var comm = conn.CreateCommand();
                    comm.CommandText = DefAktualizujNumerXpretis;

                    comm.Parameters.Add("numerXpertis", Devart.Data.PostgreSql.PgSqlType.VarChar);
                    comm.Parameters.Add("numer", Devart.Data.PostgreSql.PgSqlType.VarChar);

                    foreach (var rejestrFaktura in rejestrFaktur)
                    {
                        // Rows come from ZwrocRejestrFakturXpertis as six '|'-joined values. An
                        // empty date field, from a null column, yields month 0.
                        var values = rejestrFaktura.Split('|');
                        string numerMacro = values[0];
                        string kod = values[1];
                        string nrfak1 = values[2];
                        // The date was turned into text when the row was joined and is parsed back
                        // here with the current culture; only its month is used.
                        int dataFA1 = String.IsNullOrEmpty(values[3]) ? 0 : DateTime.Parse(values[3]).Month;
                        string nrfak2 = values[4];
                        int dataFA2 = String.IsNullOrEmpty(values[5]) ? 0 : DateTime.Parse(values[5]).Month;
                        string miesiac1 = this.ZwrocMiesiacRzymski(dataFA1);
                        string miesiac2 = ZwrocMiesiacRzymski(dataFA2);
                        string nrbuf = string.Format(noteXpertis, kod, nrfak1, miesiac1, nrfak2, miesiac2);
                        // Converts the ledger number to the form held in dokument_sp.numer. A
                        // number with no matching row updates nothing, and the affected-row count
                        // is not checked.
                        string numerFaktury = this.ZwrocNumerFaWgNotacjiPb(numerMacro, dataOd);

                        comm.Parameters["numerXpertis"].Value = nrbuf;
                        comm.Parameters["numer"].Value = numerFaktury;
                        comm.ExecuteNonQuery();
                    }

                    t.Commit();
                }

                catch (Exception ex)
                {
                    t.Rollback();
                    var s = new StringBuilder();
                    s.Append("Błąd podczas aktualizacji numerów Xpertis");
                    s.AppendLine();
                    s.Append(ex.Message);

                    return s.ToString();
                }
            }
            return result;
        }


        /// <summary>
        /// Konwertuje numer miesiąca na rzymski
        /// </summary>
        /// <param name="miesiac"></param>
        /// <returns></returns>
        private string ZwrocMiesiacRzymski(int miesiac)
        {
            var rzymek = (RzymskieCyfry)miesiac;

            return rzymek.ToString();
        }

        /// <summary>
        /// Konwertuje numer faktury ze zwróconego notacji macro na notacje PB
        /// </summary>
        /// <param name="numerWgXpertis"></param>
        /// <param name="dataOd"></param>
        /// <returns></returns>
        private string ZwrocNumerFaWgNotacjiPb(string numerWgXpertis, DateTime dataOd)
        {
            // Drops the first two characters, surrounding spaces and leading zeros, then prefixes
            // "FA ", so "FA 0012345" becomes "FA 12345". When the range starts in 2012, the last
            // two characters are replaced by "2012": "12345" becomes "1232012". That case needs at
            // least two characters left.
            bool import2012 = dataOd.Year == 2012;
            string numer = numerWgXpertis.Remove(0, 2);
            numer = numer.Trim();

            numer = numer.TrimStart('0');

            if (import2012)
            {
                string numerBezRoku = numer.Substring(0, numer.Length - 2);
                numer = $"{numerBezRoku}2012";
            }

            return string.Format("FA {0}", numer);
        }


        /// <summary>
        /// Zwraca datę początku miesiąca
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DateTime ZwrocDatePoczatekPoprzedniegoMiesiaca(DateTime data)
        {
            // Steps back one month first and then sets the day to 1, so 31 March gives 1 February.
            var dataWsteczna = data.AddMonths(-1);
            dataWsteczna = new DateTime(dataWsteczna.Year, dataWsteczna.Month, 1);

            return dataWsteczna;
        }

        /// <summary>
        /// Zwraca datę końca miesiąca
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DateTime ZwrocDateKoniecPoprzedniegoMiesiaca(DateTime data)
        {
            // Returns the first day of the month of data. Used as an exclusive upper bound, it
            // still covers the whole last day of the previous month.
            var dataWsteczna = new DateTime(data.Year, data.Month, 1);

            return dataWsteczna;
        }




        /// <summary>
        /// Zwraca rejestr faktur z Xpertis
        /// </summary>
        /// <param name="dataOd"></param>
        /// <param name="dataDo"></param>
        /// <returns></returns>
        private string[] ZwrocRejestrFakturXpertis(DateTime dataOd, DateTime dataDo)
        {

            var wynik = new List<string>();

            using (var conn = ZwrocBazeXpertis())
            {
                if (conn == null) return null;

                // The register code and both dates are written into the SQL text. DAT1 runs from
                // dataOd inclusive to dataDo exclusive. Returns null when no connection is
                // available.
                OdbcCommand cmd = new OdbcCommand(
                   @"SELECT     
										DOK.NK,               
										REJ.KOD,
										DOK.NR,
										DOK.DTW,
										DVAT.NR,
										OKRO_F.POCZ				
									FROM 
										DOK 
											JOIN DVAT ON DOK.REFERENCE = DVAT.DOK 
											JOIN RVAT ON DVAT.RVAT = RVAT.REFERENCE 
											JOIN REJ ON DOK.REJ = REJ.REFERENCE						
											JOIN OKRO_F ON DOK.OKRVAT = OKRO_F.REFERENCE
									WHERE	
											REJ.KOD = '" + defFakturyEkspertis + @"' AND													
											DVAT.DAT1 >= to_date('" + dataOd.ToString("yyyy-MM-dd") + @"') AND
											DVAT.DAT1 < to_date('" + dataDo.ToString("yyyy-MM-dd") + "')", conn);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] list = new object[6];

                        reader.GetValues(list);

                        // string.Format takes the object array as its argument list, so the
                        // columns are joined in the order NK, KOD, NR, DTW, DVAT.NR, POCZ. Null
                        // columns arrive as DBNull and format as empty text, which
                        // ImportNumerowFakturZXpertis checks for before parsing dates.
                        wynik.Add(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", list));
                    }

                    reader.Close();
                }
                conn.Close();
            }

            return wynik.ToArray();
        }

        /// <summary>
        /// Members are numbered from 1, so a month number casts directly to its Roman name.
        /// </summary>
        private enum RzymskieCyfry
        {
            I = 1, II, III, IV, V, VI, VII, VIII, IX, X, XI, XII
        }
    }
}
