/*
 * Builds an AddDocumentMessage for one issued sales invoice. GetDocumentMessage loads the invoice
 * header and the constants for its branch and kind, fills the header fields, and then adds the
 * line items and the JPK codes. Constants flow through every step: CreateBaseDocumentMessage seeds
 * the message from them, and CreateBasePositionMessage seeds each line item. LoadConsts,
 * GetDocumentJpkCodes, GetNumberFromDocumentNumer and CreateBasePositionMessage come from
 * OptiSyncBaseDocumentRepository.
 */
using SelroTro.BelsaLin.OptiSync;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.MotoDB.OptiSync.Repository.DBO;
using SelroTro.MotoDB.OptiSync.Repository.MethodsConsts;
using OptiSync;
using OptiSync.Dto.AddDocument;
using OptiSync.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncInvoiceDocumentRepository : OptiSyncBaseDocumentRepository
    {
        public const string PAYMENTMETHOD_CARD = "KARTA";
        public const string PAYMENTMETHOD_CASH = "GOTÓWKA";

        public const string CONTRAHENT_CODE_CARD = "90000";
        public const string CONTRAHENT_CODE_CASH = "00000";

        /// <summary>
        /// The order matters: the constants depend on the loaded header's branch and kind, and the
        /// same constants object is passed on to the line items.
        /// </summary>
        public AddDocumentMessage GetDocumentMessage(int documentSpId)
        {
            DBO.Invoice documentData = LoadDocumentData(documentSpId);
            AddDocumentConsts consts = LoadConsts(documentData.Filia_Id, documentData.Rodzaj.ToString());

            AddDocumentMessage addDocumentMessage = CreateAddDocumentMessage(documentData, consts);

            addDocumentMessage.Elementy = GetSellDocumentPositions(documentSpId, consts);
            addDocumentMessage.KodyJpk = GetDocumentJpkCodes(documentSpId);

            return addDocumentMessage;
        }

        public DBO.Invoice LoadDocumentData(int documentSpId)
        {
            // Only invoices of kind 'F' with status 'W' and with the 2 bit of znacznik clear are
            // returned. A znacznik of 5 passes, but 3 or 6 do not. The contractor join is outer,
            // so Fiks may be null.
            string sql = @"select dsp.doksp_id,
									 dsp.rodzaj,
									 dsp.podtyp,
									 dsp.termin_platnosci,
									 dsp.numer,
									 dsp.filia_id,
									 w.symbol as waluta,
									 dsp.kurs,
									 dsp.data_wystawienia,
									 dsp.data_transakcji,
									 k.fiks,
									 sp.nazwa as nazwa_platnosci,
									 sp.nazwa_fk as nazwa_platnosci_fk
                                     FROM dokument_sp dsp
									 JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
									 JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty
							         LEFT OUTER join kontrahent k ON dsp.kontr_id=k.kontr_id
									 where dsp.rodzaj='F'
									 and dsp.status='W'
									 and (dsp.znacznik & 2) <> 2
									 and dsp.doksp_id= :doksp_id";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                // QueryFirst throws when the id fails any of the filters.
                return sqlConnection.QueryFirst<DBO.Invoice>(sql, new { doksp_id = documentSpId });
            }
        }

        public AddDocumentMessage CreateAddDocumentMessage(DBO.Invoice invoice, AddDocumentConsts addDocumentCosnt)
        {
            // The base message must be built first, because GetVatDate below reads the Seria it
            // copied from the constants.
            AddDocumentMessage addDocumentMessage = CreateBaseDocumentMessage(addDocumentCosnt);

            addDocumentMessage.ZrodlowyId = invoice.Doksp_Id;
            addDocumentMessage.ZrodlowyTyp = (int) invoice.Rodzaj;
            addDocumentMessage.DocelowyTyp = DocumentType.SellInvoice;

            addDocumentMessage.FormaPlatnosciSymbol = invoice.Nazwa_Platnosci_FK;

            DateTime termin = invoice.Termin_Platnosci;
            DateTime dataW = invoice.Data_Wystawienia;
            // Times of day are dropped before subtracting. An invoice issued at 23:00 and due at
            // 01:00 the next day gives 1, and a due date before the issue date gives a negative
            // count.
            int days = (int)(termin.Date - dataW.Date).TotalDays;
            addDocumentMessage.TerminPlatnosciDni = days;
            
            addDocumentMessage.DokumentObcy = invoice.Numer;
            addDocumentMessage.Numer = GetNumberFromDocumentNumer("FA", invoice.Numer);
            addDocumentMessage.Waluta = invoice.Waluta;
            addDocumentMessage.Kurs = invoice.Kurs;
            addDocumentMessage.DataDokumentu = invoice.Data_Wystawienia;
            addDocumentMessage.DataOperacjiMagazynowej = invoice.Data_Wystawienia;
            addDocumentMessage.DataOperacji = invoice.Data_Transakcji;
            addDocumentMessage.Opis = $"{invoice.Numer}-towary handlowe";

            addDocumentMessage.KontrahentKod = invoice.Fiks;

            // The payment name decides the payer code. Card and cash map to fixed codes, and any
            // other method leaves it null.
            addDocumentMessage.KontrahentPlatnikKod = DefineContrahentPayerCode(invoice.Nazwa_Platnosci);

            VatDate vatDate = DocumentDateHandler.GetVatDate(addDocumentMessage.Seria, addDocumentMessage.DataOperacji, addDocumentMessage.DataDokumentu);
            addDocumentMessage.RokVat = vatDate.VatYear;
            addDocumentMessage.MiesiacVat = vatDate.VatMonth;

            return addDocumentMessage;
        }


        public AddDocumentMessage CreateBaseDocumentMessage(AddDocumentConsts consts)
        {
            AddDocumentMessage addDocumentMessage = new AddDocumentMessage();
            if (consts != null)
            {
                // Empty strings become null, and missing numeric constants become 0. When consts
                // is null, the message is returned with no fields set.
                addDocumentMessage.MagazynZrodlowy = string.IsNullOrEmpty(consts.MagazynZrodlowy) ? null : consts.MagazynZrodlowy;
                addDocumentMessage.NumerRejestruBankowego = string.IsNullOrEmpty(consts.NumerRejestruBankowego) ? null : consts.NumerRejestruBankowego;
                addDocumentMessage.Seria = string.IsNullOrEmpty(consts.Seria) ? null : consts.Seria;
                addDocumentMessage.Rejestr = string.IsNullOrEmpty(consts.Rejestr) ? null : consts.Rejestr;
                addDocumentMessage.NB = string.IsNullOrEmpty(consts.NB) ? null : consts.NB;
                addDocumentMessage.DeklaracjaVat7 = consts.DeklaracjaVat7 != null ? (int)consts.DeklaracjaVat7 : 0;
                addDocumentMessage.TrybZamkniecia = consts.TrybZamkniecia != null ? (int)consts.TrybZamkniecia : 0;
                addDocumentMessage.Avista = consts.Avista != null ? (int)consts.Avista : 0;
            }

            return addDocumentMessage;
        }

        /// <summary>
        /// The comparison is made after upper-casing the name, so "Karta" and "karta" both match
        /// "KARTA" and give "90000", while "gotówka" gives "00000".
        /// </summary>
        private string DefineContrahentPayerCode(string payment)
        {
            if(payment.ToUpper().Equals(PAYMENTMETHOD_CARD))
            {
                return CONTRAHENT_CODE_CARD;
            }
            else if(payment.ToUpper().Equals(PAYMENTMETHOD_CASH))
            {
                return CONTRAHENT_CODE_CASH;
            }
            else
            {
                return null;
            }
        }

        public IEnumerable<DocumentPosition> GetSellDocumentPositions(int documentSpId, AddDocumentConsts consts)
        {
            IEnumerable<DBO.InvoicePosition> dbPositions = LoadDocumentPositionData(documentSpId);
            // Select is deferred, so the positions are built only when the caller enumerates
            // Elementy, and built again on each enumeration. The query's rows are already buffered
            // by Dapper's default, so they do not need the closed connection.
            return dbPositions.Select(x => CreateDocumentPosition(x, consts));
        }

        public DocumentPosition CreateDocumentPosition(DBO.InvoicePosition invoicePosition, AddDocumentConsts consts)
        {
            DocumentPosition position = CreateBasePositionMessage(consts);

            position.ZrodlowyId = invoicePosition.Poz_Id;
            position.ZrodlowyTyp = (int)invoicePosition.Rodzaj;
            position.Waluta = invoicePosition.Waluta;
            // The product code is derived from the unit alone. For example, the unit "szt" gives
            // "SYNC_szt", so every line with the same unit shares one code.
            position.TowarKod = $"SYNC_{invoicePosition.Jednostka_Miary}";
            position.Jm = invoicePosition.Jednostka_Miary;
            position.TowarNazwa = invoicePosition.Zmieniona_Nazwa;
            position.Kurs = invoicePosition.Kurs;
            position.Ilosc = (decimal)invoicePosition.Ilosc;
            position.Cena = invoicePosition.Cena;
            // A rate label such as "23%" is sent as "23".
            position.StawkaVAT = invoicePosition.Stawka_Vat.Replace("%", "");
            position.Koszt = invoicePosition.Srednia_Cena_Zakupu;
            // The value is net price times quantity. A price of 2.5 and a quantity of 4 give 10.
            position.Wartosc = position.Cena * position.Ilosc;
            position.Opis = invoicePosition.Prefiks_Indeks;

            return position;
        }

        private IEnumerable<DBO.InvoicePosition> LoadDocumentPositionData(int documentId)
        {
            // The currency is the article's base currency, while the rate is the document's. Every
            // join is a left join, so a position without an article or rate row still appears,
            // with null in those fields.
            string sql = @"SELECT p.poz_id,
							   p.zmieniona_nazwa ,
							   dsp.rodzaj,
							   sv.oznaczenie as stawka_vat,
							   p.srednia_cena_zakupu,
							   jsm.oznaczenie as jednostka_miary,
							   w.symbol as waluta,
							   dsp.kurs,
							   p.ilosc,
							   p.cena,
							   a.prefiks_indeks
							   FROM pozycja p 
							   left join artykul a on  a.art_id = p.art_id
							   left	join dokument_sp dsp on p.doksp_id = dsp.doksp_id
							   left join s_jednostka_miary jsm on a.nr_jednostki_miary = jsm.nr_jednostki_miary
							   left join s_waluta w on a.nr_waluty_bazowej = w.nr_waluty
							   left join s_stawka_vat sv on p.nr_stawki_vat = sv.nr_stawki_vat
							   where p.doksp_id = :doksp_id";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                return sqlConnection.Query<DBO.InvoicePosition>(sql, new { doksp_id = documentId });
            }
        }
    }
}
