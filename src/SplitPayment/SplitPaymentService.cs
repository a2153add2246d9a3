/*
 * Decides whether a sales document gets a split payment annotation and attaches it. The internal
 * entry point loads the document's PLN value, branch and currency through GetSplitPaymentData. The
 * private overload then picks the PLN or the currency annotation from the annotation table and
 * compares the value with that annotation's threshold. For a foreign currency it first rewrites
 * the annotation text with the branch's bank account, and only then adds the annotation to the
 * invoice.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.DanePodmiotu;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.SplitPayment
{
    /// <summary>
    /// Serwis odpowiedzialny za sprawdzanie danych faktury 
    /// i wystawenie adnotacji split payment gdy spelniona jest nominał plt
    /// </summary>
    public class SplitPaymentService
    {
        #region SplityPaymentWartosci

        /// <summary>
        /// The comparison includes the threshold: with a threshold of 15000, a value of 15000 adds
        /// the annotation, while 14999.99 returns false and changes nothing.
        /// </summary>
        private bool SetSplitPaymentAnnotation(int dokId, decimal wartoscPLN, int filiaId, bool eksportowa, PgSqlConnection conn)
        {
            CLAdnotacjaSplit sp = ZwrocAdnotacjeRodzaj(eksportowa);

            if (wartoscPLN >= sp.SplitPaymentValue)
            {
                // The account text is written into the shared annotation record before the
                // annotation is attached to this invoice.
                if (eksportowa) AktualizujKontoBankowe(sp.AdnotacjaID, filiaId, conn);

                new SVDokument().DodajAdnotacjeDoFaktury(dokId, sp.AdnotacjaID, conn);
                return true;
            }

            return false;
        }


        public CLAdnotacjaSplit ZwrocAdnotacjeRodzaj(bool eksportowa)
        {
            DataTable dt = new SVDokument().ZaladujAdnotacje(true);

            DataRow dr ;

            if (eksportowa)
            {
                // Takes the first row flagged for the chosen kind; if no row is flagged, the [0]
                // index throws IndexOutOfRangeException.
                dr = dt.Select("splitpayment_waluta = 'T'")[0];
            }
            else
            {
                dr = dt.Select("splitpayment_pln = 'T'")[0];
            }

            return new CLAdnotacjaSplit(dr);
        }

        private void AktualizujKontoBankowe(int adn_id, int filiaId, PgSqlConnection conn)
        {
            string tekst = @"Mechanizm podzielonej płatności
							 Płatność VAT należy dokonać w PLN na konto nr: " + GetAccountNumber(filiaId);

            new SVDokument().AktualizujTekstAdnotacji(adn_id, tekst, conn);
        }
        #endregion 

        #region get account
        private string GetAccountNumber(int branchId)
        {
            var filiaDtos = new DanePodmiotuDB(new DanePodmiotu.Queries()).ZwrocDane();

            var filiaDto = filiaDtos.FirstOrDefault(f => f.FiliaId == branchId);

            // An unknown branch throws, so the annotation is never written without an account
            // number.
            if(filiaDto == null)
                throw new Exception("Brak szukanej filii");

            return filiaDto.Rachunek;
        }
        #endregion 

        internal bool SetSplitPaymentAnnotation(int doksp_id, PgSqlConnection conn)
        {
            var data = GetSplitPaymentData(doksp_id, conn);

            // A missing document is logged and reported as false instead of being thrown.
            if (data == null)
            {
                new SVLog().ZapiszBlad("SetSplitPaymentAnnotation", $"brak dokumentu dokspId = {doksp_id}", null);
                return false;
            }

            return SetSplitPaymentAnnotation(doksp_id, data.WartoscPLN, data.FiliaId, data.Eksportowa, conn);            
        }

        public DoksSPDataSplit GetSplitPaymentData(int dokspId, PgSqlConnection conn)
        {
            DoksSPDataSplit result = null;

            using (var cmd = new PgSqlCommand(@"SELECT ds.doksp_id, netto, vat, kurs, filia_id, wal.symbol FROM mbiz.dokument_sp ds join mbiz.s_waluta wal on ds.nr_waluty = wal.nr_waluty 
										where doksp_id = :dsid", conn))
            {
                cmd.Parameters.Add(":dsid", dokspId);

                using (var dr = cmd.ExecuteReader())
                {
                    // Only the first row is read; if there is no row, the result stays null.
                    if (dr.Read())
                    {
                        result = new DoksSPDataSplit(dr);
                    }
                }
            }

            return result;
        }
    }
}
