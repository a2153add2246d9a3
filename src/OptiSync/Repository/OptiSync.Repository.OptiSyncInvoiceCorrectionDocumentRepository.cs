/*
 * Builds an AddDocumentMessage for one sales invoice correction read from PostgreSQL.
 * GetDocumentMessage drives the flow: it loads the correction header, uses its branch and kind to
 * fetch AddDocumentConsts, maps header fields onto the message, then attaches the correction
 * positions and the JPK codes from the base class. The header must be loaded first, since the
 * consts lookup needs its values. Each position's kind of correction is chosen by comparing its
 * price and quantity before and after, and a position where neither changed raises an exception
 * when the positions are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using Devart.Data.PostgreSql;

using Dapper;
using System.Linq.Expressions;
using OptiSync;
using OptiSync.Dto.AddDocument;
using SelroTro.MotoDB.OptiSync.Repository.DBO;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncInvoiceCorrectionDocumentRepository : OptiSyncBaseDocumentRepository
    {
        /// <summary>
        /// Payment method names recognised by DefineContrahentPayerCode and the payer codes they
        /// map to; any other name yields no payer code.
        /// </summary>
        public const string PAYMENTMETHOD_CARD = "KARTA";
        public const string PAYMENTMETHOD_CASH = "GOTÓWKA";

        public const string CONTRAHENT_CODE_CARD = "90000";
        public const string CONTRAHENT_CODE_CASH = "00000";


        public InvoiceCorrection LoadDocumentData(int documentId)
        {
            // Only documents of kind 'K' with status 'W' whose znacznik has bit value 2 cleared
            // qualify. The related document is left joined, so its number and dates are null when
            // id_powiazanego matches nothing.
            string sqlSell = @"select dsp.doksp_id,
									 dsp.id_powiazanego,
									 osp.rodzaj as rodzaj_powiazanego,
									 dsp.rodzaj,
									 dsp.podtyp,
									 dsp.termin_platnosci,
									 dsp.numer,
									 w.symbol as waluta,
									 dsp.kurs,
									 dsp.data_wystawienia,
									 dsp.data_transakcji,
									 dsp.filia_id,
									 k.fiks, 
									 sp.nazwa as nazwa_platnosci,
									 sp.nazwa_fk as nazwa_platnosci_fk,
								     dsp.tytul_korekty,
									 osp.numer as numer_powiazanego,
								     osp.data_wystawienia as data_wystawienia_powiazanego,
								     osp.data_transakcji as data_transakcji_powiazanego
                                     FROM dokument_sp dsp
									 JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
									 JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty
							         LEFT OUTER join kontrahent k ON dsp.kontr_id=k.kontr_id
									 LEFT JOIN dokument_sp osp on osp.doksp_id = dsp.id_powiazanego
									 where dsp.rodzaj = 'K'
									 and dsp.status = 'W'
									 and (dsp.znacznik & 2) <> 2
									 and dsp.doksp_id = :doksp_id";

            using (var cmd = new SVDBManager().GetConnectionPostG())
            {
                // Dapper's QueryFirst throws when no row matches, so an id that fails any filter
                // above ends the call with an exception instead of returning null.
                return cmd.QueryFirst<InvoiceCorrection>(
                    sqlSell,
                    (new { doksp_id = documentId })
                    );
            }
        }

        public AddDocumentMessage CreateAddDocumentMessage(InvoiceCorrection invoiceCorrection, MethodsConsts.AddDocumentConsts consts)
        {
            var message = CreateBaseDocumentMessage(consts);
            message.ZrodlowyId = invoiceCorrection.Doksp_Id;
            message.ZrodlowyTyp = (int)invoiceCorrection.Rodzaj;
            message.ZrodlowyKorId = invoiceCorrection.Id_Powiazanego;
            message.ZrodlowyKorTyp = (int)invoiceCorrection.Rodzaj_Powiazanego;
            message.FormaPlatnosciSymbol = invoiceCorrection.Waluta;
            message.DocelowyTyp = DocumentType.KOREKTA_SPRZEDAZY_WARTOSCIOWA_VAT;
            // This replaces the currency symbol assigned to FormaPlatnosciSymbol above, so the
            // message carries the nazwa_fk payment name.
            message.FormaPlatnosciSymbol = invoiceCorrection.Nazwa_Platnosci_FK;
            var termPaym = invoiceCorrection.Termin_Platnosci;
            var releaseData = invoiceCorrection.Data_Wystawienia;
            // Payment term in whole days with times of day dropped: issued at 23:00 and due at
            // 08:00 fourteen days later gives 14; a due date before the issue date gives a
            // negative number.
            var termPaymentDay = (int)(termPaym.Date - releaseData.Date).TotalDays;


            message.TerminPlatnosciDni = termPaymentDay;

            // DokumentObcy keeps the full number, while Numer gets only the running part after the
            // FK symbol, e.g. "FK 15/03/XYZ" gives "15".
            message.DokumentObcy = invoiceCorrection.Numer;
            message.Numer = GetNumberFromDocumentNumer(invoiceCorrectionSymbol, invoiceCorrection.Numer);
            message.Waluta = invoiceCorrection.Waluta;
            message.Kurs = invoiceCorrection.Kurs;
            message.PrzyczynaKorekty = invoiceCorrection.Tytul_Korekty;
            message.DataDokumentu = invoiceCorrection.Data_Wystawienia;
            // The warehouse operation date is the issue date, not the transaction date used for
            // DataOperacji.
            message.DataOperacjiMagazynowej = invoiceCorrection.Data_Wystawienia;
            message.DataOperacji = invoiceCorrection.Data_Transakcji;
            message.Opis = string.Format("{0}-towary handlowe", invoiceCorrection.Numer);
            message.KontrahentKod = invoiceCorrection.Fiks;
            message.DataWystawieniaOryginalu = invoiceCorrection.Data_Wystawienia_Powiazanego;
            message.DataOperacjiOryginalu = invoiceCorrection.Data_Transakcji_Powiazanego;
            message.DokumentKorygowany = invoiceCorrection.Numer_Powiazanego;
            // The payer code comes from the plain payment name, not the nazwa_fk form used above.
            message.KontrahentPlatnikKod = DefineContrahentPayerCode(invoiceCorrection.Nazwa_Platnosci);

            return message;
        }

        /// <summary>
        /// Copies branch settings into a fresh message, turning empty strings into null and missing
        /// numbers into 0; with null consts every field keeps its default. The target warehouse is
        /// filled from the consts' MagazynZrodlowy.
        /// </summary>
        public AddDocumentMessage CreateBaseDocumentMessage(MethodsConsts.AddDocumentConsts consts)
        {
            AddDocumentMessage message = new AddDocumentMessage();

            if (consts != null)
            {
                message.MagazynDocelowy = string.IsNullOrEmpty(consts.MagazynZrodlowy) ? null : consts.MagazynZrodlowy;
                message.NumerRejestruBankowego = string.IsNullOrEmpty(consts.NumerRejestruBankowego) ? null : consts.NumerRejestruBankowego;
                message.Seria = string.IsNullOrEmpty(consts.Seria) ? null : consts.Seria;
                message.Rejestr = string.IsNullOrEmpty(consts.Rejestr) ? null : consts.Rejestr;
                message.NB = string.IsNullOrEmpty(consts.NB) ? null : consts.NB;
                message.DeklaracjaVat7 = consts.DeklaracjaVat7.HasValue ? consts.DeklaracjaVat7.Value : 0;
                message.TrybZamkniecia = consts.TrybZamkniecia.HasValue ? consts.TrybZamkniecia.Value : 0;
                message.Avista = consts.Avista.HasValue ? consts.Avista.Value : 0;
            }


            return message;
        }

        public AddDocumentMessage GetDocumentMessage(int documentId)
        {
            var data = LoadDocumentData(documentId);
            // The kind's ToString text together with the branch selects the settings; null consts
            // are accepted and leave defaults.
            var invoiceCorrectionConsts = LoadConsts(data.Filia_Id, data.Rodzaj.ToString());
            var message = CreateAddDocumentMessage(data, invoiceCorrectionConsts);
            // Positions and JPK codes are queried again by the same id, each with its own
            // connection. GetSellDocumentPositions returns a deferred Select, so positions are
            // built, and any correction error thrown, when that sequence is enumerated rather than
            // here.
            message.Elementy = GetSellDocumentPositions(documentId, invoiceCorrectionConsts);
            message.KodyJpk = GetDocumentJpkCodes(documentId);
            return message;
        }

        private string DefineContrahentPayerCode(string payment)
        {
            // Matching ignores case through ToUpper; a null payment name throws a
            // NullReferenceException here.
            if (payment.ToUpper().Equals(PAYMENTMETHOD_CARD))
            {
                return CONTRAHENT_CODE_CARD;
            }
            else if (payment.ToUpper().Equals(PAYMENTMETHOD_CASH))
            {
                return CONTRAHENT_CODE_CASH;
            }
            return null;

        }

        /// <summary>
        /// Chooses between a price and a quantity correction and fills the before/after fields. A
        /// null before-value counts as unchanged, and when both price and quantity changed the
        /// price branch wins, so the quantity change is not recorded.
        /// </summary>
        private void DefineCorrectionType(DocumentPosition documentPosition, decimal? priceBefore, decimal priceAfter, int? amountBefore, int amountAfter, decimal averagePrice)
        {
            bool isPriceCorrection = priceBefore.HasValue ? (priceBefore.Value != priceAfter) : false;
            bool isAmountCorrection = amountBefore.HasValue ? (amountBefore.Value != amountAfter) : false;
            if (isPriceCorrection)
            {
                documentPosition.CenaPrzed = priceBefore.Value;
                documentPosition.CenaPo = priceAfter;
                documentPosition.IloscPrzed = amountAfter;
                documentPosition.IloscPo = amountAfter;
                documentPosition.TypKorekty = CorrectionType.CENA_BEZ_ZMIANY_ILOSCI;
                // A price correction keeps the quantity at its after value on both sides and
                // carries no cost.
                documentPosition.Koszt = 0;
            }
            else if (isAmountCorrection)
            {
                documentPosition.IloscPrzed = amountBefore.Value;
                documentPosition.IloscPo = amountAfter;
                documentPosition.CenaPrzed = priceAfter;
                documentPosition.CenaPo = priceAfter;
                // Cost is the average purchase price times the quantity change: before 5, after 3,
                // average 10 gives -20.
                documentPosition.Koszt = averagePrice * (amountAfter - amountBefore.Value);
                if (amountBefore.Value > amountAfter)
                {
                    documentPosition.TypKorekty = CorrectionType.ZWIEKSZENIE_ILOSCI_MIN_ZEROWA;
                }
                else
                {
                    documentPosition.TypKorekty = CorrectionType.ZMNIEJSZENIE_ILOSCI;
                }
            }
            else
            {
                throw new Exception("Błąd korekty. Brak zmiany ilości lub ceny pozycji.");
            }
            // Values use the fields set above: price 10 to 8 at quantity 3 gives 30 and 24;
            // quantity 5 to 3 at price 10 gives 50 and 30.
            documentPosition.WartoscPrzed = documentPosition.IloscPrzed * documentPosition.CenaPrzed;
            documentPosition.WartoscPo = documentPosition.IloscPo * documentPosition.CenaPo;
        }


        public IEnumerable<DocumentPosition> GetSellDocumentPositions(int documentId, MethodsConsts.AddDocumentConsts consts)
        {
            var source = this.LoadPositionsData(documentId);
            // CreateDocumentPosition runs on every enumeration of the returned sequence, building
            // new position objects each time.
            return source.Select(x => this.CreateDocumentPosition(x, consts));
        }

        private IEnumerable<InvoiceCorrectionPosition> LoadPositionsData(int documentId)
        {
            // Only positions with koryg_id set are read, i.e. lines pointing at the position they
            // correct; that corrected line supplies its id and zmieniona_nazwa. All joins are left
            // joins, so article-based columns can be null.
            string sql = @"SELECT p.poz_id,
							   kp.zmieniona_nazwa ,
							   kp.poz_id as id_pozycji_korygowanej,
							   dsp.rodzaj,
							   dsp.tytul_korekty_id,
							   dsp.id_powiazanego,
							   sv.oznaczenie as stawka_vat,
							   p.srednia_cena_zakupu,
							   jsm.oznaczenie as jednostka_miary,
							   w.symbol as waluta,
							   dsp.kurs,
							   p.ilosc,
							   p.cena,
							   p.cena_przed,
							   p.ilosc_przed,
							   a.prefiks_indeks
							   FROM pozycja p 
							   left join artykul a on  a.art_id = p.art_id
							   left	join dokument_sp dsp on p.doksp_id = dsp.doksp_id
							   left	join pozycja kp on p.koryg_id = kp.poz_id
							   left join s_jednostka_miary jsm on a.nr_jednostki_miary = jsm.nr_jednostki_miary
							   left join s_waluta w on a.nr_waluty_bazowej = w.nr_waluty
							   left join s_stawka_vat sv on p.nr_stawki_vat = sv.nr_stawki_vat
							   where p.doksp_id = :doksp_id and p.koryg_id is NOT null";
            using (var cmd = new SVDBManager().GetConnectionPostG())
            {
                // Dapper buffers Query results by default, so rows are read before the connection
                // is disposed.
                return cmd.Query<InvoiceCorrectionPosition>(
                    sql,
                    (new { doksp_id = documentId })
                    );
            }
        }

        public DocumentPosition CreateDocumentPosition(InvoiceCorrectionPosition invoiceCorrectionPosition, MethodsConsts.AddDocumentConsts consts)
        {
            var message = CreateBasePositionMessage(consts);
            message.ZrodlowyId = invoiceCorrectionPosition.Poz_Id;
            message.ZrodlowyTyp = (int)invoiceCorrectionPosition.Rodzaj;
            message.ZrodlowyKorId = invoiceCorrectionPosition.Id_Pozycji_Korygowanej;
            message.Waluta = invoiceCorrectionPosition.Waluta;
            // The item code is built from the unit of measure, e.g. unit "szt" gives "SYNC_szt",
            // so positions sharing a unit share a code.
            message.TowarKod = string.Format("SYNC_{0}", invoiceCorrectionPosition.Jednostka_Miary);
            message.Jm = invoiceCorrectionPosition.Jednostka_Miary;
            var towarNazwa = invoiceCorrectionPosition.Zmieniona_Nazwa;
            // The name comes from the corrected position's zmieniona_nazwa, not from the article.
            message.TowarNazwa = towarNazwa;
            message.Kurs = invoiceCorrectionPosition.Kurs;
            var amount = invoiceCorrectionPosition.Ilosc;
            var amountBefore = invoiceCorrectionPosition.Ilosc_Przed;
            var price = invoiceCorrectionPosition.Cena;
            var priceBefore = invoiceCorrectionPosition.Cena_Przed;
            var averagePrice = invoiceCorrectionPosition.Srednia_Cena_Zakupu;
            // Must run after the base message exists, since it writes onto it; it throws when
            // neither price nor quantity differs from its before-value.
            DefineCorrectionType(message, priceBefore, price, amountBefore, amount, averagePrice);
            message.Ilosc = amount;
            message.Cena = price;
            // Ilosc, Cena and Wartosc hold the after-correction state, e.g. 3 at 8 gives 24.
            message.Wartosc = price * amount;
            // Drops percent signs from the rate marking, e.g. "23%" becomes "23"; a null marking
            // from the left join throws here.
            var stawkaVat = invoiceCorrectionPosition.Stawka_Vat.Replace("%", "");
            message.StawkaVAT = stawkaVat;
            message.Opis = invoiceCorrectionPosition.Prefiks_Indeks;
            return message;
        }
    }
}
