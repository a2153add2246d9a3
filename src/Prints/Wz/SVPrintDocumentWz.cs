/*
 * Assembles the data for printing one WZ document. GetDocumentData reads the header row and
 * collects the matching annotations, then fetches the positions and appends a totals row, with the
 * total also written out in words. The header and annotations are read over one connection, while
 * GetRelatedDocuments opens a second connection from the same handler, reads the positions and
 * prices each one through DocumentValueCalculator. The header's calculation mode, issue date and
 * discount are passed down to that pricing, and the decimal values it stores on each position are
 * what the totals add up. GetIssuer separately returns the branch flagged as the head office.
 */
namespace SelroTro.MotoDB.Prints.Wz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ogolne.Dto.Prints;
    using MotoDB.DanePodmiotu;
    using SelroTro.Ogolne.Prints;
    using Utilities.ConnectionHandler;
    using Devart.Data.PostgreSql;

    /// <summary>
    /// Print WZ posotions class.
    /// </summary>
    public class SVPrintDocumentWz : SVDBManager
    {
        /// <summary>
        /// Sv Log class.
        /// </summary>
        private readonly SVLog _log;

        /// <summary>
        /// Connection handler class.
        /// </summary>
        private readonly IConnectionHandler _conn;

        /// <summary>
        /// Query for annotations.
        /// </summary>
        protected const string AdnotationQuery =
            @"select tekst,SW.SYMBOL 
							from 
							MBIZ.ADNOTACJA a join  MBIZ.S_ADNOTACJA sa on A.ADN_ID = SA.ADN_ID and A.DOKMAG_ID = :dokmag_id 
						   left outer join S_WALUTA sw on SA.NR_WALUTY = SW.NR_WALUTY";

        /// <summary>
        /// Query an WZ header.
        /// </summary>
        protected readonly string headerQuery =
            @"select
					d.dokmag_id,
					d.numer,
					d.data_wprowadzenia, 
					D.DATA_WYSTAWIENIA,
					d.skonto,
					d.uwagi, 
					d.drukowanie_uwag,
					d.NR_DOK_POWIAZANEGO,
					d.nr_magazynu,
					d.kontr_id,
					d.stan_wydrukowania,
					kon.nazwa, 
					kon.kod, 
					kon.miejscowosc,
					kon.ulica_nr, 
					kon.nip, 
					kon.fiks, 
					kon.skrot,
					kon.rodzaj_wydruku_wz,
					d.nr_fakt_dostawcy,
					sposob_przelicz,
					UZ.NAZWISKO_IMIE, 
					magwyd.kod_mag,
					magwyd.kod_sp,
					d.trasa_odbior trasa_kod,
					wal.symbol,
					d.kurs,
					KON.ADRES_DOSTAWY_NA_WZ,
					KON.D_MIEJSCOWOSC,
					KON.D_KOD,
					KON.D_ULICA_NR,
					d.znacznik_mag
					from  
					mbiz.dokument_mag d JOIN mbiz.s_waluta wal on wal.nr_waluty = d.nr_waluty and d.dokmag_id = :dokmagId and d.rodzaj = 'W'
					left outer join mbiz.kontrahent kon on D.KONTR_ID = kon.kontr_id
					left outer join MBIZ.UZYTKOWNIK UZ on d.UZYT_ID = UZ.UZYT_ID
					left outer join mbiz.magazyn_wydanie magwyd on d.dokmag_id = magwyd.dokmag_id and magwyd.status in ('1', '0')"
            ;

        /// <summary>
        /// Query an WZ positions.
        /// </summary>
        protected readonly string positionsQuery =
            @"select 
									poz.poz_id, 
									art.prefiks,
									art.indeks,
									ART.NAZWA,
									POZ.ZMIENIONA_NAZWA,
									POZ.ILOSC,
									POZ.CENA,
									vat.procent_vat procent_vat,
									vat.oznaczenie StawkaVat,
									JM.OZNACZENIE jm_oznaczenie,
									ART.RODZAJ,
									ART.CENA_BAZOWA,
									ART.PKWIU,
									POZ.ART_ID,
									ART.podstawowa_cena_zbytu,
									MAG.LOKALIZACJA,
									ART.NIEZWRACALNY,
									poz.RABAT_PROCENTOWY,
									dpz.numer dostawa,
									poz.znacznik,
									k.skrot,
                                    ART.taryfa_celna
									from 
									MBIZ.POZYCJA poz join mbiz.artykul art on poz.art_id = art.art_id and POZ.STATUS = 'O' and poz.STATUS <> 'S' and poz.dokmag_id = :dokmag_id 
									join MBIZ.S_STAWKA_VAT vat on POZ.NR_STAWKI_VAT = vat.NR_STAWKI_VAT
									join MBIZ.S_JEDNOSTKA_MIARY JM on art.NR_JEDNOSTKI_MIARY = JM.NR_JEDNOSTKI_MIARY
									join mbiz.magazyn mag on MAG.ART_ID = POZ.ART_ID and MAG.NR_MAGAZYNU = POZ.NR_MAGAZYNU_POZ
									left outer join mbiz.kontrahent k on poz.kontr_id = k.kontr_id
									left outer join mbiz.pozycja pozpz on pozpz.poz_id=poz.poz_id_pz
									left outer join mbiz.dokument_mag dpz on pozpz.dokmag_id = dpz.dokmag_id
									order by art.prefiks, art.indeks";

        /// <summary>
        /// Initializes a new instance of the <see cref="SVPrintDocumentWz"/> class.
        /// </summary>
        public SVPrintDocumentWz()
        {
            // Only this constructor sets _log; the constructor below assigns just the connection
            // handler.
            this._log = new SVLog();
            this._conn = new SimpleConnectionHandler();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVPrintDocumentWz"/> class.
        /// </summary>
        /// <param name="conn">The conn.</param>
        public SVPrintDocumentWz(IConnectionHandler conn)
        {
            this._conn = conn;
        }

        /// <summary>
        /// Get issuer class method.
        /// </summary>
        /// <returns>The <see cref="FiliaDto"/>.</returns>
        public object GetIssuer()
        {
            // Picks the first branch from GetDataAboutBranch whose Centrala equals "T", or null if
            // no branch carries that flag.
            return new Queries().GetDataAboutBranch().FirstOrDefault(c => c.Centrala == "T");
        }

        /// <summary>
        /// Joins the texts of a document's annotations into one string, one per line, keeping those
        /// with no currency and those whose currency symbol equals the document's. It runs on the
        /// caller's already open connection. For rows (A, no currency), (B, EUR) and (C, PLN) with
        /// currency PLN, the result is A and C, each followed by Environment.NewLine.
        /// </summary>
        private string GetAdnotation(int wzId, string currency, PgSqlConnection conn)
        {
            string adnot = string.Empty;
            try
            {
                var command = new PgSqlCommand(AdnotationQuery, conn);

                command.Parameters.AddWithValue("dokmag_id", (object)wzId);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // S_WALUTA is outer-joined, so an annotation without a currency gives
                        // DBNull here; its ToString is empty, which passes the filter below.
                        string currencyReportFilter = reader.GetValue(reader.GetOrdinal("SYMBOL")).ToString();
                        // string.Equals here is ordinal and case-sensitive, so the symbol must
                        // match the document currency exactly.
                        if (string.IsNullOrEmpty(currencyReportFilter) || currencyReportFilter.Equals(currency))
                        {
                            adnot += reader.GetValue(reader.GetOrdinal("tekst")).ToString();
                            adnot += Environment.NewLine;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed, so the caller receives whatever text was collected
            // before the failure, possibly an empty string.
            return adnot;
        }

        /// <summary>
        /// Exec order method.
        /// </summary>
        /// <param name="wzId">The wz id.</param>
        /// <returns>The <see cref="DocumentWzDTO"/>.</returns>
        public DocumentWzDTO GetDocumentData(int wzId)
        {
            // This stays null when no header row matches: the id does not exist, the document is
            // not of kind 'W', or it has no currency row in the inner join.
            DocumentWzDTO wz = default(DocumentWzDTO);
            try
            {
                using (PgSqlConnection conn = this._conn.Open())
                {
                    PgSqlCommand command = new PgSqlCommand(headerQuery, conn);

                    // This parameter name matches the :dokmagId placeholder in headerQuery, while
                    // the positions and annotation queries use dokmag_id.
                    command.Parameters.AddWithValue("dokmagId", wzId);

                    using (PgSqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is used, since the outer join to magazyn_wydanie may
                        // yield several rows when more than one release record has status 0 or 1.
                        if (reader.Read())
                        {
                            // The contractor, user and warehouse-release data come from outer
                            // joins and may be null, as may the document's own optional columns;
                            // those are read untyped, so a missing value prints as empty (id 0).
                            int kontrId = reader.IsDBNull(reader.GetOrdinal("kontr_id")) ? 0 : reader.GetInt(reader.GetOrdinal("kontr_id"));
                            DateTime issueDate = reader.GetDateTime(reader.GetOrdinal("data_wprowadzenia"));
                            DateTime issueDocumentDate = reader.GetDateTime(reader.GetOrdinal("DATA_WYSTAWIENIA"));
                            string numer = reader.GetString(reader.GetOrdinal("numer"));
                            var nrAkcz = reader.GetValue(reader.GetOrdinal("nr_fakt_dostawcy")).ToString();
                            var nrMagazynu = reader.GetString(reader.GetOrdinal("nr_magazynu"));
                            string nazwaKont = reader.GetValue(reader.GetOrdinal("nazwa")).ToString();
                            string kodKont = reader.GetValue(reader.GetOrdinal("kod")).ToString();
                            string miejscowoscKont = reader.GetValue(reader.GetOrdinal("miejscowosc")).ToString();
                            string ulica_nr = reader.GetValue(reader.GetOrdinal("ulica_nr")).ToString();
                            string nip = reader.GetValue(reader.GetOrdinal("nip")).ToString();
                            string nrFiks = reader.GetValue(reader.GetOrdinal("fiks")).ToString();
                            string nazwaUzytkownia = reader.GetValue(reader.GetOrdinal("NAZWISKO_IMIE")).ToString();
                            string kontraSkrot = reader.GetValue(reader.GetOrdinal("skrot")).ToString();
                            string trasa = reader.GetValue(reader.GetOrdinal("trasa_kod")).ToString();
                            string kodSP = reader.GetValue(reader.GetOrdinal("kod_sp")).ToString();
                            string kodMagaz = reader.GetValue(reader.GetOrdinal("kod_mag")).ToString();
                            var numerDokumentuPow = reader.GetValue(reader.GetOrdinal("NR_DOK_POWIAZANEGO")).ToString();
                            // A sposob_przelicz of "G" sets isOdRonta. Its negation is passed to
                            // the positions as isInvoice, so every other value, including null,
                            // prices them as an invoice.
                            bool isOdRonta = reader.GetValue(reader.GetOrdinal("sposob_przelicz")).ToString() == "G" ? true : false;
                            decimal skonto = reader.GetDecimal(reader.GetOrdinal("skonto"));
                            string currency = reader.GetString(reader.GetOrdinal("symbol"));
                            
                            // Remarks are printed only when drukowanie_uwag is exactly "T";
                            // otherwise the comment starts empty.
                            string comment = (reader.GetString(reader.GetOrdinal("drukowanie_uwag")) == "T") ? reader.GetString(reader.GetOrdinal("uwagi")) : string.Empty;

                            // When bit 0x200 of znacznik_mag is set, a personal-pickup line is
                            // appended after the remarks, even when they are empty, which leaves a
                            // leading newline.
                            if ((reader.GetInt(reader.GetOrdinal("znacznik_mag")) & 0x00000200) == 0x00000200)
                            {
                                comment += Environment.NewLine + "Odbiór Osobisty";
                            }
                            decimal kurs = reader.GetDecimal(reader.GetOrdinal("kurs"));
                            bool inanoterRecipientAdress = reader.GetValue(reader.GetOrdinal("ADRES_DOSTAWY_NA_WZ")).ToString() == "T";
                            object reciepientCity = reader.GetValue(reader.GetOrdinal("D_MIEJSCOWOSC"));
                            object reciepientCode = reader.GetValue(reader.GetOrdinal("D_KOD"));
                            object reciepientCityCity = reader.GetValue(reader.GetOrdinal("D_MIEJSCOWOSC"));
                            object reciepientStreetNr = reader.GetValue(reader.GetOrdinal("D_ULICA_NR"));

                            string statusWydrukowania = reader.GetString(reader.GetOrdinal("stan_wydrukowania"));
                            string rodzajWydrukuWz = reader.GetValue(reader.GetOrdinal("rodzaj_wydruku_wz")).ToString();
                            

                            string barCode = string.Empty;
                            string dukStatus = string.Empty;

                            // Only status "O" prints as the original, with kod_sp as the barcode;
                            // any other status prints as a copy with kod_mag. Both codes come from
                            // the outer-joined release row, so either may be empty.
                            if (statusWydrukowania.Equals("O"))
                            {
                                dukStatus = "ORYGINAŁ";
                                barCode = kodSP;
                            }
                            else
                            {
                                dukStatus = "KOPIA";
                                barCode = kodMagaz;
                            }

                            // CreatedDate and IssueDate both come from data_wprowadzenia and
                            // differ only in format, while DATA_WYSTAWIENIA goes to position
                            // pricing instead. DateGenerated uses the local machine clock, and the
                            // two totals stay empty until the positions are summed below.
                            wz = new DocumentWzDTO
                            {
                                Annotation = this.GetAdnotation(wzId, currency, conn),
                                AuthorizedPersonSignature = nazwaUzytkownia,
                                Comment = comment,
                                CreatedDate = issueDate.ToString("yyyy-MM-dd"),
                                IssueDate = issueDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                MagazineNr = nrMagazynu,
                                Numer = numer,
                                Route = trasa,
                                PrintStatus = dukStatus,
                                Symbol = kontraSkrot,
                                TotalAmount = string.Empty,
                                TotalAmountInWords = string.Empty,
                                BarCode = barCode,
                                NrFiks = nrFiks,
                                PrintWzType = rodzajWydrukuWz,
								DateGenerated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                            };

                            // The receiver is filled from the contractor's main address columns,
                            // not from the delivery-address columns read above.
                            ContrahentDTO contractor = new ContrahentDTO();
                            contractor.Id = kontrId;
                            contractor.Name = nazwaKont;
                            contractor.PostCode = kodKont;
                            contractor.City = miejscowoscKont;
                            contractor.Nip = nip;
                            contractor.Adress = ulica_nr;

                            wz.Receiver = contractor;

                            //Pozycje z WZ
                            wz.Positions = this.GetRelatedDocuments(wzId, skonto, issueDocumentDate, !isOdRonta);
                            // The sums run over the priced positions before the totals row is
                            // added, so that row does not count itself; summNetto accumulates the
                            // gross values. For amounts 2 and 3, gross values 24.60 and 12.30, and
                            // retail prices 15 and 5, this gives count 5, summNetto 36.90 and
                            // sumRetail 2×15 + 3×5 = 45.
                            int count = 0;
                            decimal summNetto = 0;
                            decimal sumRetail = 0;
                            foreach (
                                SelroTro.Ogolne.Dto.Prints.DocumentWzPositionDTO el in
                                    wz.Positions)
                            {
                                count += el.Amount;
                                summNetto += el.BruttoValueDecimal;
                                sumRetail += (el.RetailPriceDecimal*el.Amount);
                            }
                            // The totals row uses the PKWiU column for its label and leaves its
                            // other fields at their defaults; its numbers follow the current
                            // culture's decimal format.
                            wz.Positions.Add(new DocumentWzPositionDTO()
                                                  {
                                                      PKWiU = "Razem:",
                                                      Amount = count,
                                                      BruttoValue = summNetto.ToString(),
                                                      RetailPrice = sumRetail.ToString()
                                                  });
                            // With the example above and currency PLN this gives "36.90 PLN", or
                            // "36,90 PLN" under a culture that uses a decimal comma.
                            wz.TotalAmount = string.Format("{0} {1}", summNetto, currency);
                            // ClWartSlownie writes out the same gross sum in words together with
                            // the currency.
                            wz.TotalAmountInWords = new ClWartSlownie(false).WartoscSlownieWaluta(summNetto, currency);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are not logged here; they reach the caller.
                throw ex;
            }

            // Null when no header row was read; otherwise the filled document, including the
            // totals row.
            return wz;
        }

        /// <summary>
        /// Get positions method.
        /// </summary>
        /// <param name="dokMagId">The wz id.</param>
        /// <returns>The <see cref="ICollection"/>.</returns>
        public ICollection<DocumentWzPositionDTO> GetRelatedDocuments(
            int dokMagId, decimal skont, DateTime issueDate, bool isInvoice)
        {
            // Reads the document's positions over a connection of its own, numbers them from 1 and
            // prices each one. skont is the document discount, and isInvoice selects the pricing
            // mode in the calculator.
            List<DocumentWzPositionDTO> retVal = new List<DocumentWzPositionDTO>();

            try
            {
                using (PgSqlConnection conn = this._conn.Open())
                {
                    PgSqlCommand command = new PgSqlCommand(this.positionsQuery, conn);
                    // The positions query keeps only positions with status 'O' and inner-joins the
                    // article, VAT rate, unit of measure and warehouse stock rows, so a position
                    // that lacks any of these is left out.
                    command.Parameters.AddWithValue("dokmag_id", dokMagId);

                    using (PgSqlDataReader reader = command.ExecuteReader())
                    {
                        // The query orders rows by prefix, then index, so Lp numbering matches
                        // that printed order.
                        int lp = 1;
                        DocumentWzPositionDTO wzPosition;

                        while (reader.Read())
                        {
                            wzPosition = new DocumentWzPositionDTO();
                            wzPosition.Lp = lp;
                            wzPosition.PositionId = reader.GetInt(reader.GetOrdinal("poz_id"));

                            // A non-empty changed name on the position overrides the article's
                            // name; DBNull or an empty string falls back to NAZWA.
                            string name = (!string.IsNullOrEmpty(reader.GetValue(reader.GetOrdinal("ZMIENIONA_NAZWA")).ToString()))
                                ? reader.GetValue(reader.GetOrdinal("ZMIENIONA_NAZWA")).ToString()
                                : reader.GetString(reader.GetOrdinal("NAZWA"));
                            string index = reader.GetString(reader.GetOrdinal("indeks"));
                            string prefiks = reader.GetString(reader.GetOrdinal("prefiks"));
                            wzPosition.Name = name;
                            wzPosition.Index = index;
                            wzPosition.Prefiks = prefiks;
                            // For prefiks "AB" and indeks "123" this gives "AB123".
                            wzPosition.PrefiksIndeks = prefiks + index;
                            wzPosition.PKWiU = reader.GetValue(reader.GetOrdinal("PKWIU")).ToString();
                            wzPosition.NrStorage = reader.GetValue(reader.GetOrdinal("LOKALIZACJA")).ToString();
                            wzPosition.Amount = reader.GetInt(reader.GetOrdinal("ILOSC"));
                            wzPosition.UnitMeasure = reader.GetString(reader.GetOrdinal("jm_oznaczenie"));
                            wzPosition.NZW = reader.GetString(reader.GetOrdinal("NIEZWRACALNY"));
                            wzPosition.Delivery = reader.GetValue(reader.GetOrdinal("dostawa")).ToString();
                            // Expect is "T" when bit 0x40 of the position's znacznik is set, and
                            // empty otherwise.
                            wzPosition.Expect = (reader.GetInt(reader.GetOrdinal("znacznik")) & 0x00000040) == 0x00000040 ? "T" : "";
                            wzPosition.DutyTariff = reader.GetValue(reader.GetOrdinal("taryfa_celna")).ToString();
                            wzPosition.VatRate = reader.GetDecimal(reader.GetOrdinal("procent_vat"));
                            wzPosition.VatRateMark = reader.GetString(reader.GetOrdinal("StawkaVat"));
                            // The position is added and Lp advanced before its prices are
                            // computed, so if pricing or a later read throws, the catch below
                            // returns the list with that position still lacking prices.
                            retVal.Add(wzPosition);
                            lp++;

                            // Articles of kind "K" get no discount; the others keep the document discount.
                            decimal skontPoz = reader.GetString(reader.GetOrdinal("RODZAJ")) == "K" ? 0 : skont;

                            decimal cena = reader.GetDecimal(reader.GetOrdinal("CENA"));
                            decimal podstawowaCenaZbytu = reader.GetDecimal(reader.GetOrdinal("PODSTAWOWA_CENA_ZBYTU"));
                            
                            // The calculator receives the quantity, the unit price, the base sale
                            // price, the VAT percent, the discount chosen above and the invoice
                            // flag. Each result is stored both as a string for printing and as a
                            // decimal, and GetDocumentData sums the decimals.
                            DocumentValue value = DocumentValueCalculator.CalculateWzValue(
                                wzPosition.Amount,
                                cena,
                                podstawowaCenaZbytu,
                                wzPosition.VatRate,
                                skontPoz,
                                isInvoice);

                            wzPosition.NettoPrice = value.NettoPrice.ToString();
                            wzPosition.NettoPriceDecimal = value.NettoPrice;

                            
                            wzPosition.RetailPrice = value.RetailPriceBrutto.ToString();
                            wzPosition.RetailPriceDecimal = value.RetailPriceBrutto;

                            wzPosition.BruttoValue = value.BruttoValue.ToString();
                            wzPosition.BruttoValueDecimal = value.BruttoValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception is swallowed, so a failure yields the positions read so far, or an
            // empty list if the connection or query itself failed.
            return retVal;
        }
    }
}
