/*
 * Builds KSeF invoice XML for a sales document identified by its database id, either as a regular
 * invoice (UtworzFakture) or as a correction (UtworzKorekte), and stores the result through svs.
 * Both entry points follow the same path: load document, branch, buyer and line data; run
 * CLObliczenia over the lines for discounted prices and per-rate totals; build header, seller,
 * buyer, optional third party, body, payment, notes and footer of a KsefXml.Faktura; then
 * serialize it with SaveInvoiceXMLToDataBase and queue the document. The private helpers each turn
 * loaded data into one XML fragment and share no state beyond the svs and svl instances. Any
 * exception during a build is caught by the entry point and written to the error log with the
 * document id, and is not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using SelroTro.Obliczenia;
using SelroTro.MotoDB.KSeF.Structures;

namespace SelroTro.MotoDB
{
    public class KSeFFactory
    {
        /// <summary>
        /// Error sink: each entry point's catch hands the exception, a context label and the
        /// document id to ZapiszBlad.
        /// </summary>
        SVLog svl = new SVLog();
        /// <summary>
        /// Single data-access instance used for every load in both entry points and for the final
        /// XML save and queue write.
        /// </summary>
        SVSprzedaz svs = new SVSprzedaz();
        /// <summary>
        ///Najpierw należy wypełnić klasę , a następnie przekazać ją tutaj do serializacji.
        /// </summary>
        public string SaveInvoiceXMLToDataBase(KsefXml.Faktura invoice)
        {
            // Returns the same XML text that was saved; both entry points in this class ignore the
            // return value.
            string ret = "";
            XmlSerializer serializer = new XmlSerializer(typeof(KsefXml.Faktura));

            // Usunięcie przestrzeni nazw xsi i xsd
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Registering an empty prefix makes the serializer write this namespace as the default
            // xmlns on the root, with no prefixed element names.
            ns.Add("", "http://crd.gov.pl/wzor/2025/06/25/13775/"); // Dodanie tylko domyślnej przestrzeni nazw

            // Ustawienia serializacji XML
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false), // Bez BOM
                Indent = true // Estetyczne formatowanie
            };

            // Serializacja do strumienia XML bez przestrzeni nazw xsi i xsd
            using (MemoryStream ms = new MemoryStream())
            {
                // The writer must be disposed before ms.ToArray(), because disposal flushes
                // buffered output; reading the stream inside this block could return truncated
                // XML.
                using (XmlWriter writer = XmlWriter.Create(ms, settings))
                {
                    serializer.Serialize(writer, invoice, ns);
                }
                // Pobierz XML jako string
                ret = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                // Saves under the invoice number from Fa.P_2, so Fa must already be filled in; a
                // null Fa throws NullReferenceException here, which the calling entry point's
                // catch logs.
                svs.SaveXMLInvoice(invoice.Fa.P_2, ret);
            }
            return ret;
        }

        /// <summary>
        /// With paragonowa true the line items are taken from the linked document whose id is
        /// int.Parse(invoice.IDPowiazanego), while header, parties and the VAT table still come
        /// from doksp_id. Rows and annotations are stored on the InvoiceData before the body is
        /// built because CreateInvoiceBody copies them from there.
        /// </summary>
        public void UtworzFakture(int doksp_id, bool paragonowa)
        {
            try
            {
                InvoiceData invoice = svs.LoadInvoiceDataFromDatabase(doksp_id);
                Contrahent subject = svs.LoadBranchData(doksp_id);
                Contrahent contactor = svs.LoadContrahentData(doksp_id);
                // Loaded with the second argument false; UtworzKorekte passes true for the same
                // call.
                InvoiceLine[] invoiceLines = svs.LoadInvoicePositions(doksp_id, false);
                if(paragonowa)
                {
                    // A non-numeric IDPowiazanego makes int.Parse throw, which ends the build and
                    // is logged by the catch below.
                    invoiceLines = svs.LoadInvoicePositions(int.Parse(invoice.IDPowiazanego), false);
                }
                
                // Maps each line's numeric UU_ID to its calculation object; a repeated UU_ID
                // overwrites the earlier entry because the indexer is used instead of Add.
                Dictionary<int, CLPozycjaObl> listaPozObl = new Dictionary<int, CLPozycjaObl>();

                foreach (InvoiceLine pos in invoiceLines)
                {
                    // Each line is calculated with the document-wide invoice.Skonto; the rows
                    // later read CenaNettoSkonto and WartoscNettoSkonto from these objects.
                    CLPozycjaObl po = new CLPozycjaObl(pos.CenaNetto, pos.Ilosc, pos.ProcentVat, "INNE",
                                      pos.CenaNettoPrzed, pos.IloscPrzed, invoice.Skonto, false,false);
                    listaPozObl[int.Parse(pos.UU_ID)] = po;
                }

                // Runs over all positions at once with the document rate Kurs and conversion mode
                // SposobPrzelicz; its per-rate totals feed PrzygotujTabeleVat when the stored VAT
                // table is empty.
                CLObliczenia oblicz = new CLObliczenia(listaPozObl, invoice.Kurs, false, (SelroTro.Ogolne.PrzeliczanieDok)invoice.SposobPrzelicz, true);
                oblicz.WykonajObliczenia();

                // The stored per-rate table wins; the calculated one is used only when the stored
                // one is null or has no entries.
                Dictionary<decimal, TabelaVat> dictionary = PrzygotujTabeleVat(svs.ZwrocTabeleVat(doksp_id), oblicz);

                if (invoice == null || subject == null || contactor == null)
                    throw new Exception(KSeFFactoryErrorCommunicates.LoadingDataError);

                // Rows and annotations are parked on the InvoiceData so that CreateInvoiceBody can
                // copy them into Fa; they must be set before that call.
                invoice.WierszeFa = UtworzWierszeFaktury(invoiceLines, contactor.RodzajKraj, invoice.Kurs,listaPozObl);
                invoice.Adnotacje = this.CreateInvoiceAnnotations(contactor.RodzajKraj, invoice.MPP);

                KsefXml.Faktura inv = new KsefXml.Faktura();
                inv.Naglowek = this.CreateInvoiceHeader();
                // The buyer's RodzajKraj "U" controls whether the seller's tax prefix element is
                // emitted.
                inv.Podmiot1 = this.CreateInvoiceSubject1(subject, contactor.RodzajKraj == "U");
                // Returns null for a RodzajKraj other than K, U or N, and throws for an invalid
                // NIP under "K" or an unparsable country code under "U" and "N".
                inv.Podmiot2 = this.CreateInvoiceSubject2(contactor);

                // A third party is added only when the buyer record has a named recipient; its
                // identity and role come from contactor.Odbiorca.
                if (!String.IsNullOrEmpty(contactor.Odbiorca.Nazwa))
                    inv.Podmiot3.Add(this.CreateInvoiceSubject3(contactor));

                inv.Fa = this.CreateInvoiceBody(invoice, dictionary, contactor.RodzajKraj);

                // Payment combines the document's payment-method number and due date with the
                // seller branch's bank account and bank name.
                inv.Fa.Platnosc = UtworzPlatnosc(invoice.NrSposobuPlatnosci,invoice.TerminPlatnosci,subject.NrKontaBankowego,subject.Bank);


                //wypełnienie notatki
                if (!String.IsNullOrEmpty(subject.InfoPunkt))
                {
                    string tresc = subject.InfoPunkt;
                    // Free-text values are cut to 256 characters, e.g. a 300-character note keeps
                    // only its first 256.
                    if (tresc.Length > 256)
                        tresc = tresc.Substring(0, 256);

                    inv.Fa.DodatkowyOpis.Add(new KsefXml.TKluczWartosc { Klucz = "Punkt sprzedaży", Wartosc = tresc });
                }

                //wypełnienie notatki
                if (invoice.AdnotacjeGALBEVIA?.Count > 0)
                {
                    // Each named annotation becomes its own key/value entry; entries with empty
                    // text are skipped and long texts are cut to 256 characters like the
                    // sales-point note.
                    foreach (var galbeviaAnotation in invoice.AdnotacjeGALBEVIA)
                    {
                        if (!String.IsNullOrEmpty(galbeviaAnotation.tekst))
                        {
                            string tresc = galbeviaAnotation.tekst;
                            if (galbeviaAnotation.tekst.Length > 256)
                                tresc = galbeviaAnotation.tekst.Substring(0, 256);

                            inv.Fa.DodatkowyOpis.Add(new KsefXml.TKluczWartosc { Klucz = galbeviaAnotation.nazwa, Wartosc = tresc });
                        }
                    }
                }

                //wypelnienie adnotacji
                if (!String.IsNullOrEmpty(invoice.Uwagi))
                {
                    // The footer object is created only when there are remarks, so documents
                    // without Uwagi serialize with no Stopka.
                    inv.Stopka = new KsefXml.FakturaStopka();
                    inv.Stopka.Informacje.Add(new KsefXml.FakturaStopkaInformacje { StopkaFaktury = invoice.Uwagi });
                }

                //tutaj sie serializuje
                this.SaveInvoiceXMLToDataBase(inv);
                // Queued only after the XML save returned; if serialization or saving throws, the
                // document is not queued and the error is logged instead.
                svs.ZapiszDokumentDoKolejkiKsef(doksp_id);

            }
            catch (Exception ex)
            {
                // Every failure is swallowed after logging it with doksp_id, so the caller cannot
                // tell from this method whether an invoice was produced.
                svl.ZapiszBlad("KSeF UtworzFakture", string.Format("doksp_id={0}", doksp_id), ex);
            }
        }

        /// <summary>
        /// Due date and branch account are always added, then the payment form is chosen from the
        /// method matching nrSposobuPlat. Checks run in order: cash, then card or Rozliczenia "P",
        /// then a name containing "przelew" in any letter case, then anything else; a method with
        /// both Gotowka "T" and Polcard "T" is therefore treated as cash.
        /// </summary>
        private KsefXml.FakturaFaPlatnosc UtworzPlatnosc(int nrSposobuPlat, DateTime terminPlatnosci, string nrKontaBankowego, string bank)
        {
            KsefXml.FakturaFaPlatnosc retObj = new KsefXml.FakturaFaPlatnosc();
            retObj.TerminPlatnosci.Add(new KsefXml.FakturaFaPlatnoscTerminPlatnosci { Termin = terminPlatnosci ,TerminSpecified = true});
            retObj.RachunekBankowy.Add(new KsefXml.TRachunekBankowy { NrRB = nrKontaBankowego, NazwaBanku = bank });

            SVKontrahent kon = new SVKontrahent();
            // FirstOrDefault gives null when no method in the list has this number.
            SposobPlatnosci sposobPlat = kon.ZaladujPlatnosciGotowkaPrzelewPolcard().Where(x => x.NrSposobuPlatnosci == nrSposobuPlat).FirstOrDefault();

            if (sposobPlat == null)
            {
                // An unknown method falls back to the same form as a transfer, with no paid flag.
                retObj.FormaPlatnosci = KsefXml.TFormaPlatnosci.Item6;
                retObj.ZaplaconoSpecified = false;
                retObj.FormaPlatnosciSpecified = true;
            }
            else
            {
                if (sposobPlat.Gotowka == "T")
                {
                    retObj.FormaPlatnosci = KsefXml.TFormaPlatnosci.Item1;
                    retObj.Zaplacono = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    retObj.ZaplaconoSpecified = true;
                    // For cash and card the payment date is set to the due date and the invoice is
                    // marked as paid.
                    retObj.DataZaplaty = terminPlatnosci;
                    retObj.DataZaplatySpecified = true;
                    retObj.FormaPlatnosciSpecified = true;
                }
                else if (sposobPlat.Polcard == "T" || sposobPlat.Rozliczenia == "P")
                {
                    retObj.FormaPlatnosci = KsefXml.TFormaPlatnosci.Item2;
                    retObj.Zaplacono = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    retObj.ZaplaconoSpecified = true;
                    retObj.DataZaplaty = terminPlatnosci;
                    retObj.DataZaplatySpecified = true;
                    retObj.FormaPlatnosciSpecified = true;
                }
                else if (sposobPlat.Nazwa.ToLower().Contains("przelew"))
                {
                    // Transfers set only the form; Zaplacono and DataZaplaty stay unspecified, so
                    // they are not serialized.
                    retObj.FormaPlatnosci = KsefXml.TFormaPlatnosci.Item6;
                    retObj.FormaPlatnosciSpecified = true;
                }
                else
                {
                    // Any other method is written as another payment with the method's own name as
                    // its description and no FormaPlatnosci.
                    retObj.PlatnoscInna = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    retObj.OpisPlatnosci = sposobPlat.Nazwa;
                    retObj.PlatnoscInnaSpecified = true;
                }
            }
            return retObj;
        }

        /// <summary>
        /// Returns the stored table unchanged when it has entries; otherwise builds one entry per
        /// rate key of WartoscDlaStawki_Netto, reading the same key from the other five calculated
        /// dictionaries, each of which must hold every such key or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<decimal, TabelaVat> PrzygotujTabeleVat(Dictionary<decimal, TabelaVat> dictionary,CLObliczenia oblicz)
        {
            if(dictionary != null && dictionary.Count > 0)
            {
                return dictionary;
            }

            Dictionary<decimal, TabelaVat> dict = new Dictionary<decimal, TabelaVat>();
            foreach (decimal stawka in oblicz.WartoscDlaStawki_Netto.Keys)
            {
                TabelaVat tabelaVat = new TabelaVat();
                tabelaVat.netto_wal = oblicz.WartoscDlaStawki_Netto[stawka];
                tabelaVat.vat_wal = oblicz.WartoscDlaStawki_Vat[stawka];
                tabelaVat.brutto_wal = oblicz.WartoscDlaStawki_Brutto[stawka];

                tabelaVat.netto_pln = oblicz.WartoscDlaStawki_NettoPLN[stawka];
                tabelaVat.vat_pln = oblicz.WartoscDlaStawki_VatPLN[stawka];
                tabelaVat.brutto_pln = oblicz.WartoscDlaStawki_BruttoPLN[stawka];

                dict[stawka] = tabelaVat;
            }

            return dict;
        }

        //najwazniejszy element dla struktury Ksefu wiasciwe faktury 
        //Podmiot3 jest opcjonalny
        //NrKsef w Fa dlagego istotny dla faktury KOR
        public void UtworzKorekte(int dokspId)
        {
            // Same pipeline as UtworzFakture, but with before/after row pairs, RodzajFaktury
            // forced to KOR, a correction type, a reference to the corrected invoice and
            // MPPKorekta instead of MPP. The corrected invoice is the document whose id is
            // int.Parse(invoice.IDPowiazanego).
            try
            {
                InvoiceData invoice = svs.LoadInvoiceDataFromDatabase(dokspId);
                InvoiceData invoiceKorygowana = null;
                Contrahent subject = svs.LoadBranchData(dokspId);
                Contrahent contactor = svs.LoadContrahentData(dokspId);
                // Loaded with true, unlike the invoice path; UtworzWierszeKorekty reads both the
                // Przed fields and the current fields of each line.
                InvoiceLine[] invoiceLines = svs.LoadInvoicePositions(dokspId, true);

                //obliczenia
                Dictionary<int, CLPozycjaObl> listaPozObl = new Dictionary<int, CLPozycjaObl>();
                foreach (InvoiceLine pos in invoiceLines)
                {
                    CLPozycjaObl po = new CLPozycjaObl(pos.CenaNetto, pos.Ilosc, pos.ProcentVat, "INNE",
                                      pos.CenaNettoPrzed, pos.IloscPrzed, invoice.Skonto, false,false);

                    listaPozObl[int.Parse(pos.UU_ID)] = po;
                }

                // The third argument is true here where the invoice path passes false.
                CLObliczenia oblicz = new CLObliczenia(listaPozObl, invoice.Kurs, true, (SelroTro.Ogolne.PrzeliczanieDok)invoice.SposobPrzelicz, true);
                oblicz.WykonajObliczenia();

                // There is no fallback to calculated totals here, so the stored table alone feeds
                // the body totals.
                Dictionary<decimal, TabelaVat> dictionary = svs.ZwrocTabeleVat(dokspId);

                if (invoice == null || subject == null || contactor == null)
                    throw new Exception(KSeFFactoryErrorCommunicates.LoadingDataError);

                invoiceKorygowana = svs.LoadInvoiceDataFromDatabase(int.Parse(invoice.IDPowiazanego));

                // Set before CreateInvoiceBody, which copies RodzajFaktury from the InvoiceData
                // into Fa.
                invoice.RodzajFaktury = KsefXml.TRodzajFaktury.KOR;

                invoice.WierszeFa = UtworzWierszeKorekty(invoiceLines, contactor.RodzajKraj, invoice.Kurs, listaPozObl);
                invoice.Adnotacje = this.CreateInvoiceAnnotations(contactor.RodzajKraj, invoice.MPPKorekta);

                KsefXml.Faktura inv = new KsefXml.Faktura();
                inv.Naglowek = this.CreateInvoiceHeader();
                inv.Podmiot1 = this.CreateInvoiceSubject1(subject, contactor.RodzajKraj == "U");
                inv.Podmiot2 = this.CreateInvoiceSubject2(contactor);

                if (!String.IsNullOrEmpty(contactor.Odbiorca.Nazwa))
                    inv.Podmiot3.Add(this.CreateInvoiceSubject3(contactor));

                inv.Fa = this.CreateInvoiceBody(invoice, dictionary, contactor.RodzajKraj);

                // TotalDays includes the time of day: a correction issued 10 days after the
                // original gives 10 and Item2, one issued the next day at the same hour gives
                // exactly 1 and Item1, and 1.5 days gives Item2. A correction dated earlier gives
                // a negative value and Item1.
                if ((invoice.DataWystawienia - invoiceKorygowana.DataWystawienia).TotalDays > 1)
                {
                    inv.Fa.TypKorekty = KsefXml.TTypKorekty.Item2;
                }
                else
                {
                    inv.Fa.TypKorekty = KsefXml.TTypKorekty.Item1;
                }

                // Without this flag XmlSerializer would leave TypKorekty out of the output.
                inv.Fa.TypKorektySpecified = true;

                if (!String.IsNullOrEmpty(invoice.TytulKorekty))
                {
                    inv.Fa.PrzyczynaKorekty = invoice.TytulKorekty;
                }

                KsefXml.FakturaFaDaneFaKorygowanej korekta = new KsefXml.FakturaFaDaneFaKorygowanej();
                korekta.DataWystFaKorygowanej = invoiceKorygowana.DataWystawienia;
                korekta.NrFaKorygowanej = invoiceKorygowana.NumerFa;
                // With a KSeF number on the corrected invoice, the number is written together with
                // the NrKSeF flag; otherwise only the NrKSeFN flag is set.
                if (!String.IsNullOrEmpty(invoiceKorygowana.NrKSeF))
                {
                    korekta.NrKSeF = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    korekta.NrKSeFFaKorygowanej = invoiceKorygowana.NrKSeF;
                    korekta.NrKSeFSpecified = true;
                }
                else
                {
                    korekta.NrKSeFN = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    korekta.NrKSeFNSpecified = true;
                }

                inv.Fa.DaneFaKorygowanej.Add(korekta);

               inv.Fa.Platnosc = UtworzPlatnosc(invoice.NrSposobuPlatnosci, invoice.TerminPlatnosci, subject.NrKontaBankowego, subject.Bank);


                //notatka do korekty
                if (!String.IsNullOrEmpty(subject.InfoPunkt))
                {
                    string tresc = subject.InfoPunkt;
                    if (tresc.Length > 256)
                        tresc = tresc.Substring(0, 256);

                    inv.Fa.DodatkowyOpis.Add(new KsefXml.TKluczWartosc { Klucz = "Punkt sprzedaży", Wartosc = tresc });
                }

                //wypelnienie adnotacji
                if (!String.IsNullOrEmpty(invoice.Uwagi))
                    {
                        inv.Stopka = new KsefXml.FakturaStopka();
                        inv.Stopka.Informacje.Add(new KsefXml.FakturaStopkaInformacje { StopkaFaktury = invoice.Uwagi });
                    }

                //tutaj sie serializuje
                this.SaveInvoiceXMLToDataBase(inv);
                svs.ZapiszDokumentDoKolejkiKsef(dokspId);
            }
            catch (Exception ex)
            {

                svl.ZapiszBlad("KSeF UtworzKorekte", string.Format("doksp_id={0}", dokspId), ex);
            }

        }
        
        /// <summary>
        /// DataWytworzeniaFa takes the local clock at build time rather than any invoice date, so
        /// regenerating a document changes it; KodFormularza is a fresh default instance.
        /// </summary>
        private KsefXml.TNaglowek CreateInvoiceHeader()
        {
            return new KsefXml.TNaglowek
            {
                DataWytworzeniaFa = DateTime.Now,
                WariantFormularza = KsefXml.TNaglowekWariantFormularza.Item3,
                KodFormularza = new KsefXml.TNaglowekKodFormularza()
            };
        }

        /// <summary>
        /// The seller's NIP is reduced to digits by FormatNIP and the address always uses country
        /// PL. PrefiksPodatnikaSpecified follows czyPodmiot2Unijny, so the prefix element is
        /// serialized only when the buyer's RodzajKraj is "U". One contact entry carries the branch
        /// e-mail and phone.
        /// </summary>
        private KsefXml.FakturaPodmiot1 CreateInvoiceSubject1(SelroTro.MotoDB.KSeF.Structures.Contrahent subject, bool czyPodmiot2Unijny)
        {
            return new KsefXml.FakturaPodmiot1
            {
                PrefiksPodatnika = czyPodmiot2Unijny == false ? KsefXml.TKodyKrajowUE.PL : KsefXml.TKodyKrajowUE.PL,
                PrefiksPodatnikaSpecified = czyPodmiot2Unijny,
                DaneIdentyfikacyjne = CreateSubject1(this.FormatNIP(subject.NIP), subject.Nazwa),
                Adres = this.UtworzPoleZAdresemPodmiot1(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju.PL, subject),
                DaneKontaktowe =
                {
                    CreateContactDetailsOfSubject1(subject.EMail,subject.Telefon),
                }
            };
        }

        //troche mozliwosci, podmiot2 to odbiorca, kon.RodzajKraj == "K"
        //Numer NIP, albo bez tej informacji, wtedy BrakID jako wartosc T
        private KsefXml.FakturaPodmiot2 CreateInvoiceSubject2(SelroTro.MotoDB.KSeF.Structures.Contrahent subject)
        {
            // Chooses the buyer identity by RodzajKraj: "K" uses country PL with an optional NIP,
            // "U" expects a NIP with a country prefix or none at all, and "N" takes any number or
            // none. TSubject serves the branches that do not call CreateSubject2; any other
            // RodzajKraj returns null.
            KsefXml.TPodmiot2 TSubject = new KsefXml.TPodmiot2();

            if (subject.RodzajKraj == "K")
            {
                if (!String.IsNullOrEmpty(subject.NIP))
                {
                    // Only a non-empty NIP is checked; it passes with exactly 10 digits after
                    // stripping other characters, e.g. "123-456-78-90", while "12345" throws
                    // IncorrectNIPError.
                    if(!CheckIfNIPCorrect(subject.NIP))
                    {
                        throw new Exception(KSeFFactoryErrorCommunicates.IncorrectNIPError);
                    }

                    KsefXml.FakturaPodmiot2 res = new KsefXml.FakturaPodmiot2
                    {
                        DaneIdentyfikacyjne = CreateSubject2(this.FormatNIP(subject.NIP), subject.Nazwa),
                        Adres = this.UtworzPoleZAdresemPodmiot2(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju.PL, subject),
                        JST = KsefXml.FakturaPodmiot2JST.Item2,
                        GV = KsefXml.FakturaPodmiot2GV.Item2
                    };
                    // Replaces the initializer's JST value: Item1 when the recipient record's JST
                    // flag is "T", otherwise Item2; GV stays Item2.
                    if (subject.Odbiorca.JST == "T")
                    {
                        res.JST = KsefXml.FakturaPodmiot2JST.Item1;
                    }
                    else
                    {
                        res.JST = KsefXml.FakturaPodmiot2JST.Item2;
                    }

                    return res;
                }
                else
                {
                    // Without a NIP the buyer is identified by name only, with BrakID set.
                    TSubject.Nazwa = subject.Nazwa;
                    TSubject.BrakID = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    TSubject.BrakIDSpecified = true;
                    
                    return new KsefXml.FakturaPodmiot2
                    {
                        DaneIdentyfikacyjne = TSubject,
                        Adres = this.UtworzPoleZAdresemPodmiot2(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju.PL, subject),
                        JST = KsefXml.FakturaPodmiot2JST.Item2,
                        GV = KsefXml.FakturaPodmiot2GV.Item2
                    };
                    
                }
            }
            else if(subject.RodzajKraj == "U")
            {
                //tutaj z NIP i nazwa, albo bez NIP i wtedy BrakId T
                if (String.IsNullOrEmpty(subject.NIP))
                {
                    TSubject.Nazwa = subject.Nazwa;
                    TSubject.BrakID = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    TSubject.BrakIDSpecified = true;

                    KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju ret;
                    try
                    {
                        // Panstwo is turned into a two-letter code by GetCountryCodeStatic and
                        // then parsed case-insensitively into TKodKraju; a failure in either step
                        // surfaces as BlednyKodUE.
                        ret = (KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju)Enum.Parse(typeof(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju),
                        MotoCls.Common.CountryCodes.CountryCodes_ISO3166_ALPHA2.GetCountryCodeStatic(subject.Panstwo), true);
                    }
                    catch
                    {
                        throw new Exception(KSeFFactoryErrorCommunicates.BlednyKodUE);
                    }
                    

                    return new KsefXml.FakturaPodmiot2
                    {
                        DaneIdentyfikacyjne = TSubject,
                        Adres = UtworzPoleZAdresemPodmiot2(ret, subject),
                        JST = KsefXml.FakturaPodmiot2JST.Item2,
                        GV = KsefXml.FakturaPodmiot2GV.Item2
                    };
                }

                // The NIP must begin with a two-letter country prefix: "DE123456789" gives
                // kodPanstwa "DE" and NrVatUE "123456789". A NIP shorter than two characters makes
                // Substring throw before the try, so that error is logged with its own message
                // rather than BlednyKodUE.
                string sNIP = subject.NIP;

                string kodPanstwa = sNIP.Substring(0, 2);

                sNIP = sNIP.Substring(2);

                KsefXml.TKodyKrajowUE retUE;
                KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju retCountryCode;

                try
                {
                    // The same prefix must parse into both enums; one that is not a TKodyKrajowUE
                    // member fails even if it is a valid TKodKraju.
                    retUE = (KsefXml.TKodyKrajowUE)Enum.Parse(typeof(KsefXml.TKodyKrajowUE), kodPanstwa.ToUpper(), true);
                    retCountryCode = (KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju)Enum.Parse(typeof(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju), kodPanstwa.ToUpper(), true);
                }
                catch
                {
                    throw new Exception(KSeFFactoryErrorCommunicates.BlednyKodUE);
                }


                TSubject.KodUE = retUE;
                TSubject.KodUESpecified = true;
                // The number after the prefix is written as-is, without FormatNIP.
                TSubject.NrVatUE = sNIP;
                TSubject.Nazwa = subject.Nazwa;

                KsefXml.TAdres tinfo = this.UtworzPoleZAdresemPodmiot2(retCountryCode, subject);

                return new KsefXml.FakturaPodmiot2
                {
                    Adres = tinfo,
                    DaneIdentyfikacyjne = TSubject,
                    JST = KsefXml.FakturaPodmiot2JST.Item2,
                    GV = KsefXml.FakturaPodmiot2GV.Item2
                };
            }
            else if (subject.RodzajKraj == "N")
            {
                TSubject.Nazwa = subject.Nazwa;
                if(!String.IsNullOrEmpty(subject.NIP))
                {
                    // For "N" the NIP text goes unformatted into NrID; the country comes from
                    // Panstwo, not from the number.
                    TSubject.NrID = subject.NIP;
                }
                else
                {
                    TSubject.BrakID = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                    TSubject.BrakIDSpecified = true;
                }
                
                KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju retCountryCode;

                try
                {
                    retCountryCode = (KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju)Enum.Parse(typeof(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju),
                        MotoCls.Common.CountryCodes.CountryCodes_ISO3166_ALPHA2.GetCountryCodeStatic(subject.Panstwo), true);
                }
                catch
                {
                    throw new Exception(KSeFFactoryErrorCommunicates.BlednyKodUE);
                }

                return new KsefXml.FakturaPodmiot2
                {
                    DaneIdentyfikacyjne = TSubject,
                    Adres = UtworzPoleZAdresemPodmiot2(retCountryCode, subject),
                    JST = KsefXml.FakturaPodmiot2JST.Item2,
                    GV = KsefXml.FakturaPodmiot2GV.Item2
                };

            }
            
            return null;
        }
        
        /// <summary>
        /// Builds the third party from the buyer record's Odbiorca: identity through
        /// CreateSubject3, a PL address, and role Item8 when JST is "T", otherwise Item2.
        /// </summary>
        private KsefXml.FakturaPodmiot3 CreateInvoiceSubject3(SelroTro.MotoDB.KSeF.Structures.Contrahent subject)
        {
            KsefXml.FakturaPodmiot3 sub3 = new KsefXml.FakturaPodmiot3();

            sub3.DaneIdentyfikacyjne = CreateSubject3(subject.Odbiorca.Nip,
            subject.Odbiorca.IDKsef,
            subject.Odbiorca.InnyNumer,
            subject.Odbiorca.Nazwa);

            sub3.Adres = UtworzPoleZAdresemJST(subject.Odbiorca);

            if(subject.Odbiorca.JST == "T")
            {
                sub3.Rola = KsefXml.TRolaPodmiotu3.Item8;
            }
            else
            {
                sub3.Rola = KsefXml.TRolaPodmiotu3.Item2;
            }
            sub3.RolaSpecified = true;

            return sub3;
        }

        /// <summary>
        /// Maps the per-rate table onto fixed fields: key 23 (or 22 if 23 is absent) to
        /// P_13_1/P_14_1, key 8 (or 7) to P_13_2/P_14_2, key 5 to P_13_3/P_14_3, and key 0 to
        /// P_13_6_1, P_13_6_2 or P_13_6_3 for RodzajKraj K, U or N. A table with only 22 and 0 for
        /// a "U" buyer fills P_13_1 from 22 and P_13_6_2 from 0. Other keys fill no rate field but
        /// still count in P_15.
        /// </summary>
        private KsefXml.FakturaFa CreateInvoiceBody(InvoiceData invoice, Dictionary<decimal, TabelaVat> tabVat, string rodzajKraj)
        {
            decimal _netto2300 = 0;
            decimal _vat2300 = 0;
            decimal _vat2300PLN = 0;
            decimal _netto0800 = 0;
            decimal _vat0800 = 0;
            decimal _vat0800PLN = 0;
            decimal _netto0500 = 0;
            decimal _vat0500 = 0;
            decimal _vat0500PLN = 0;
            decimal _nettoNP = 0;
            decimal _nettoNU = 0;
            decimal _nettoZW = 0;

            TabelaVat t = null;
            // When both 23 and 22 exist, only 23 is used; the same holds for 8 over 7.
            if (!tabVat.TryGetValue(23, out t))
                tabVat.TryGetValue(22, out t);

            if (t != null)
            {
                _netto2300 = t.netto_wal;
                _vat2300 = t.vat_wal;
                _vat2300PLN = t.vat_pln;
            }

            t = null;
            if (!tabVat.TryGetValue(8, out t))
                tabVat.TryGetValue(7, out t);

            if (t != null)
            {
                _netto0800 = t.netto_wal;
                _vat0800 = t.vat_wal;
                _vat0800PLN = t.vat_pln;
            }

            t = null;
            tabVat.TryGetValue(5, out t);
            if (t != null)
            {
                _netto0500 = t.netto_wal;
                _vat0500 = t.vat_wal;
                _vat0500PLN = t.vat_pln;
            }

            t = null;
            tabVat.TryGetValue(0, out t);
            // Zero-rate net is placed by buyer type; for any other RodzajKraj it fills no field.
            if (t != null)
            {
                if (rodzajKraj == "K")
                {
                    _nettoZW = t.netto_wal;
                }
                else if (rodzajKraj == "U")
                {
                    _nettoNU = t.netto_wal;
                }
                else if (rodzajKraj == "N")
                {
                    _nettoNP = t.netto_wal;
                }
            }

            KsefXml.FakturaFa invoicePayload = new KsefXml.FakturaFa();
            invoicePayload.KodWaluty = ReturnCurrencyCode(invoice.SymbolWaluty);
            invoicePayload.P_1 = invoice.DataWystawienia;
            invoicePayload.P_1M = invoice.MiejsceWystawienia;
            invoicePayload.P_2 = invoice.NumerFa;
            invoicePayload.P_6 = invoice.DataTransakcji;
            invoicePayload.P_6Specified = true;

            //tutaj trzeba wybrac stawki i dla kazdej wartosci wypelnic dane
            //w przypadkach walut spoza PLN wypelnic P_13_1, P_14_1, P_14_1W
            //przy walucie PLN wystarczy wypelnic P_13_1, P_14_1
            if (_netto2300 != 0)
            {
                // A rate group is written only when its net is non-zero, so a group with zero net
                // but non-zero VAT is left out.
                invoicePayload.P_13_1 = _netto2300;
                invoicePayload.P_14_1 = _vat2300;
                invoicePayload.P_14_1W = _vat2300PLN;
                invoicePayload.P_13_1Specified = true;
                invoicePayload.P_14_1Specified = true;
                // The PLN VAT amount is always assigned but serialized only when Kurs is not 1.
                invoicePayload.P_14_1WSpecified = invoice.Kurs != 1;
            }

            if (_netto0800 != 0)
            {
                invoicePayload.P_13_2 = _netto0800;
                invoicePayload.P_14_2 = _vat0800;
                invoicePayload.P_14_2W = _vat0800PLN;
                invoicePayload.P_13_2Specified = true;
                invoicePayload.P_14_2Specified = true;
                invoicePayload.P_14_2WSpecified = invoice.Kurs != 1;
            }

            if (_netto0500 != 0)
            {
                invoicePayload.P_13_3 = _netto0500;
                invoicePayload.P_14_3 = _vat0500;
                invoicePayload.P_14_3W = _vat0500PLN;
                invoicePayload.P_13_3Specified = true;
                invoicePayload.P_14_3Specified = true;
                invoicePayload.P_14_3WSpecified = invoice.Kurs != 1;
            }
            if (_nettoZW != 0)
            {
                invoicePayload.P_13_6_1 = _nettoZW;
                invoicePayload.P_13_6_1Specified = true;
            }
            if (_nettoNU != 0)
            {
                invoicePayload.P_13_6_2 = _nettoNU;
                invoicePayload.P_13_6_2Specified = true;
            }
            if (_nettoNP != 0)
            {
                invoicePayload.P_13_6_3 = _nettoNP;
                invoicePayload.P_13_6_3Specified = true;
            }

            // The gross total sums brutto_wal over every table entry, so it is in document
            // currency and includes rates that have no P_13 field.
            invoicePayload.P_15 = tabVat.Values.Sum(x => x.brutto_wal);
            invoicePayload.KursWalutyZ = invoice.Kurs;
            invoicePayload.KursWalutyZSpecified = invoice.Kurs != 1;

            invoicePayload.RodzajFaktury = invoice.RodzajFaktury;
            invoicePayload.Adnotacje = invoice.Adnotacje;

            //Tworze wiersze dla faktury
            foreach(KsefXml.FakturaFaFaWiersz fwiersz in invoice.WierszeFa)
            {
                // Rows are copied in order, so a null WierszeFa would throw here.
                invoicePayload.FaWiersz.Add(fwiersz);
            }

            return invoicePayload;
        }

        /// <summary>
        /// Creates one row per line, numbered from 1 in input order; prices and values come from
        /// the calculation objects, while name, unit and quantity come from the line itself.
        /// </summary>
        private List<KsefXml.FakturaFaFaWiersz> UtworzWierszeFaktury(InvoiceLine[] invoiceLines, string rodzajKraj,decimal kurs,
            Dictionary<int,CLPozycjaObl> listaPozObl)
        {
            List<KsefXml.FakturaFaFaWiersz> ret = new List<KsefXml.FakturaFaFaWiersz>();
            ulong index = 1;

            foreach (InvoiceLine pos in invoiceLines)
            {
                // The lookup uses PozId while the dictionary was filled under int.Parse(UU_ID), so
                // the two must match for every line or the indexer throws KeyNotFoundException,
                // which the caller's catch logs.
                CLPozycjaObl pozObl = listaPozObl[pos.PozId];
                KsefXml.FakturaFaFaWiersz line = new KsefXml.FakturaFaFaWiersz();
                line.NrWierszaFa = index++;
                line.UU_ID = pos.UU_ID;
                line.P_7 = pos.Nazwa;
                line.P_8A = pos.JednostkaMiary;
                line.P_8B = pos.Ilosc;
                line.P_8BSpecified = true;
                line.P_9A = pozObl.CenaNettoSkonto;
                line.P_9ASpecified = true;
                line.P_11 = pozObl.WartoscNettoSkonto;
                line.P_11Specified = true;
                // The rate enum comes from ReturnTaxRate, which also needs the buyer type to pick
                // the zero-rate variant.
                line.P_12 = this.ReturnTaxRate(pos.ProcentVat,rodzajKraj);
                line.P_12Specified = true;

                // P_12_Zal_15 is set on every row regardless of the line's data.
                line.P_12_Zal_15 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                line.P_12_Zal_15Specified = true;

                if (!String.IsNullOrEmpty(pos.Indeks))
                {
                    line.Indeks = pos.Indeks;
                }

                // A GTU text that is not a TGTU member is dropped here and the row goes out
                // without GTU; this Enum.Parse overload is case-sensitive.
                try
                {
                    if (!String.IsNullOrEmpty(pos.GTU))
                    {
                        line.GTU = (KsefXml.TGTU)Enum.Parse(typeof(KsefXml.TGTU), pos.GTU);
                        line.GTUSpecified = true;
                    }
                }
                catch
                {

                }
                // The per-row rate is written only when Kurs is not 1.
                if (kurs != 1)
                {
                    line.KursWaluty = kurs;
                    line.KursWalutySpecified = true;
                }

                ret.Add(line);
            }

            return ret;
        }

        /// <summary>
        /// Emits two rows per line: first the before-correction state (StanPrzed set, UU_ID_Przed,
        /// IloscPrzed and the before-correction price and value), then the after state. Numbering
        /// runs across pairs, so two lines give rows 1 and 2 for the first and 3 and 4 for the
        /// second.
        /// </summary>
        private List<KsefXml.FakturaFaFaWiersz> UtworzWierszeKorekty(InvoiceLine[] invoiceLines, string rodzajKraj, decimal kurs,
            Dictionary<int, CLPozycjaObl> listaPozObl)
        {
            List<KsefXml.FakturaFaFaWiersz> ret = new List<KsefXml.FakturaFaFaWiersz>();
            ulong index = 1;

            foreach (InvoiceLine pos in invoiceLines)
            {
                CLPozycjaObl pozObl = listaPozObl[pos.PozId];
                KsefXml.FakturaFaFaWiersz line1 = new KsefXml.FakturaFaFaWiersz();
                line1.NrWierszaFa = index;
                line1.UU_ID = pos.UU_ID_Przed;
                line1.P_7 = pos.Nazwa;
                line1.P_8A = pos.JednostkaMiary;
                line1.P_8B = pos.IloscPrzed;
                line1.P_8BSpecified = true;
                line1.P_9A = pozObl.CenaNettoPrzedKorektaSkonto;
                line1.P_9ASpecified = true;
                line1.P_11 = pozObl.WartoscNettoPrzedKorektaSkonto;
                line1.P_11Specified = true;
                line1.P_12 = this.ReturnTaxRate(pos.ProcentVat, rodzajKraj);
                line1.P_12Specified = true;

                line1.P_12_Zal_15 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                line1.P_12_Zal_15Specified = true;

                // Only the before row carries StanPrzed; the after row leaves it unset.
                line1.StanPrzed = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                line1.StanPrzedSpecified = true;

                if (!String.IsNullOrEmpty(pos.Indeks))
                {
                    line1.Indeks = pos.Indeks;
                }
                if (!String.IsNullOrEmpty(pos.GTU))
                {
                    // In correction rows an unknown GTU throws, which aborts the whole correction
                    // and is logged by the caller.
                    line1.GTU = (KsefXml.TGTU)Enum.Parse(typeof(KsefXml.TGTU), pos.GTU);
                    line1.GTUSpecified = true;
                }
                if (kurs != 1)
                {
                    line1.KursWaluty = kurs;
                    line1.KursWalutySpecified = true;
                }

                ret.Add(line1);
                // index advances after each row so that each pair gets consecutive numbers.
                index++;

                KsefXml.FakturaFaFaWiersz line2 = new KsefXml.FakturaFaFaWiersz();
                line2.NrWierszaFa = index;
                line2.UU_ID = pos.UU_ID;
                line2.P_7 = pos.Nazwa;
                line2.P_8A = pos.JednostkaMiary;
                line2.P_8B = pos.Ilosc;
                line2.P_8BSpecified = true;
                line2.P_9A = pozObl.CenaNettoSkonto;
                line2.P_9ASpecified = true;
                line2.P_11 = pozObl.WartoscNettoSkonto;
                line2.P_11Specified = true;
                line2.P_12 = this.ReturnTaxRate(pos.ProcentVat, rodzajKraj);
                line2.P_12Specified = true;

                line2.P_12_Zal_15 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                line2.P_12_Zal_15Specified = true;

                if (!String.IsNullOrEmpty(pos.Indeks))
                {
                    line2.Indeks = pos.Indeks;
                }
                if (!String.IsNullOrEmpty(pos.GTU))
                {
                    line2.GTU = (KsefXml.TGTU)Enum.Parse(typeof(KsefXml.TGTU), pos.GTU);
                    line2.GTUSpecified = true;
                }
                if (kurs != 1)
                {
                    line2.KursWaluty = kurs;
                    line2.KursWalutySpecified = true;
                }

                index++;
                ret.Add(line2);
            }

            return ret;
        }

        /// <summary>
        /// Most annotation fields are fixed for every document; only P_18 and P_18A depend on the
        /// arguments.
        /// </summary>
        private KsefXml.FakturaFaAdnotacje CreateInvoiceAnnotations(string kontrRodzajKraj, string mpp)
        {
            KsefXml.FakturaFaAdnotacje ann
                = new KsefXml.FakturaFaAdnotacje {

                    //procedura uproszczona
                    P_16 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item2,
                    //art. 119 lub 120
                    P_17 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item2,
                    Zwolnienie = new KsefXml.FakturaFaAdnotacjeZwolnienie 
                    {
                        P_19N = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1,
                        P_19NSpecified = true
                    },
                    NoweSrodkiTransportu = new KsefXml.FakturaFaAdnotacjeNoweSrodkiTransportu
                    {
                        P_22N = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1,
                        P_22NSpecified = true
                    },
                    P_23 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item2,
                    PMarzy = new KsefXml.FakturaFaAdnotacjePMarzy
                        {
                            P_PMarzyN = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1,
                            P_PMarzyNSpecified = true
                        }
                    };

            if(kontrRodzajKraj == "U")
            {
                // P_18 is Item1 only for RodzajKraj "U"; every other value, including null, gives
                // Item2.
                ann.P_18 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item1;
            }
            else
            {
                ann.P_18 = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item2;
            }

            if(mpp == "T")
            {
                // The MPP flag must be exactly "T" for Item1; any other text or null gives Item2.
                ann.P_18A = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item1;
            }
            else
            {
                ann.P_18A = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2.Item2;
            }
            
            return ann;
        }
        //podmiot podatnika
        private static KsefXml.TPodmiot1 CreateSubject1(string NIP, string pelnaNazwa)
        {
            return new KsefXml.TPodmiot1
            {
                NIP = NIP,
                Nazwa = pelnaNazwa
            };
        }
        //podmiot odbiorcy
        private static KsefXml.TPodmiot2 CreateSubject2(string NIP, string pelnaNazwa)
        {
            return new KsefXml.TPodmiot2
            {
                NIP = NIP,
                Nazwa = pelnaNazwa
            };
        }

        /// <summary>
        /// Uses the first non-empty identifier in the order NIP, KSeF id (as IDWew), other number
        /// (as NrID), and sets BrakID when none is present. Only one identifier is written, so with
        /// both NIP and a KSeF id only the NIP appears.
        /// </summary>
        private static KsefXml.TPodmiot3 CreateSubject3(string NIP, string nrksef, string innynymer, string pelnaNazwa)
        {
            KsefXml.TPodmiot3 result = new KsefXml.TPodmiot3
            {
                Nazwa = pelnaNazwa
            };

            if(!String.IsNullOrEmpty(NIP))
            {
                result.NIP = NIP;
            }
            else if(!String.IsNullOrEmpty(nrksef))
            {
                result.IDWew = nrksef;
            }
            else if(!String.IsNullOrEmpty(innynymer))
            {
                result.NrID = innynymer;
            }
            else 
            {
                result.BrakID = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1.Item1;
                result.BrakIDSpecified = true;
            }

            return result;
        }

        private KsefXml.TAdres UtworzPoleZAdresemCEIDGPL(string nrDomu, string miejscowosc, string kodPocztowy, string ulica = null, string nrLokalu = null)
        {
            string slash = string.IsNullOrEmpty(nrLokalu) ? "" : "/" + nrLokalu;

            return new KsefXml.TAdres
            {
                KodKraju = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju.PL,
                AdresL1 = ulica + " " + nrDomu + slash,
                AdresL2 = kodPocztowy + " " + miejscowosc,
            };
        }

        /// <summary>
        /// Puts street, house number, town and postal code into AdresL1 separated by spaces; Trim
        /// removes only outer spaces, so an empty town gives "Polna 5  30-001" with a double space.
        /// AdresL2 is left unset.
        /// </summary>
        private KsefXml.TAdres UtworzPoleZAdresemPodmiot1(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju kodKraju, SelroTro.MotoDB.KSeF.Structures.Contrahent kontr)
        {
            KsefXml.TAdres adr = new KsefXml.TAdres();
            adr.KodKraju = kodKraju;
            adr.AdresL1 = (kontr.Ulica_bez_numeru + " " + kontr.NrDomu + " " + kontr.Miejscowosc + " " + kontr.KodPocztowy).Trim();

            return adr;
        }

        /// <summary>
        /// Same single-line layout as for the seller, but street and number come from the combined
        /// Ulica_Nr field and the country from the caller.
        /// </summary>
        private KsefXml.TAdres UtworzPoleZAdresemPodmiot2(KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju kodKraju, SelroTro.MotoDB.KSeF.Structures.Contrahent kontr)
        {
            KsefXml.TAdres adr = new KsefXml.TAdres();
            adr.KodKraju = kodKraju;
            adr.AdresL1 = (kontr.Ulica_Nr + " " + kontr.Miejscowosc + " " + kontr.KodPocztowy).Trim();

            return adr;
        }
        /// <summary>
        /// Always country PL, with the recipient's Kod as the postal code.
        /// </summary>
        private KsefXml.TAdres UtworzPoleZAdresemJST(SelroTro.MotoDB.KSeF.Structures.KontrOdbiorca kontr)
        {
            KsefXml.TAdres adr = new KsefXml.TAdres();
            adr.KodKraju = KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TKodKraju.PL;
            adr.AdresL1 = (kontr.Ulica_Nr + " " + kontr.Miejscowosc + " " + kontr.Kod).Trim();

            return adr;
        }
        //tutaj dane kontaktowe
        private KsefXml.FakturaPodmiot1DaneKontaktowe CreateContactDetailsOfSubject1(string email, string phoneNumber)
        {
            KsefXml.FakturaPodmiot1DaneKontaktowe result = new KsefXml.FakturaPodmiot1DaneKontaktowe
            {
                Email = email,
                Telefon = phoneNumber,
            };

            return result;
        }
        

        private string FormatNIP(string NIP)
        {
            // Keeps only digit characters, e.g. "PL 123-456-78-90" becomes "1234567890"; a null
            // NIP makes Where throw ArgumentNullException.
            return new string(NIP.Where(char.IsDigit).ToArray());
        }

        private bool CheckIfNIPCorrect(string NIP)
        {
            // Null, empty or whitespace is rejected first, since FormatNIP would throw on null.
            if (String.IsNullOrWhiteSpace(NIP))
                return false;

            string formattedNIP = FormatNIP(NIP);

            // Only the count of digits is checked: "1234567890" passes, as does any other text
            // holding exactly ten digits.
            if (formattedNIP.Length != 10)
                return false;

            return true;
        }

        private KsefXml.TStawkaPodatku ReturnTaxRate(decimal vatPercentage, string rodzajKraj)
        {
            // Rates without a case, e.g. 3 or 12.5, keep the Item23 default, as does 0 for a
            // RodzajKraj other than K, U or N; 23.00 matches case 23 because decimal equality
            // ignores trailing zeros.
            KsefXml.TStawkaPodatku taxRate = KsefXml.TStawkaPodatku.Item23;
            switch (vatPercentage)
            {
                case 23:
                    {
                        taxRate = KsefXml.TStawkaPodatku.Item23;
                        break;
                    }
                case 22:
                    {
                        taxRate = KsefXml.TStawkaPodatku.Item22;
                        break;
                    }
                case 8:
                    {
                        taxRate = KsefXml.TStawkaPodatku.Item8;
                        break;
                    }
                case 7:
                    {
                        taxRate = KsefXml.TStawkaPodatku.Item7;
                        break;
                    }
                case 5:
                    {
                        taxRate = KsefXml.TStawkaPodatku.Item5;
                        break;
                    }
                case 0:
                    {
                        // Zero rate splits by buyer type: "K" gives Item0_KR, "U" Item0_WDT and
                        // "N" Item0_EX.
                        if(rodzajKraj == "K")
                        {
                            taxRate = KsefXml.TStawkaPodatku.Item0_KR;
                        }
                        else if(rodzajKraj == "U")
                        {
                            taxRate = KsefXml.TStawkaPodatku.Item0_WDT;
                        }
                        else if(rodzajKraj == "N")
                        {
                            taxRate = KsefXml.TStawkaPodatku.Item0_EX;
                        }
                        break;
                    }
            }

            return taxRate;
        }

        private KsefXml.TKodWaluty ReturnCurrencyCode(string symbolWaluty)
        {
            // Matching is exact and case-sensitive; null, lowercase or unlisted symbols fall
            // through to PLN.
            switch (symbolWaluty)
            {
                case "PLN": { return KsefXml.TKodWaluty.PLN; }
                case "EUR": { return KsefXml.TKodWaluty.EUR; }
                case "CZK": { return KsefXml.TKodWaluty.CZK; }
                case "USD": { return KsefXml.TKodWaluty.USD; }
                case "JPY": { return KsefXml.TKodWaluty.JPY; }
                case "AUD": { return KsefXml.TKodWaluty.AUD; }
                case "LTL": { return KsefXml.TKodWaluty.EUR; }
                case "SEK": { return KsefXml.TKodWaluty.SEK; }
                case "GBP": { return KsefXml.TKodWaluty.GBP; }
                default: { return KsefXml.TKodWaluty.PLN; }
            }
        }

        /// <summary>
        /// Message texts used in thrown exceptions, which reach the error log through the entry
        /// points' catch blocks.
        /// </summary>
        private static class KSeFFactoryErrorCommunicates
        {
            public static readonly string LoadingDataError = "Wystąpił błąd przy wczytywaniu danych";
            public static readonly string IncorrectNIPError = "Nie można wysłać faktury do systemu KSeF. Niepoprawny numer NIP";
            public static readonly string BlednyKodUE = "Błędny kod kraju w numerze NIP klienta UE";
            public static readonly string BlednyNIPLubNieaktywnaFirma = "Nie można poprawnie zidentyfikować firmy w systemie CEIDG. Błędny NIP lub firma nieaktywna.";
        }
    }

}
