/*
 * Reads one sale document from PostgreSQL and maps it into an AddDocumentMessage.
 * GetDocumentMessage loads the header, then calls GetSellDocumentPositions and GetDocumentJpkCodes
 * with the same id to fill the positions and GTU codes. Each method opens its own connection
 * through SVDBManager. The header connection and reader stay open while the two nested lookups
 * open theirs.
 */
using OptiSync;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.OptiSync.Repository;
using OptiSync.Dto;
using OptiSync.Dto.AddDocument;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncReceiptDocumentRepository : OptiSyncBaseSellDocumentRepository
    {
        /// <summary>
        /// Returns null when no row matches the id, kind, status and flag test; otherwise it builds
        /// the message from the first row and returns at once.
        /// </summary>
        public AddDocumentMessage GetDocumentMessage(int documentSpId)
        {
            var document = new AddDocumentMessage();

            // The bit test drops documents whose znacznik has bit value 2 set: znacznik 6 gives 6
            // & 2 = 2 and is excluded, while 5 gives 0 and is kept.
            string query = @"select dsp.doksp_id,
									 dsp.rodzaj,
									 dsp.podtyp,
									 dsp.termin_platnosci,
									 dsp.numer,
									 w.symbol,
									 dsp.kurs,
									 dsp.data_wystawienia,
									 dsp.data_transakcji,
									 dsp.uwagi,
									 sp.nazwa as nazwa_platnosci,
									 k.fiks
                                     FROM dokument_sp dsp
									 JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
									 JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty
							         LEFT OUTER join kontrahent k ON dsp.kontr_id=k.kontr_id
									 where dsp.rodzaj='G'
									 and dsp.status='W'
									 and (dsp.znacznik & 2) <> 2
									 and dsp.doksp_id= :doksp_id";


            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, connection);
                // The parameter name matches the :doksp_id placeholder without its colon.
                command.Parameters.AddWithValue("doksp_id", documentSpId);

                using (PgSqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        document.ZrodlowyId = reader.GetInt(reader.GetOrdinal("doksp_id"));
                        var typDokumentu = reader.GetChar(reader.GetOrdinal("rodzaj"));
                        // ZrodlowyTyp stores the character code of rodzaj. Because the query fixes
                        // rodzaj to 'G', this is 71.
                        document.ZrodlowyTyp = (int)typDokumentu;
                        document.DocelowyTyp = DocumentType.DOKUMENT_ZEWNETRZNY_SPRZEDAZ;
                        document.FormaPlatnosciSymbol = reader.GetString(reader.GetOrdinal("nazwa_platnosci"));
                        var terminPlatnosci = reader.GetDateTime(reader.GetOrdinal("termin_platnosci"));
                        // Counts whole days from the document date to the due date, ignoring time of day.
                        int dni = (int)(terminPlatnosci.Date - reader.GetDateTime(reader.GetOrdinal("data_wystawienia")).Date).TotalDays;
                        // A due date ten days after the issue date gives 10. A due date before the
                        // issue date gives a negative count.
                        document.TerminPlatnosciDni = dni;
                        // The document's own number is carried as the foreign document number.
                        document.DokumentObcy = reader.GetString(reader.GetOrdinal("numer"));
                        document.Waluta = reader.GetString(reader.GetOrdinal("symbol"));
                        document.Kurs = reader.GetDecimal(reader.GetOrdinal("kurs"));
                        document.DataDokumentu = reader.GetDateTime(reader.GetOrdinal("data_wystawienia"));
                        document.DataOperacji = reader.GetDateTime(reader.GetOrdinal("data_transakcji"));
                        // The string getters on uwagi and fiks follow a left outer join on
                        // kontrahent, so a document without a contractor gets a null
                        // contractor code.
                        document.Opis = reader.GetString(reader.GetOrdinal("uwagi"));
                        document.KontrahentKod = reader.IsDBNull(reader.GetOrdinal("fiks")) ? null : reader.GetString(reader.GetOrdinal("fiks"));
                        // Closing mode, source warehouse, NB flag and VAT declaration flag are
                        // constants, the same for every document.
                        document.TrybZamkniecia = 0;
                        document.MagazynZrodlowy = "TH";
                        document.NB = "N";
                        document.DeklaracjaVat7 = 1;

                        // Runs while this connection and reader are still open, so a second
                        // connection is opened alongside the first.
                        document.Elementy = GetSellDocumentPositions(documentSpId);
                        document.KodyJpk = GetDocumentJpkCodes(documentSpId);
                        // Returning inside the using blocks disposes the reader and connection
                        // before the caller gets the message.
                        return document;
                    }
                }
            }

            // Reached only when the reader yielded no row.
            return null;
        }
        /// <summary>
        /// Returns each distinct non-empty GTU code of the articles on the document's positions as
        /// a JpkCode of kind GTU. If none are found, it returns an empty list.
        /// </summary>
        public IEnumerable<JpkCode> GetDocumentJpkCodes(int documentSpId)
        {
            List<JpkCode> kody = new List<JpkCode>();
            // DISTINCT means that several positions carrying the same code add one entry.
            string query = @"SELECT distinct a.kod_gtu
								FROM artykul a
								join pozycja p on p.art_id = a.art_id
								where p.doksp_id = :doksp_id and kod_gtu is not null and kod_gtu != ''";


            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, connection);
                command.Parameters.AddWithValue("doksp_id", documentSpId);

                using (PgSqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        JpkCode kod = new JpkCode();
                        kod.Rodzaj = JpkCodeType.GTU;
                        kod.Wartosc = reader.GetString(reader.GetOrdinal("kod_gtu"));
                        kody.Add(kod);
                    }
                    

                    return kody;
                }
            }
        }
        /// <summary>
        /// Its query and mapping match GetDocumentJpkCodes, so it yields the same GTU entries of
        /// kind GTU.
        /// </summary>
        public IEnumerable<JpkCode> GetDocumentJpkProcedures(int documentSpId)
        {
            List<JpkCode> kody = new List<JpkCode>();
            string query = @"SELECT distinct a.kod_gtu
								FROM artykul a
								join pozycja p on p.art_id = a.art_id
								where p.doksp_id = :doksp_id and kod_gtu is not null and kod_gtu != ''";


            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, connection);
                command.Parameters.AddWithValue("doksp_id", documentSpId);

                using (PgSqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        JpkCode kod = new JpkCode();
                        kod.Rodzaj = JpkCodeType.GTU;
                        kod.Wartosc = reader.GetString(reader.GetOrdinal("kod_gtu"));
                        kody.Add(kod);
                    }


                    return kody;
                }
            }
        }
        /// <summary>
        /// Every join is a left join, so a missing unit or currency gives a null, and a missing VAT
        /// rate reaches the string getter as a null.
        /// </summary>
        public IEnumerable<DocumentPosition> GetSellDocumentPositions(int documentSpId)
        {
            // Positions are returned in the order the reader yields them, and the list is empty
            // when the document has no positions.
            List<DocumentPosition> positions = new List<DocumentPosition>();
            string query = @"SELECT p.poz_id,
							   p.zmieniona_nazwa ,
							   dsp.rodzaj,
							   sv.oznaczenie as stawka_vat,
							   p.srednia_cena_zakupu,
							   jsm.oznaczenie as jednostka_miary,
							   w.symbol as waluta,
							   dsp.kurs,
							   p.ilosc,
							   p.cena
							   FROM pozycja p 
							   left join artykul a on  a.art_id = p.art_id
							   left	join dokument_sp dsp on p.doksp_id = dsp.doksp_id
							   left join s_jednostka_miary jsm on a.nr_jednostki_miary = jsm.nr_jednostki_miary
							   left join s_waluta w on a.nr_waluty_bazowej = w.nr_waluty
							   left join s_stawka_vat sv on p.nr_stawki_vat = sv.nr_stawki_vat
							   where p.doksp_id = :doksp_id";


            using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG())
            {
                var command = new PgSqlCommand(query, connection);
                command.Parameters.AddWithValue("doksp_id", documentSpId);

                using (PgSqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DocumentPosition pozycja = new DocumentPosition();
                        pozycja.ZrodlowyId = reader.GetInt(reader.GetOrdinal("poz_id"));
                        // Each position takes its type from the parent document's kind, as a
                        // character code.
                        pozycja.ZrodlowyTyp = (int)reader.GetChar(reader.GetOrdinal("rodzaj"));
                        pozycja.Waluta = reader.IsDBNull(reader.GetOrdinal("waluta")) ? null : reader.GetString(reader.GetOrdinal("waluta"));
                        pozycja.Jm = reader.IsDBNull(reader.GetOrdinal("jednostka_miary")) ? null : reader.GetString(reader.GetOrdinal("jednostka_miary"));
                        pozycja.TowarNazwa = reader.GetString(reader.GetOrdinal("zmieniona_nazwa"));
                        pozycja.Kurs = reader.GetDecimal(reader.GetOrdinal("kurs"));
                        // Quantity is read as an integer.
                        pozycja.Ilosc = reader.GetInt(reader.GetOrdinal("ilosc"));
                        pozycja.Cena = reader.GetDecimal(reader.GetOrdinal("cena"));
                        // The percent sign is stripped, so "23%" becomes "23".
                        var stawkaVat = reader.GetString(reader.GetOrdinal("stawka_vat")).Replace("%", "");
                        pozycja.StawkaVAT = stawkaVat;
                        // Cost is the position's average purchase price as stored, not multiplied
                        // by quantity.
                        pozycja.Koszt = reader.GetDecimal(reader.GetOrdinal("SREDNIA_CENA_ZAKUPU"));
                        // Value is net price times quantity, with no VAT or exchange rate applied:
                        // 12.50 × 4 gives 50.00.
                        pozycja.Wartosc = pozycja.Cena * pozycja.Ilosc;
                        // Every position gets the fixed kind 2.
                        pozycja.Rodzaj = 2;
                        positions.Add(pozycja);
                    }
                    return positions;
                }
            }
        }
    }
}
