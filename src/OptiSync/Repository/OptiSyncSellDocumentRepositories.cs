/*
 * Builds add-document messages for receipt corrections from sell documents in PostgreSQL.
 * GetNotMapped lists dokument_sp ids that have no optisync_mapping row for the AddDocument method.
 * For one id, GetDocumentMessage reads the header, then calls GetSellDocumentPositions and
 * GetDocumentJpkCodes to fill Elementy and KodyJpk. Every method opens its own connection through
 * SVDBManager, so those nested calls run on new connections while the header reader is still open.
 */
namespace SelroTro.MotoDB.OptiSync.Repository {
    using Devart.Data.PostgreSql;
    using global::OptiSync;
    using global::OptiSync.Dto;
    using global::OptiSync.Dto.AddDocument;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class OptiSyncBaseSellDocumentRepository : OptiSyncBaseDocumentRepository {

// Methods
public IEnumerable<int> GetNotMapped() {
List<int> result;
result = new List<int>();
// The left join attaches a mapping only when it matches the AddDocument method id. "om is null"
// tests the whole joined row, so only documents without such a mapping remain. A document mapped
// only for another method still appears.
string sql = string.Format("SELECT doksp_id FROM mbiz.dokument_sp\n\t\t\t\t\t\t\t  left join optisync_mapping om on om.pbr_id = doksp_id  and om.metoda_id  = {0}\n\t\t\t\t\t\t\t\twhere om is null", (int)Method.AddDocument);
using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
    PgSqlCommand command = new PgSqlCommand(sql, connection);
    PgSqlDataReader reader = command.ExecuteReader();
    while (reader.Read()) {
        result.Add(DBExtensions.GetInt(reader, 0));
    }
}
return result;
}
    }
    public class OptiSyncReceiptCorrectionDocumentRepository : OptiSyncBaseSellDocumentRepository {

// Methods
public AddDocumentMessage GetDocumentMessage(int documentSpId) {
AddDocumentMessage result;
result = new AddDocumentMessage();
string sql = "select dsp.doksp_id,\n\t\t\t\t\t\t\t\t\t dsp.rodzaj,\n\t\t\t\t\t\t\t\t\t dsp.podtyp,\n\t\t\t\t\t\t\t\t\t dsp.termin_platnosci,\n\t\t\t\t\t\t\t\t\t dsp.numer,\n\t\t\t\t\t\t\t\t\t w.symbol,\n\t\t\t\t\t\t\t\t\t dsp.kurs,\n\t\t\t\t\t\t\t\t\t dsp.data_wystawienia,\n\t\t\t\t\t\t\t\t\t dsp.data_transakcji,\n\t\t\t\t\t\t\t\t\t dsp.uwagi,\n\t\t\t\t\t\t\t\t\t sp.nazwa as nazwa_platnosci,\n\t\t\t\t\t\t\t\t\t k.fiks\n                                     FROM dokument_sp dsp\n\t\t\t\t\t\t\t\t\t JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci\n\t\t\t\t\t\t\t\t\t JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty\n\t\t\t\t\t\t\t         LEFT OUTER join kontrahent k ON dsp.kontr_id=k.kontr_id\n\t\t\t\t\t\t\t\t\t where dsp.rodzaj='T'\n\t\t\t\t\t\t\t\t\t and dsp.status='W'\n\t\t\t\t\t\t\t\t\t and (dsp.znacznik & 2) <> 2\n\t\t\t\t\t\t\t\t\t and dsp.doksp_id= :doksp_id";
using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
    PgSqlCommand command = new PgSqlCommand(sql, connection);
    command.Parameters.AddWithValue("doksp_id", documentSpId);
    using (PgSqlDataReader reader = command.ExecuteReader()) {
        while (reader.Read()) {
            result.ZrodlowyId = new int?(DBExtensions.GetInt(reader, reader.GetOrdinal("doksp_id")));
            char rodzaj = reader.GetChar(reader.GetOrdinal("rodzaj"));
            result.ZrodlowyTyp = rodzaj;
            // The target type is always DF; ZrodlowyTyp keeps the source rodzaj.
            result.DocelowyTyp = DocumentType.DF;
            result.FormaPlatnosciSymbol = reader.GetString(reader.GetOrdinal("nazwa_platnosci"));
            // For example, an issue on the 1st at 15:00 with payment due on the 14th at 09:00
            // gives 13 days. A due date before the issue date gives a negative count.
            DateTime paymentDate = reader.GetDateTime(reader.GetOrdinal("termin_platnosci"));
            // Counts whole days from the issue date to the due date, ignoring time of day.
            int paymentDaysCount = (int)(paymentDate.Date - reader.GetDateTime(reader.GetOrdinal("data_wystawienia")).Date).TotalDays;
            result.TerminPlatnosciDni = paymentDaysCount;
            result.DokumentObcy = reader.GetString(reader.GetOrdinal("numer"));
            result.Waluta = reader.GetString(reader.GetOrdinal("symbol"));
            result.Kurs = reader.GetDecimal(reader.GetOrdinal("kurs"));
            result.DataDokumentu = reader.GetDateTime(reader.GetOrdinal("data_wystawienia"));
            result.DataOperacji = reader.GetDateTime(reader.GetOrdinal("data_transakcji"));
            result.Opis = reader.GetString(reader.GetOrdinal("uwagi"));
            // Kontrahent is joined with LEFT OUTER, so fiks can be null and is passed on as null.
            result.KontrahentKod = reader.IsDBNull(reader.GetOrdinal("fiks")) ? null : reader.GetString(reader.GetOrdinal("fiks"));
            // Closing mode, source warehouse, the NB flag and the VAT-7 declaration are constants
            // for every message built here.
            result.TrybZamkniecia = 0;
            result.MagazynZrodlowy = "TH";
            result.NB = "N";
            result.DeklaracjaVat7 = 1;
            result.Elementy = this.GetSellDocumentPositions(documentSpId);
            result.KodyJpk = this.GetDocumentJpkCodes(documentSpId);
            return result;
        }
    }
}
return null;
}
/// <summary>
/// Collects each distinct non-null, non-empty GTU code among the articles on the document's
/// positions as a GTU-kind JpkCode. A document with none yields an empty list.
/// </summary>
public IEnumerable<JpkCode> GetDocumentJpkCodes(int documentSpId) {
List<JpkCode> result;
result = new List<JpkCode>();
string sql = "SELECT distinct a.kod_gtu\n\t\t\t\t\t\t\t\tFROM artykul a\n\t\t\t\t\t\t\t\tjoin pozycja p on p.art_id = a.art_id\n\t\t\t\t\t\t\t\twhere p.doksp_id = :doksp_id and kod_gtu is not null and kod_gtu != ''";
using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
    PgSqlCommand command = new PgSqlCommand(sql, connection);
    command.Parameters.AddWithValue("doksp_id", documentSpId);
    using (PgSqlDataReader reader = command.ExecuteReader()) {
        while (reader.Read()) {
            JpkCode jpkCode = new JpkCode();
            jpkCode.Rodzaj = JpkCodeType.GTU;
            jpkCode.Wartosc = reader.GetString(reader.GetOrdinal("kod_gtu"));
            result.Add(jpkCode);
        }
        return result;
    }
}
}
/// <summary>
/// Runs the same distinct GTU query as GetDocumentJpkCodes and returns the codes in the same form,
/// as GTU-kind JpkCode entries.
/// </summary>
public IEnumerable<JpkCode> GetDocumentJpkProcedures(int documentSpId) {
List<JpkCode> result;
result = new List<JpkCode>();
string sql = "SELECT distinct a.kod_gtu\n\t\t\t\t\t\t\t\tFROM artykul a\n\t\t\t\t\t\t\t\tjoin pozycja p on p.art_id = a.art_id\n\t\t\t\t\t\t\t\twhere p.doksp_id = :doksp_id and kod_gtu is not null and kod_gtu != ''";
using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
    PgSqlCommand command = new PgSqlCommand(sql, connection);
    command.Parameters.AddWithValue("doksp_id", documentSpId);
    using (PgSqlDataReader reader = command.ExecuteReader()) {
        while (reader.Read()) {
            JpkCode jpkCode = new JpkCode();
            jpkCode.Rodzaj = JpkCodeType.GTU;
            jpkCode.Wartosc = reader.GetString(reader.GetOrdinal("kod_gtu"));
            result.Add(jpkCode);
        }
        return result;
    }
}
}
/// <summary>
/// Builds one DocumentPosition per pozycja row of the document. Waluta comes from the article's
/// base currency, while Kurs comes from the document. Unit and currency are null when their left
/// joins find nothing.
/// </summary>
public IEnumerable<DocumentPosition> GetSellDocumentPositions(int documentSpId) {
List<DocumentPosition> result;
result = new List<DocumentPosition>();
string sql = "SELECT p.poz_id,\n\t\t\t\t\t\t\t   p.zmieniona_nazwa ,\n\t\t\t\t\t\t\t   dsp.rodzaj,\n\t\t\t\t\t\t\t   sv.oznaczenie as stawka_vat,\n\t\t\t\t\t\t\t   p.srednia_cena_zakupu,\n\t\t\t\t\t\t\t   jsm.oznaczenie as jednostka_miary,\n\t\t\t\t\t\t\t   w.symbol as waluta,\n\t\t\t\t\t\t\t   dsp.kurs,\n\t\t\t\t\t\t\t   p.ilosc,\n\t\t\t\t\t\t\t   p.cena\n\t\t\t\t\t\t\t   FROM pozycja p \n\t\t\t\t\t\t\t   left join artykul a on  a.art_id = p.art_id\n\t\t\t\t\t\t\t   left\tjoin dokument_sp dsp on p.doksp_id = dsp.doksp_id\n\t\t\t\t\t\t\t   left join s_jednostka_miary jsm on a.nr_jednostki_miary = jsm.nr_jednostki_miary\n\t\t\t\t\t\t\t   left join s_waluta w on a.nr_waluty_bazowej = w.nr_waluty\n\t\t\t\t\t\t\t   left join s_stawka_vat sv on p.nr_stawki_vat = sv.nr_stawki_vat\n\t\t\t\t\t\t\t   where p.doksp_id = :doksp_id";
using (PgSqlConnection connection = new SVDBManager().GetConnectionPostG()) {
    PgSqlCommand command = new PgSqlCommand(sql, connection);
    command.Parameters.AddWithValue("doksp_id", documentSpId);
    using (PgSqlDataReader reader = command.ExecuteReader()) {
        while (reader.Read()) {
            DocumentPosition document = new DocumentPosition();
            document.ZrodlowyId = DBExtensions.GetInt(reader, reader.GetOrdinal("poz_id"));
            document.ZrodlowyTyp = reader.GetChar(reader.GetOrdinal("rodzaj"));
            document.Waluta = reader.IsDBNull(reader.GetOrdinal("waluta")) ? null : reader.GetString(reader.GetOrdinal("waluta"));
            document.Jm = reader.IsDBNull(reader.GetOrdinal("jednostka_miary")) ? null : reader.GetString(reader.GetOrdinal("jednostka_miary"));
            document.TowarNazwa = reader.GetString(reader.GetOrdinal("zmieniona_nazwa"));
            document.Kurs = reader.GetDecimal(reader.GetOrdinal("kurs"));
            // Quantity is read as int through DBExtensions.GetInt, and Wartosc is computed from it
            // below.
            document.Ilosc = DBExtensions.GetInt(reader, reader.GetOrdinal("ilosc"));
            document.Cena = reader.GetDecimal(reader.GetOrdinal("cena"));
            // Removes the percent sign from the rate label, so "23%" becomes "23"; a label without
            // one stays unchanged.
            string stawkaVat = reader.GetString(reader.GetOrdinal("stawka_vat")).Replace("%", "");
            document.StawkaVAT = stawkaVat;
            document.Koszt = reader.GetDecimal(reader.GetOrdinal("SREDNIA_CENA_ZAKUPU"));
            // Value is price times quantity: cena 2.50 and ilosc 4 give 10.00.
            document.Wartosc = document.Cena * document.Ilosc;
            document.Rodzaj = 2;
            result.Add(document);
        }
        return result;
    }
}
}
    }
}
