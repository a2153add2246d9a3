/*
 * Turns a web-service order request into internal sales orders and then buys the outstanding
 * quantities from an online supplier. Request lines of the form "number|quantity[|target]" are
 * parsed into a shared list of CLZamowienie items. Each later step changes that list in place:
 * placing the internal order, writing back supplier results and replacements, repricing, and
 * creating pending reservations. The final response lines are also built from it. Handle chooses
 * either the configurable OnlineOrderPipeline (AutoOrderInOnlineSuppliers) or a single external
 * purchase service, and handles a branch with a lead branch. HandleSpecialBranchToMP always uses
 * the external service, accepts two suppliers and has no lead-branch pass.
 */
namespace SelroTro.MotoDB.Online
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using SelroTro.MotoDB.OnlineSuppliers;
    using SelroTro.Ogolne;
    using SelroTro.ProfiBiznesWS;

    using global::OnlineSuppliers;
    using global::OnlineSuppliers.Dto;

    public class PurchaseProductsOnlineCommandHandler
    {
        /// <summary>
        /// Writes the parsed request, the final response and error entries; the two public handlers
        /// report failures only through this logger.
        /// </summary>
        private readonly IWebServiceLogger _webServiceLogger;

        /// <summary>
        /// Used only on the non-pipeline paths: first asked whether the supplier's web service is
        /// active, then asked to purchase.
        /// </summary>
        private readonly IExternalPurchaseSelroTroService _externalService;

        /// <summary>
        /// Turns the caller's UserHost into the address string that is passed to ZlozZamowieniePH.
        /// </summary>
        private readonly IInternetProtocolProvider _protocolProvider;

        /// <summary>
        /// Stores the three collaborators; every other service the handler uses is created locally
        /// inside each method.
        /// </summary>
        public PurchaseProductsOnlineCommandHandler(
            IWebServiceLogger webServiceLogger,
            IExternalPurchaseSelroTroService externalService,
            IInternetProtocolProvider protocolProvider)
        {
            _webServiceLogger = webServiceLogger;
            _externalService = externalService;
            _protocolProvider = protocolProvider;
        }

        /// <summary>
        /// Sends the already-placed order items through OnlineOrderPipeline and applies the results
        /// to zamowienia. It returns the pipeline's error text, or an empty string when it
        /// succeeds. Items are changed in place: replacement data, bought and pending quantities
        /// are written onto them. Pending reservations are then created for the contractor and,
        /// when drKontrTech is not null, for the lead branch. Last, one supplier order document
        /// with positions is saved for each contractor found in the results.
        /// </summary>
        public string AutoOrderInOnlineSuppliers(
            PurchaseProductsOnlineCommand ppo,
            DataRow dr_kontr,
            DataRow drKontrTech,
            List<Cls.CLZamowienie> zamowienia,
            bool odblok_czas)
        {
            var svCeny = new SVCeny();
            SVSprzedaz SprzedazDL = new SVSprzedaz();

            // The pipeline is configured for the lead branch when one exists, otherwise for the
            // contractor's own branch.
            int filiaId = drKontrTech != null ? (int)drKontrTech["filia_id"] : (int)dr_kontr["filia_id"];
            var handler = new OnlineOrderPipeline(filiaId, new SupplierPipelineDbConfigurationRepository(), new SupplierDbConfiguration(), new SupplierArticleDbConfiguration(), new SupplierDbLogger());
            
            // The request items are built from the same list and request GUID that Handle uses for
            // the external-service path.
            var supplierOrderItems = Cls.CLZamowienie
             .ZwrocListeZapytanieZamowieniePrzekierowanie(zamowienia, ppo.GetGuid()).ToArray();
            var supplierResult = handler.Order(
              supplierOrderItems);

            // On a pipeline error nothing has been changed yet: no item, reservation or supplier
            // order is touched.
            if (!string.IsNullOrEmpty(supplierResult.Error))
            {
                return supplierResult.Error;
            }

            // Results are grouped by product number, so the results from several contractors for
            // one number end up in one list.
            Dictionary<string, List<OnlineOrderItemResult>> productResults = supplierResult.OrderItemsResult.GroupBy(item => item.CyvedorNumber).ToDictionary(item => item.Key, item => item.ToList());
            foreach (var zamowienie in zamowienia)
            {
                // An item is matched by its replacement number when one is set, otherwise by its
                // own number; the result is null when the pipeline returned nothing for that
                // number.
                List<OnlineOrderItemResult> productSuppliersResults = productResults.Where(item => item.Key == (string.IsNullOrEmpty(zamowienie.NrCyvedorZastepnika) ? zamowienie.NrCyvedor : zamowienie.NrCyvedorZastepnika)).Select(item => item.Value).FirstOrDefault();

                if (productSuppliersResults != null)
                {
                    // Replacement data is taken only from the result whose ContractorId is 1;
                    // replacements reported for other contractors are not applied.
                    var firstOrDefault = productSuppliersResults.Where(orderRes => orderRes.ContractorId == 1).FirstOrDefault();
                    if (firstOrDefault != null
                        && !string.IsNullOrEmpty(firstOrDefault.ReplacerCyvedorNumber))
                    {
                        zamowienie.NrCyvedorZastepnika = firstOrDefault.ReplacerCyvedorNumber;
                        zamowienie.PrefiksZast = firstOrDefault.ReplacerPrefiks;
                        zamowienie.IndeksZast = firstOrDefault.ReplacerIndeks;
                        zamowienie.NazwaZast = firstOrDefault.ReplacerName;
                    }

                    // Quantities from all contractors are summed before the clamp at zero. For
                    // example, results 3, 2 and -1 give 4, and a lone -2 gives 0.
                    var quantityBuyed = Math.Max(productSuppliersResults.Sum(resSum => resSum.QuantityBuyed), 0);

                    // IloscZamowionaMP is overwritten, while the pending quantity is added on top
                    // of what is already there. For example, pending 1 plus bought 4 gives 5.
                    zamowienie.IloscZamowionaMP = quantityBuyed;
                    zamowienie.IloscOczekujacychDoZalozenia += quantityBuyed;
                }
            }
            
            // Repricing runs on the mutated list before the reservations are created from it,
            // using the contractor's own row.
            svCeny.PrzeliczCenyDlaKlienta(zamowienia, dr_kontr, false, ppo.PricesList);

            SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, dr_kontr, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);

            // Second pass for the lead branch, over the same list after the contractor pass.
            if (drKontrTech != null)
            {
                // dra rezerwacja oczekująca dla filii nadrzędnej
                foreach (var z in zamowienia)
                {
                    // The pending quantity is reset to the bought quantity rather than the
                    // accumulated value. For example, pending 5 and bought 4 gives the lead branch
                    // 4. The item is linked to its PozId and PozIdMM is cleared.
                    z.IloscOczekujacychDoZalozenia = z.IloscZamowionaMP;
                    z.PozIdWiazanieOczek = z.PozId;
                    z.PozIdMM = 0;
                }
                svCeny.PrzeliczCenyDlaKlienta(zamowienia, drKontrTech, false, ppo.PricesList);
                SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, drKontrTech, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);
            }

            // Results are regrouped by ContractorId, so one order document is saved per
            // contractor.
            Dictionary<int, List<OnlineOrderItemResult>> contractorsOrderResults = supplierResult.OrderItemsResult.GroupBy(item => item.ContractorId).ToDictionary(item => item.Key, item => item.ToList());
            SVMagazyn svMag = new SVMagazyn();
            // The warehouse comes from the contractor's own branch, even when the pipeline ran for
            // the lead branch.
            int idMag = svMag.ZwrocGlownyMagazynFilii(int.Parse(dr_kontr["filia_id"].ToString()));

            SVZamowienie SVZ = new SVZamowienie();
            foreach (KeyValuePair<int, List<OnlineOrderItemResult>> contractorsOrderResult in contractorsOrderResults)
            {
                var conractorOrderResults = contractorsOrderResult.Value;
                if (conractorOrderResults.IsNotEmpty())
                {
                    // The contractor id is passed in two argument positions, and the pipeline's
                    // MPOrderGuid is stored as the text reference; the out value is discarded.
                    var zam_nr = SVZ.ZapiszZamowienia(contractorsOrderResult.Key, DateTime.Now, 0, supplierResult.MPOrderGuid.ToString(), 1, (int)dr_kontr["filia_id"], false, contractorsOrderResult.Key, out _);
                    SVZ.AktualizujStatusZamowienia(zam_nr, 1, DateTime.Now);

                    foreach (OnlineOrderItemResult item in conractorOrderResults)
                    {
                        // The requested quantity comes from the pipeline's request items, matched
                        // by ProductId. A result with no matching request item gets 0 and produces
                        // no position.
                        OnlineOrderItem requestItem = supplierResult.OrderItems.Where(x => x.ProductId == item.ProductId).FirstOrDefault();
                        decimal quantityOrdered = requestItem?.QuantityOrdered ?? 0;

                        if (quantityOrdered > 0)
                        {
                            // The article's average price in the main warehouse is the price
                            // stored on the new position.
                            Decimal StrataCenaMagazynu = svCeny.ZwrocCeneSredniaArt(item.ProductId, idMag, null);

                            // zapisywanie pozycji w poleceniu zamówienia
                            SVZ.ZapiszPozycjeZamowienia(item.ProductId, 1, zam_nr, quantityOrdered, StrataCenaMagazynu, 1, "R", 0, ppo.UwagiMco, 0);

                            // All positions of the order are reloaded to find the row id of the
                            // position just saved for this product; FirstOrDefault yields 0 when
                            // none is found.
                            DataTable DZD_poz = SVZ.ZwrocPozycjeZamowienia(zam_nr);
                            int idWierszMagCentr = DZD_poz.AsEnumerable().Where(x => x.Field<int>("art_id") == item.ProductId).Select(x => x.Field<int>("id")).FirstOrDefault();

                            // The position row gets the supplier's net price and both the bought
                            // quantity and the requested quantity.
                            SVZ.EdytujZamowionePozycje(
                            idWierszMagCentr,
                            item.ProductId,
                            idMag,
                            zam_nr,
                            item.PriceExclTax,
                            item.QuantityBuyed,
                            quantityOrdered,
                            0,
                            0,
                            "");

                            SVZ.AktualizujStatusPozycji(idWierszMagCentr, item.ProductId, idMag, 0);
                        }
                    }
                }
            }

            // An empty string is what Handle treats as success.
            return string.Empty;
        }

        /// <summary>
        /// Main entry point. It authenticates the contractor, parses the request lines and places
        /// the internal order (for a branch, the lead branch's order too). It then orders from an
        /// online supplier and returns the formatted response lines. Any exception is logged and
        /// the list built so far is returned. That list may be the single authorization error line
        /// or an empty list.
        /// </summary>
        public List<string> Handle(PurchaseProductsOnlineCommand ppo)
        {
            var svCeny = new SVCeny();
            SVSprzedaz SprzedazDL = new SVSprzedaz();

            List<string> listaOdpowiedz = new List<string>();
            try
            {
                SVKontrahent SVK = new SVKontrahent();
                // Zero rows means the Fiks and contractor number do not identify an active
                // contractor.
                DataTable dt_kontr = SVK.ZaladujKontrahentaAktywny(ppo.Fiks, ppo.NrKontrahentaCyvedor);
                if (dt_kontr.Rows.Count == 0)
                {
                    // The error line is added before throwing so that the outer catch returns it
                    // to the caller.
                    listaOdpowiedz = new List<string>();
                    listaOdpowiedz.Add("Błąd autoryzacji użytkownika. Fiks: " + ppo.Fiks + " Nr kontrahenta: " + ppo.NrKontrahentaCyvedor);
                    throw new Exception("Błąd autoryzacji użytkownika");
                }
                DataRow dr_kontr = dt_kontr.Rows[0];
                int kontr_id = (int)dr_kontr["kontr_id"];
                int filia_id = dr_kontr["filia_id"].ToInt();
                // The "T" flag is passed to ZlozZamowieniePH as a separate argument.
                bool wyst_wzw = dr_kontr["automatycznie_wystaw_wz_z_rezerw_internet"].ToString() == "T";

                bool odblok_czas = false;
                // st_kont is the block status copied onto every item; its letters are tested
                // later, and odblok_czas is passed on to every order and reservation call.
                string st_kont = SVK.ZwrocBlokadeKontrahentaPH(dr_kontr, out odblok_czas);

                List<Cls.CLZamowienie> zamowienia = new List<Cls.CLZamowienie>();
                SVUzytkownik SVU = new SVUzytkownik();

                // jestFilia also yields the lead branch's contractor id and branch id; the
                // contractor id is used only by ZlozZamowieniePHFiliaNadrzedna.
                bool jestFilia = SVU.ZwrocKontrIdTechFilii(filia_id, out int kontr_id_techWiodaca, out int filiaIdTechWiodaca);

                DataRow drKontrTech = null;
                if (jestFilia)
                {
                    // zmiana na kontr_id filii technicznej
                    DataTable dt_kontrTech = SVK.ZaladujKontrahenta(filiaIdTechWiodaca);
                    // drKontrTech stays null when there is no lead branch;
                    // AutoOrderInOnlineSuppliers uses that null to skip its second pass.
                    drKontrTech = dt_kontrTech.Rows[0];
                }

                int lp = 1;
                // Each line is "number|quantity" with an optional "|target". For example, "A1|2|X"
                // gives number A1, quantity 2 and Docelowo X. A line whose first field is GUID, in
                // any case, is skipped. Lp counts only the kept lines, so GUID, A|1, B|2 gives Lp
                // 1 and 2. A line without '|' throws here and ends in the outer catch with an
                // empty response.
                for (int i = 0; i < ppo.ListaNrCyvedorIlosc.Count; i++)
                {
                    string[] para = ppo.ListaNrCyvedorIlosc[i].Split('|');

                    if (para[0].Equals("GUID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    var z = new Cls.CLZamowienie();
                    z.NrCyvedor = para[0];
                    z.IloscZamawiana = para[1].ToDecimal();
                    z.Blokada = st_kont;
                    if (para.Length == 3)
                        z.Docelowo = para[2];
                    zamowienia.Add(z);
                    z.Lp = lp++;
                    z.WierszPytanie = ppo.ListaNrCyvedorIlosc[i];
                }

                // The parsed request is logged before any order is placed.
                _webServiceLogger.ZapiszPytanieWsLog(zamowienia, kontr_id, "ZamowTowaryPH", "", ppo.GetGuid(), ppo.Zrodlo);

                // Set whenever supplier ordering fails; for a branch this later triggers repricing
                // and reservations on the contractor's own row.
                bool bladZamawiania = false;
                //sprawdza blokade lub brak dostępu - tu jeszcze raz żeby wypełnić polecenie do zamówienia i zapytania ofertowego
                if (st_kont.IndexOfAny(new char[] { 'Z', 'D' }) != -1)
                {
                    // A block status containing Z or D places no order: only the stock and price
                    // list is prepared, logged and returned.
                    PrzygotowanieListyStanCen prz = new PrzygotowanieListyStanCen();
                    prz.PrzygotujListeStanCeny(zamowienia, dr_kontr);

                    // OdpowiedzMp selects the MP or PH response line format, here and for the
                    // final response.
                    if (ppo.OdpowiedzMp)
                        listaOdpowiedz = Cls.CLZamowienie.ZwrocListeStanCenyMP(zamowienia);
                    else
                        listaOdpowiedz = Cls.CLZamowienie.ZwrocListeStanCenyPH(zamowienia);

                    _webServiceLogger.ZapiszOdpowiedzWsLog(zamowienia);
                    return listaOdpowiedz;
                }

                // The client's address is passed into the internal order for recording.
                string addr = this._protocolProvider.GetAddress(ppo.UserHost);

                // zapisywanie poleceń
                bool sukces = SprzedazDL.ZlozZamowieniePH(zamowienia, dr_kontr, odblok_czas, addr, ppo.GetGuid(), ppo.UwagiMco, ppo.OdbiorOsobisty, zamowienia, wyst_wzw, ppo.PricesList);

                // Supplier ordering is attempted only if the internal order succeeded, and for a
                // branch only if the lead branch order did too.
                if (sukces)
                {
                    // zapytania dla filii podrzędnej
                    if (jestFilia)
                    {
                        // If the lead branch order fails, the items are repriced and reserved for
                        // the contractor itself. sukces stays false, so no supplier order follows.
                        sukces = SprzedazDL.ZlozZamowieniePHFiliaNadrzedna(zamowienia, drKontrTech, odblok_czas, addr, ppo.GetGuid(), ppo.UwagiMco, ppo.OdbiorOsobisty, kontr_id_techWiodaca, filia_id);
                        if (!sukces)
                        {
                            // przeliczy naliczenia dla filii podrzędnych
                            svCeny.PrzeliczCenyDlaKlienta(zamowienia, dr_kontr, false, ppo.PricesList);
                            SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, dr_kontr, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);
                        }
                    }
                }

                SelroTro.MotoDB.Settings.SettingsRepository _settingsRepository = new SelroTro.MotoDB.Settings.SettingsRepository(new SelroTro.MotoDB.Connection.DbConnectionFactory());
                if (sukces)
                {

                    // The value "T" selects the configurable pipeline; any other value uses the
                    // single external supplier service.
                    var onlineSuppliersSettingValue = SelroTro.MotoDB.OnlineSuppliers.SupplierPipelineDbConfigurationRepository.GetOnlineSuppliersAutoOrderSettings();
                    if (onlineSuppliersSettingValue.Equals("T"))
                    {
                        var result = AutoOrderInOnlineSuppliers(ppo, dr_kontr, drKontrTech, zamowienia, odblok_czas);
                        // A non-empty pipeline result is logged with a fixed message and counts as
                        // an ordering failure.
                        if (!string.IsNullOrEmpty(result))
                        {
                            _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH (w MP) fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, $"Błąd autoryzacji lub blokada kontr_id={kontr_id}", null);
                            bladZamawiania = true;
                        }
                    }
                    else
                    {

                        // Sprawdza powiazania katalog a dostawca i wykonuje zapytanie przekierowanie.
                        SVZamowienie z = new SVZamowienie();
                        // For a branch, the supplier is looked up for the lead branch's branch.
                        DataRow dr_odb = jestFilia ? drKontrTech : dr_kontr;
                        int filId = (int)dr_odb["filia_id"];
                        DataTable dt_dost = z.ZwrocDostawceMPFGlowneNumery(filId);

                        string addr_ws1 = "";
                        string addr_ws2 = "";
                        string fiks = "";
                        string cyvedor = "";
                        string pin = "";
                        int kontr_id_dost = 0;

                        // Only the first supplier row is used; with no row, fiks stays empty and
                        // "Brak dostawcy MPF" is logged.
                        if (dt_dost.Rows.Count > 0)
                        {
                            DataRow dr_dost = dt_dost.Rows[0];
                            addr_ws1 = dr_dost["adres_ws1"].ToString();
                            addr_ws2 = dr_dost["adres_ws2"].ToString();
                            fiks = dr_dost["fiks"].ToString();
                            cyvedor = dr_dost["cyvedor"].ToString();
                            pin = dr_dost["pin"].ToString();
                            kontr_id_dost = (int)dr_dost["kontr_id"];
                        }
                        if (fiks != "")
                        {
                            SelroTroWebServiceInfo ws_info = new SelroTroWebServiceInfo();
                            ws_info.PrimaryWebService = addr_ws1;
                            ws_info.SecondaryWebService = addr_ws2;
                            ws_info.SupplierCyvedor = cyvedor;
                            ws_info.SupplierFix = fiks;
                            ws_info.SupplierCode = pin;
                            // The service is checked before ordering; if it is inactive, both
                            // addresses are logged as a connection error.
                            if (_externalService.IsServiceActive(
                                ws_info))
                            {
                                // wykonuje zamowienie
                                try
                                {
                                    // Items belonging to another supplier have their quantity to
                                    // order zeroed before the request is built from the list.
                                    foreach (var art in zamowienia)
                                    {
                                        if (!(art.DostawcaId == kontr_id_dost))
                                            art.IloscDoZamowieniaMP = 0M; // do zera ilość gdy brak zapytań w MPF
                                    }

                                    // The same request GUID as the logged request is sent, with an
                                    // empty forwarded number.
                                    var purchaseResult = _externalService.Purchase(
                                      ws_info,
                                      new ProductInfo
                                      {
                                          Guid = ppo.GetGuid(),
                                          Products = Cls.CLZamowienie.ZwrocListeZapytanieZamowieniePrzekierowanie(zamowienia, ppo.GetGuid()).ToArray(),
                                          Nr_przekierowanego = ""
                                      });

                                    // Success needs authorization and an Error equal to the empty
                                    // string; a null Error also counts as failure.
                                    if (purchaseResult.Authorization && purchaseResult.Error == string.Empty)
                                    {
                                        // Results are matched to items by position j, not by
                                        // number. A result list longer than zamowienia throws, and
                                        // the catch below logs it as a failure.
                                        for (int j = 0; j < purchaseResult.Products.Count; j++)
                                        {
                                            PurchasedProduct artRes = purchaseResult.Products[j];
                                            Cls.CLZamowienie art = zamowienia[j];
                                            if (!string.IsNullOrEmpty(artRes.MotonumberReplacement))
                                            {
                                                art.NrCyvedorZastepnika = artRes.MotonumberReplacement;
                                                art.PrefiksZast = artRes.PrefixReplacement;
                                                art.IndeksZast = artRes.IndexReplacement;
                                                art.NazwaZast = artRes.NameReplacement;
                                            }

                                            // A negative returned quantity counts as 0; the
                                            // pending quantity is increased by the same amount.
                                            var quantityBuyed = Math.Max(artRes.Quantity, 0);
                                            art.IloscZamowionaMP = quantityBuyed;
                                            art.IloscOczekujacychDoZalozenia += quantityBuyed;
                                        }


                                        // Same contractor and lead-branch reservation passes as in
                                        // AutoOrderInOnlineSuppliers, with the same reset of the
                                        // pending quantity to the bought quantity.
                                        svCeny.PrzeliczCenyDlaKlienta(zamowienia, dr_kontr, false, ppo.PricesList);

                                        SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, dr_kontr, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);

                                        if (jestFilia)
                                        {
                                            // ustawia dla filii podrzednej
                                            foreach (var art in zamowienia)
                                            {
                                                art.IloscOczekujacychDoZalozenia = art.IloscZamowionaMP;
                                                art.PozIdWiazanieOczek = art.PozId;
                                                art.PozIdMM = 0;
                                            }
                                            svCeny.PrzeliczCenyDlaKlienta(zamowienia, drKontrTech, false, ppo.PricesList);

                                            SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, drKontrTech, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);
                                        }

                                    }
                                    else
                                    {
                                        // An unauthorized or erroneous purchase is logged against
                                        // the requesting contractor.
                                        _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH (w MP) fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, $"Błąd autoryzacji lub blokada kontr_id={kontr_id}", null);
                                        bladZamawiania = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is logged, and the original request lines are
                                    // logged with an empty response as not confirmed.
                                    _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH (w MP) fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, string.Empty, ex);
                                    _webServiceLogger.ZapiszPytOdpWsLog(ppo.ListaNrCyvedorIlosc, new List<string>(), kontr_id, "Niepotwierdzone w MP", "", ppo.GetGuid());
                                    bladZamawiania = true;
                                }
                            }
                            else
                            {
                                // Logs the supplier's own fiks and number, not the requesting
                                // contractor's.
                                _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH (w MP) fiks: " + fiks + " nrkl: " + cyvedor, "Błąd połączenia z serwerem\n" + addr_ws1 + "\n" + addr_ws2, null);
                                bladZamawiania = true;
                            }
                        }
                        else
                        {
                            _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH (w MP) fiks: " + fiks + " nrkl: " + cyvedor, "Brak dostawcy MPF", null);
                            bladZamawiania = true;
                        }
                    }
                }

                // For a branch, any supplier failure falls back to pricing and reservations for
                // the contractor's own row. This cannot repeat the fallback above, because that
                // one leaves sukces false and no supplier order is attempted.
                if (jestFilia)
                {
                    if (bladZamawiania)
                    {
                        // przeliczy naliczenia dla filii podrzędnej
                        svCeny.PrzeliczCenyDlaKlienta(zamowienia, dr_kontr, false, ppo.PricesList);
                        SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia, dr_kontr, odblok_czas, ppo.UwagiMco, ppo.OdbiorOsobisty);
                    }
                }

                // The quantity to order is cleared on every item before the response lines are
                // built.
                foreach (var art in zamowienia)
                {
                    art.IloscDoZamowieniaMP = 0; // do zera ilość gdy brak zapytań w MPF
                }

                if (ppo.OdpowiedzMp)
                {
                    listaOdpowiedz = Cls.CLZamowienie.ZwrocListeZamowienieMP(zamowienia);
                }
                else
                {
                    listaOdpowiedz = Cls.CLZamowienie.ZwrocListeZamowieniePH(zamowienia);
                }

                // For extended commands, the original position index is prefixed to the response
                // lines that need it.
                CheckIfIndexWasAdded(ref listaOdpowiedz, ppo);

                _webServiceLogger.ZapiszOdpowiedzWsLog(zamowienia);
            }
            catch (Exception ex)
            {
                // Every exception, including the deliberate authorization one, ends here; the
                // method then returns the list as it stands.
                _webServiceLogger.ZapiszWLoguBlad("ZamowTowaryPH fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, string.Empty, ex);
            }

            return listaOdpowiedz;
        }

        /// <summary>
        /// For each response line that does not split into exactly 8 '|' fields, prefixes Item1 of
        /// the entry at the same index in ProcessedPositionsWithIndex. For example, "A|1|x" with
        /// Item1 7 becomes "7|A|1|x". Lines with 8 fields, and commands that are not the extension
        /// type, are left unchanged. The extension's list must have at least as many entries as the
        /// response has lines.
        /// </summary>
        private void CheckIfIndexWasAdded(ref List<string> lista, PurchaseProductsOnlineCommand ppo)
        {
            for (int i = 0; i < lista.Count; i++)
            {
                var posArr = lista[i].Split('|');
                if (posArr.Length != 8)
                {
                    if (ppo is PurchaseProductOnlineCommandExtension extensioned)
                    {
                        lista[i] = extensioned.ProcessedPositionsWithIndex[i].Item1.ToString() + "|" + lista[i];
                    }
                    
                }
            }
        }

        /// <summary>
        /// A variant of Handle for extended commands. There is no lead-branch handling and no
        /// auto-order setting check: the external service is always used. Null is passed as the
        /// price list to ZlozZamowieniePH. Items may belong to either of two suppliers, and the
        /// response comes from the decorator builders, which receive the command. Errors are logged
        /// and the list built so far is returned, as in Handle.
        /// </summary>
        public List<string> HandleSpecialBranchToMP(PurchaseProductOnlineCommandExtension ppo)
        {
            var cenaService = new SVCeny();
            SVSprzedaz SprzedazDL = new SVSprzedaz();

            List<string> listaOdpowiedz = new List<string>();

            try
            {
                SVKontrahent kontrahentRepository = new SVKontrahent();
                // Zero rows means the Fiks and contractor number do not identify an active
                // contractor; the error line below is what the caller receives.
                DataTable kontrahentTable = kontrahentRepository.ZaladujKontrahentaAktywny(ppo.Fiks, ppo.NrKontrahentaCyvedor);
                if (kontrahentTable.Rows.Count == 0)
                {
                    listaOdpowiedz = new List<string>();
                    listaOdpowiedz.Add("Błąd autoryzacji użytkownika. Fiks: " + ppo.Fiks + " Nr kontrahenta: " + ppo.NrKontrahentaCyvedor);
                    throw new Exception("Błąd autoryzacji użytkownika");
                }

                DataRow kontrahentDataRow = kontrahentTable.Rows[0];
                int kontr_id = (int)kontrahentDataRow["kontr_id"];
                int filiaId = kontrahentDataRow["filia_id"].ToInt();
                bool autoWZ = kontrahentDataRow["automatycznie_wystaw_wz_z_rezerw_internet"].ToString() == "T";

                bool odblok_czas = false;
                // st_kont is the block status copied onto each item; odblok_czas is passed to the
                // order and reservation calls.
                string st_kont = kontrahentRepository.ZwrocBlokadeKontrahentaPH(kontrahentDataRow, out odblok_czas);

                List<Cls.CLZamowienie> zamowienia = new List<Cls.CLZamowienie>();
                SVUzytkownik SVU = new SVUzytkownik();

                int lp = 1;
                // Same line parsing as in Handle: GUID lines are skipped, the third field is
                // optional and Lp counts only the kept lines.
                for (int i = 0; i < ppo.ListaNrCyvedorIlosc.Count; i++)
                {
                    string[] para = ppo.ListaNrCyvedorIlosc[i].Split('|');

                    if (para[0].Equals("GUID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    var z = new Cls.CLZamowienie();
                    z.NrCyvedor = para[0];
                    z.IloscZamawiana = para[1].ToDecimal();
                    z.Blokada = st_kont;

                    if (para.Length == 3)
                        z.Docelowo = para[2];
                    zamowienia.Add(z);
                    z.Lp = lp++;
                    z.WierszPytanie = ppo.ListaNrCyvedorIlosc[i];
                }

                // The parsed request is logged before any order is placed.
                _webServiceLogger.ZapiszPytanieWsLog(
                  zamowienia,
                  kontr_id,
                  "ZamowTowaryPH",
                  "",
                  ppo.GetGuid(),
                  ppo.Zrodlo);

                bool bladZamawiania = false;
                //sprawdza blokade lub brak dostępu - tu jeszcze raz żeby wypełnić polecenie do zamówienia i zapytania ofertowego
                if (st_kont.IndexOfAny(new char[] { 'Z', 'D' }) != -1)
                {
                    PrzygotowanieListyStanCen prz = new PrzygotowanieListyStanCen();
                    prz.PrzygotujListeStanCeny(zamowienia, kontrahentDataRow);

                    if (ppo.OdpowiedzMp)
                        listaOdpowiedz = Cls.CLZamowienie.ZwrocListeStanCenyMP(zamowienia);
                    else
                        listaOdpowiedz = Cls.CLZamowienie.ZwrocListeStanCenyPH(zamowienia);

                    _webServiceLogger.ZapiszOdpowiedzWsLog(zamowienia);
                    return listaOdpowiedz;
                }

                // The client's address is passed into the internal order for recording.
                string addr = this._protocolProvider.GetAddress(ppo.UserHost);

                // zapisywanie poleceń
                bool sukces = SprzedazDL.ZlozZamowieniePH(
                  zamowienia,
                  kontrahentDataRow,
                  odblok_czas,
                  addr,
                  ppo.GetGuid(),
                  ppo.UwagiMco,
                  ppo.OdbiorOsobisty,
                  zamowienia,
                  autoWZ,
                  null);

                // Supplier ordering is attempted only after a successful internal order; otherwise
                // the items go straight to the response.
                if (sukces)
                {
                    // Sprawdza powiazania katalog a dostawca i wykonuje zapytanie przekierowanie.
                    SVZamowienie z = new SVZamowienie();
                    DataRow dr_odb = kontrahentDataRow;
                    int filId = (int)dr_odb["filia_id"];
                    // The main supplier gives the web-service data; the second supplier
                    // contributes only its contractor id, and the request still goes to the first
                    // supplier's service.
                    DataTable dt_dost = z.ZwrocDostawceMPFGlowneNumery(filId);
                    DataTable dt_dost2 = z.ZwrocDostawceGP(filId);

                    string addr_ws1 = "";
                    string addr_ws2 = "";
                    string fiks = "";
                    string cyvedor = "";
                    string pin = "";
                    int kontr_id_dostContr1 = 0;
                    int kontr_id_dostContr2 = 0;

                    // Only the first row of each lookup is used.
                    if (dt_dost.Rows.Count > 0)
                    {
                        DataRow dr_dost = dt_dost.Rows[0];
                        addr_ws1 = dr_dost["adres_ws1"].ToString();
                        addr_ws2 = dr_dost["adres_ws2"].ToString();
                        fiks = dr_dost["fiks"].ToString();
                        cyvedor = dr_dost["cyvedor"].ToString();
                        pin = dr_dost["pin"].ToString();
                        kontr_id_dostContr1 = (int)dr_dost["kontr_id"];
                    }

                    // With no second supplier row, kontr_id_dostContr2 stays 0, so the filter
                    // below also keeps items whose DostawcaId is 0.
                    if (dt_dost2.Rows.Count > 0)
                    {
                        DataRow dr_dost = dt_dost2.Rows[0];
                        kontr_id_dostContr2 = (int)dr_dost["kontr_id"];
                    }

                    // An empty fiks means no main supplier row, which is logged as a missing
                    // supplier.
                    if (fiks != "")
                    {
                        SelroTroWebServiceInfo ws_info = new SelroTroWebServiceInfo();
                        ws_info.PrimaryWebService = addr_ws1;
                        ws_info.SecondaryWebService = addr_ws2;
                        ws_info.SupplierCyvedor = cyvedor;
                        ws_info.SupplierFix = fiks;
                        ws_info.SupplierCode = pin;
                        // The service is checked before ordering; if it is inactive, both
                        // addresses are logged as a connection error.
                        if (_externalService.IsServiceActive(
                          ws_info))
                        {
                            // wykonuje zamowienie
                            try
                            {
                                foreach (var art in zamowienia)
                                {
                                    // Items from either supplier keep their quantity to order; all
                                    // others are zeroed before the request is built.
                                    if (!(art.DostawcaId == kontr_id_dostContr1 || art.DostawcaId == kontr_id_dostContr2))
                                        art.IloscDoZamowieniaMP = 0M; // do zera ilość gdy brak zapytań w MPF
                                }

                                // The same request GUID as the logged request is sent, with an
                                // empty forwarded number.
                                var purchaseResult = _externalService.Purchase(
                                  ws_info,
                                  new ProductInfo
                                  {
                                      Guid = ppo.GetGuid(),
                                      Products = Cls.CLZamowienie.ZwrocListeZapytanieZamowieniePrzekierowanie(zamowienia, ppo.GetGuid()).ToArray(),
                                      Nr_przekierowanego = ""
                                  });

                                // Success needs authorization and an Error equal to the empty
                                // string; a null Error also counts as failure.
                                if (purchaseResult.Authorization && purchaseResult.Error == string.Empty)
                                {
                                    // Results are matched to items by position, exactly as in
                                    // Handle.
                                    for (int j = 0; j < purchaseResult.Products.Count; j++)
                                    {
                                        PurchasedProduct artRes = purchaseResult.Products[j];
                                        Cls.CLZamowienie art = zamowienia[j];
                                        if (!string.IsNullOrEmpty(artRes.MotonumberReplacement))
                                        {
                                            art.NrCyvedorZastepnika = artRes.MotonumberReplacement;
                                            art.PrefiksZast = artRes.PrefixReplacement;
                                            art.IndeksZast = artRes.IndexReplacement;
                                            art.NazwaZast = artRes.NameReplacement;
                                        }

                                        // A negative returned quantity counts as 0; the pending
                                        // quantity is increased by it.
                                        var quantityBuyed = Math.Max(artRes.Quantity, 0);
                                        art.IloscZamowionaMP = quantityBuyed;
                                        art.IloscOczekujacychDoZalozenia += quantityBuyed;
                                    }

                                    // Only the contractor's own pricing and reservation pass runs
                                    // here; this method has no lead-branch pass.
                                    cenaService.PrzeliczCenyDlaKlienta(zamowienia,
                                      kontrahentDataRow,
                                      false,
                                      ppo.PricesList);

                                    SprzedazDL.ZalozRezerwacjeOczekujace(zamowienia,
                                      kontrahentDataRow,
                                      odblok_czas,
                                      ppo.UwagiMco,
                                      ppo.OdbiorOsobisty);
                                }
                                else
                                {
                                    // An unauthorized or erroneous purchase is logged against the
                                    // requesting contractor.
                                    _webServiceLogger.ZapiszWLoguBlad(
                                      "ZamowTowaryPH (w MP) fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, 
                                      $"Błąd autoryzacji lub blokada kontr_id={kontr_id}", 
                                      null);
                                    
                                    bladZamawiania = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged, and the request lines are logged with
                                // an empty response as not confirmed.
                                _webServiceLogger.ZapiszWLoguBlad(
                                  "ZamowTowaryPH (w MP) fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor, 
                                  string.Empty, 
                                  ex);

                                _webServiceLogger.ZapiszPytOdpWsLog(
                                  ppo.ListaNrCyvedorIlosc, 
                                  new List<string>(), 
                                  kontr_id, 
                                  "Niepotwierdzone w MP", 
                                  "", 
                                  ppo.GetGuid());

                                bladZamawiania = true;
                            }
                        }
                        else
                        {
                            // Logs the supplier's own fiks and number together with both service
                            // addresses.
                            _webServiceLogger.ZapiszWLoguBlad(
                              "ZamowTowaryPH (w MP) fiks: " + fiks + " nrkl: " + cyvedor,
                              "Błąd połączenia z serwerem\n" + addr_ws1 + "\n" + addr_ws2,
                              null);

                            bladZamawiania = true;
                        }
                    }
                    else
                    {
                        // No main supplier row was found for the contractor's branch.
                        _webServiceLogger.ZapiszWLoguBlad(
                          "ZamowTowaryPH (w MP) fiks: " + fiks + " nrkl: " + cyvedor, 
                          "Brak dostawcy MPF", 
                          null);

                        bladZamawiania = true;
                    }
                }

                // The quantity to order is cleared on every item before the response lines are
                // built.
                foreach (var art in zamowienia)
                {
                    art.IloscDoZamowieniaMP = 0; // do zera ilość gdy brak zapytań w MPF
                }

                // The decorator builders also receive the command, so no CheckIfIndexWasAdded call
                // is made here.
                if (ppo.OdpowiedzMp)
                {
                    listaOdpowiedz = Cls.CLZamowienie.ZwrocListeZamowienieMP_decorator(zamowienia, ppo);
                }
                else
                {
                    listaOdpowiedz = Cls.CLZamowienie.ZwrocListeZamowieniePH_decorator(zamowienia, ppo);
                }

                // The response is logged only on the normal path; exceptions go to the catch
                // below.
                _webServiceLogger.ZapiszOdpowiedzWsLog(zamowienia);
            }
            catch (Exception ex)
            {
                // Every exception, including the deliberate authorization one, ends here; the list
                // as it stands is returned.
                _webServiceLogger.ZapiszWLoguBlad(
                  "ZamowTowaryPH fiks: " + ppo.Fiks + " nrkl: " + ppo.NrKontrahentaCyvedor,
                  string.Empty,
                  ex);
            }

            return listaOdpowiedz;
        }
    }
}
