/*
 * Loads document line items, collective-correction items, open warehouse documents with their
 * remaining gross totals, customer reservations and document annotations from PostgreSQL into
 * DataTables. ZaladujPozycjeDokumentu builds its query from the letters in the document kind
 * string. For some kinds it then fills the zeroed margin columns through
 * RecalculateMarginsForEntries, which calls ZwrocMarzePozycjiPZ for entries whose docelowo
 * contains D. ZaladujPozycjeDokumentu works on the caller's connection, while the other public
 * methods open and dispose their own through GetConnectionPostG. ZapiszAdnotacjeDokumentu wraps
 * the overload that takes a connection in a transaction.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Sales;
using SelroTro.MotoDB.Sprzedaz;

namespace SelroTro.MotoDB
{
	public partial class SVDokument:SVDBManager 
	{
		/// <summary>
		/// Returns the items of one document, ordered by art_id then poz_id. The kind may carry a
		/// suffix after '|': for "W|A", rodzaj becomes "W" and dok_sprzedazy_typ becomes "A";
		/// without '|' the suffix stays empty.
		/// </summary>
		public DataTable ZaladujPozycjeDokumentu(int dok_id,string rodzaj,string dok_sprzedazy,PgSqlConnection conn)
		{
			DataSet ds=new DataSet();			
			bool MagazynowySprzedazowy=true;
			string dok_sprzedazy_typ="";
			// Only the first two parts of the split are used, and rodzaj is replaced by the first
			// one before every later letter test.
			if(rodzaj.IndexOf('|')!=-1)
			{
				string[]arr=rodzaj.Split('|');
				rodzaj=arr[0];
				dok_sprzedazy_typ=arr[1];
			}
			// When SprawdzMagSp(rodzaj) is true, the query below is keyed on the warehouse
			// document (dokmag_id) instead of the sales document (doksp_id).
			if(SprawdzMagSp(rodzaj))
				MagazynowySprzedazowy=false;
			// pppp and ppp are separate filter fragments appended after left2. pppp can be
			// overwritten: a kind with suffix "A" that contains both W and P ends with the zrodlo
			// in ('F','P') filter, not the WZ one.
			string pppp="  ";
			string ppp="";
			//if document is WZ then take only entries of WZ
			if(dok_sprzedazy_typ=="A" && rodzaj.IndexOfAny(new char[2]{'W','M'})!=-1)
				pppp=" and zrodlo='W' and p.status in ('O','S') ";
			// ppp is set on its own, so it can combine with either pppp filter.
			if(rodzaj.IndexOfAny(new char[4]{'K','T','J','{'})!=-1)
				ppp=" and p.status in ('K', 'S') ";
			if(rodzaj.IndexOfAny(new char[3]{'P','D','4'})!=-1)
				pppp=" and zrodlo in ('F','P') ";
			
			// left1 ends with ", dokument_sp dsp, " so that artykul, s_stawka_vat and s_magazyn
			// can follow in the comma list. left2 supplies the dsp join and the id filter. The
			// INNER JOIN on magazyn drops items that have no stock row for their article and
			// warehouse.
			string left1="pozycja p left outer join uzytkownik u on p.uzyt_id=u.uzyt_id\n\t\t\t\t\t\t\t    left outer join pozycja_uwagi pu on p.poz_id=pu.poz_id\n\t\t\t\t\t\t\t\tleft outer join dokument_mag dm on p.dokmag_id=dm.dokmag_id\n                                INNER JOIN magazyn mag ON p.ART_ID = mag.ART_ID AND mag.NR_MAGAZYNU = p.NR_MAGAZYNU_POZ,\ndokument_sp dsp, ";
			string left2=" and p.doksp_id=dsp.doksp_id and p.doksp_id="+dok_id.ToString();
			if(!MagazynowySprzedazowy)
			{
				// In this variant dokument_sp is outer joined, so items without a sales document
				// still appear, and dokument_mag is comma-joined and restricted by left2.
				left1=" pozycja p left outer join uzytkownik u on p.uzyt_id=u.uzyt_id\n\t\t\t\t\t\t\tleft outer join pozycja_uwagi pu on p.poz_id=pu.poz_id\n\t\t\t\t\t\t\tleft outer join dokument_sp dsp on p.doksp_id=dsp.doksp_id\n                            INNER JOIN magazyn mag ON p.ART_ID = mag.ART_ID AND mag.NR_MAGAZYNU = p.NR_MAGAZYNU_POZ,\n                            dokument_mag dm, ";
				// Kinds containing X also take items whose id_powiazanej equals dok_id and whose
				// own warehouse document has rodzaj 'O'. For dok_id 500 this returns the items of
				// document 500 plus the items on 'O' documents linked to 500.
				if(rodzaj.IndexOfAny(new char[1]{'X'})==-1)
					left2=$"\tand p.dokmag_id=dm.dokmag_id and p.dokmag_id= {dok_id}";
				else
					left2=$"\tand p.dokmag_id=dm.dokmag_id and (p.dokmag_id= {dok_id} OR (p.id_powiazanej = {dok_id} and dm.rodzaj= '{"O"}'))";
			}
			PgSqlCommand cmd;
			// The zero decimal(10,2) columns are placeholders that RecalculateMarginsForEntries
			// overwrites. Columns selected twice (p.id_powiazanej, p.wartosc_vat,
			// p.data_modyfikacji, p.poz_id_pz) reach the DataTable under suffixed names, so a
			// lookup by the plain name reads the first occurrence.
			cmd=new PgSqlCommand(@"select 
									p.nr_stawki_vat,
									p.data_zmiany_stanu, 
									p.id_zastepowanego,
									p.status_potwierdzony, 
									p.data_potwierdzenia, p.zmienil_potw, 
									p.potwierdzil_id,	p.uzyt_id, 
									p.data_modyfikacji,  
									p.zrodlo,	p.srednia_cena_zakupu, 
									p.ilosc_w_dostawie, p.wazna, 
									p.ip_potwierdzajacego, p.wartosc_vat,
									a.nazwa, p.zmieniona_nazwa, 
									a.prefiks, a.indeks, 
									p.poz_id, p.id_powiazanej, 
									p.cena,
                                    (select j.oznaczenie as jm from s_jednostka_miary j where j.nr_jednostki_miary = a.nr_jednostki_miary),
									p.ilosc, p.ilosc_na_stanie,	
									p.wartosc_vat, sv.procent_vat, 
									p.rabat_procentowy, dm.kurs as kurs_dm, 
									dsp.numer as numer_sp, 
									dm.numer as numer_dm,
									coalesce(p.ilosc_przed,0) as ilosc_przed_korekta, 
									coalesce(p.cena_przed,0) as cena_przed_korekta, 
									p.koryg_id, p.docelowo,
									p.art_id, a.rodzaj as rodzaj_art, 
									p.doksp_id, p.dokmag_id, 
									dsp.kurs as kurs_dsp,
									p.sztywna_cena, 
									p.status, 
									0::decimal(10,2) as margin_with_discount, 
									0::decimal(10,2) as margin_without_discount, 
									0::decimal(10,2) as margin_worth_with_discount, 
									0::decimal(10,2) as margin_worth_without_discount, 
									0::decimal(10,2) as narzut,
									0::decimal(10,2) as markup_with_discount, 
									0::decimal(10,2) as markup_without_discount, 
									0::decimal(10,2) as cena_zakupu,
									0::decimal(10,2) as cena_sprzedazy,
									dm.nr_magazynu, 
									p.nr_magazynu_poz,
									dsp.status as status_sp,
									p.znacznik,
									p.data_modyfikacji,
									p.kontr_id,
									a.nr_dostawcy,
									a.nr_jednostki_miary,
									sv.oznaczenie,
									p.reg_id,
									a.cena_bazowa,
									dsp.skonto,
									u.nazwisko_imie,
									pu.uwagi,
									a.taryfa_celna,
									a.kod_kraju,
									p.nr_przekierowanego,
									p.niezwracalny,
									' ' as skrot_gpa,
									0 as kontr_id_odbiorca,
									p.marza_wz,
									p.narzut_wz,
									a.nr_oryginalu,
									a.podstawowa_cena_zbytu,
									a.nr_waluty_zbytu,
									m.nazwa as nazwa_mag,
									coalesce(p.poz_id_pz,0) as poz_id_pz,
									p.ilosc_na_stanie_blokada,
									a.tylko_faktura,
									p.id_powiazanej, 
                                    p.poz_id_pz,
                                    mag.stan_rezerwacji,
                                    mag.stan_calkowity,
                                    mag.stan_wz,
                                    a.motoprofit, a.wyprzedaz, a.niezwracalny, a.ekoprofit 
								       from "
						+left1
						+@"
										artykul a,
										s_stawka_vat sv, 
										s_magazyn m
							   where p.nr_magazynu_poz=m.nr_magazynu and p.art_id=a.art_id and p.nr_stawki_vat=sv.nr_stawki_vat "
					+left2+pppp+ppp+" order by a.art_id,p.poz_id",conn);
			PgSqlDataAdapter da=new PgSqlDataAdapter(cmd);
			da.Fill(ds);
			// Only kinds that ContainsAny matches against "F|G|W|P" get recalculated. All other
			// kinds return with the zero placeholders.
			if (rodzaj.ContainsAny("F|G|W|P"))
				RecalculateMarginsForEntries(rodzaj, conn, ds.Tables[0].Rows);

			// Marks the recalculated values as unchanged, so the returned table shows no pending
			// row modifications.
			ds.AcceptChanges();
			return ds.Tables[0];
		}

		/// <summary>
		/// Oblicz marże dla pozycji w dokumentach sprzedażowych i magazynowych.
		/// </summary>
		/// <param name="documentType">Typ dokumentu</param>
		/// <param name="dbConnection">Połączenie z bazą danymi</param>
		/// <param name="entries">Pozycje dokumentu</param>
		private void RecalculateMarginsForEntries(string documentType, PgSqlConnection dbConnection, DataRowCollection entries)
		{
			// The calculators are built once and reused for every row. The purchase price is still
			// queried separately for each row.
			var priceCalculator = new UnitSalesPriceCalculator();
			var marginCalculator = new MarginCalculator();
			var purchasePriceRepo = new PurchasePriceRepository(dbConnection);

			foreach (DataRow entry in entries)
			{
				// The (int) cast needs poz_id to arrive as an integer column. A different type
				// throws InvalidCastException.
				decimal cena_zakupu = purchasePriceRepo.QueryEntryPurchasePrice((int) entry["poz_id"]);

				// Empty values fall back to defaults: the price to 0, the warehouse exchange rate
				// to 1, and the sales-document rate, discount and status to null.
				var priceParams = new SalePriceParamsDto
				{
					Price = entry["cena"].IsNotEmpty() ? (decimal) entry["cena"] : 0,
					ExchangeRateFromWarehouseDocument = entry["kurs_dm"].IsNotEmpty() ? (decimal) entry["kurs_dm"] : 1,
					ExchengeRateFromSalesDoc = entry["kurs_dsp"].IsNotEmpty() ? (decimal?) entry["kurs_dsp"] : null,
					Discount = entry["skonto"].IsNotEmpty() ? (decimal?) entry["skonto"] : null,
					SalesDocumentStatus = entry["status_sp"].IsNotEmpty() ? entry["status_sp"].ToString() : null
				};

				var netWorthWithoutDiscount = priceCalculator.CalculateNetWorthWithoutDiscount(priceParams);
				var netWorthWithDiscount = priceCalculator.CalculateNetWorthWithDiscount(priceParams);

				// cena_sprzedazy stores the value with the discount applied. The value without the
				// discount is used only for the *_without_discount columns.
				entry["cena_zakupu"] = cena_zakupu;
				entry["cena_sprzedazy"] = netWorthWithDiscount;

				var docelowo = entry["docelowo"].ToString();
				// For docelowo containing F, G, R or N, all six margin and markup columns are set.
				// Null margins and markups become 0, and both worth values use the entry's ilosc,
				// which must be a decimal.
				if (docelowo.IndexOfAny(new[] { 'F', 'G', 'R', 'N' }) != -1)
				{
					entry["margin_without_discount"] = marginCalculator.CalculateMargin(cena_zakupu, netWorthWithoutDiscount) ?? 0;
					entry["margin_with_discount"] = marginCalculator.CalculateMargin(cena_zakupu, netWorthWithDiscount) ?? 0;
					entry["margin_worth_without_discount"] = marginCalculator.CalculateMarginWorth(cena_zakupu, netWorthWithoutDiscount, (decimal) entry["ilosc"]);
					entry["margin_worth_with_discount"] = marginCalculator.CalculateMarginWorth(cena_zakupu, netWorthWithDiscount, (decimal) entry["ilosc"]);
					entry["markup_without_discount"] = marginCalculator.CalculateMarkUp(cena_zakupu, netWorthWithoutDiscount)?? 0;
					entry["markup_with_discount"] = marginCalculator.CalculateMarkUp(cena_zakupu, netWorthWithDiscount) ?? 0;
				}

				// These checks are not exclusive. For docelowo "FD" the block above runs first,
				// then this one overwrites both margin columns but leaves the markups. The net
				// worth with discount is passed as the price argument.
				if (docelowo.IndexOf('D') != -1)
				{
					entry["margin_with_discount"] = entry["margin_without_discount"] =
						ZwrocMarzePozycjiPZ(netWorthWithDiscount, int.Parse(entry["art_id"].ToString()), dbConnection);
				}

				// This runs last, so for kinds containing W the stored marza_wz and narzut_wz win
				// over every computed margin and markup whenever marza_wz is not null.
				if (documentType.IndexOf('W') != -1 && !entry.IsNull("marza_wz"))
				{
					entry["markup_with_discount"] = entry["markup_without_discount"] = entry["narzut_wz"];
					entry["margin_with_discount"] = entry["margin_without_discount"] = entry["marza_wz"];
				}
			}
		}

		/// <summary>
		/// Returns, as a boxed decimal, the percentage by which the article's base selling price in
		/// the default currency exceeds the given price. With a base of 45.00 and a price of 36.00,
		/// (45−36)/45·100 gives 20.00.
		/// </summary>
		private object ZwrocMarzePozycjiPZ(decimal cenazakPLN,int art_id,PgSqlConnection conn)
		{
			PgSqlCommand cmd=new PgSqlCommand(
				@"select a.podstawowa_cena_zbytu, A.NR_WALUTY_ZBYTU, P.PRZELICZNIK from artykul a, s_prefiks p 
										where a.prefiks= p.prefiks
										and art_id = :aid",conn);
			cmd.Parameters.AddWithValue("aid",art_id);			
			PgSqlDataReader dr=cmd.ExecuteReader();
			decimal cena_bazowa;
			// When the article has no row joined to s_prefiks, these defaults stay in place: the
			// base price is 0, so the method returns 0.
			cena_bazowa=0;int nr_waluty;nr_waluty=0;decimal przelicznik=1;
			if(dr.Read())
			{
				cena_bazowa=decimal.Parse(dr.GetValue(dr.GetOrdinal("podstawowa_cena_zbytu")).ToString());
				nr_waluty=int.Parse(dr.GetValue(dr.GetOrdinal("nr_waluty_zbytu")).ToString());
				przelicznik=decimal.Parse(dr.GetValue(dr.GetOrdinal("PRZELICZNIK")).ToString());
			}
			// The reader is closed here, before the exchange-rate lookups below run further
			// commands on the same connection.
			dr.Close();

			decimal znalezionykursdetaliczny=1;
			SVKursyWalut svkw=new SVKursyWalut();
			int nr_waluty_biezacej=svkw.ZwrocWaluteDomyslna(conn); 
			// A retail rate is looked up only when the article's currency differs from the default
			// one. Otherwise the multiplier stays 1.
			if(nr_waluty != nr_waluty_biezacej)
			{
				SVCeny svc=new SVCeny();

				znalezionykursdetaliczny=svc.ZwrocKursDetalicznyDlaWaluty(nr_waluty,conn);
			}
			// The prefix multiplier is kept only when nr_waluty is 1. For any other currency it is
			// reset to 1.
			if(nr_waluty != 1)
			{
				przelicznik=1;
			}
            
			// Both prices are rounded to 2 places away from zero before the ratio is taken. The
			// final Math.Round(…,2) uses the default to-even mode. For example, base 10 × rate 4.5
			// × multiplier 1 gives 45.00.
			cenazakPLN=Math.Round(cenazakPLN,2,MidpointRounding.AwayFromZero);
			decimal cenabazowaPLN=Math.Round(cena_bazowa*znalezionykursdetaliczny*przelicznik,2,MidpointRounding.AwayFromZero);

			decimal val=0;
			// A zero base price leaves the result at 0 instead of dividing by zero.
			if(cenabazowaPLN != 0)
				val=Math.Round(((cenabazowaPLN-cenazakPLN)/cenabazowaPLN*100),2);
			return val;
		}

		/// <summary>
		/// Loads the items of every sales document in collective correction dok_id that have no
		/// warehouse document. Each sales document is joined through id_powiazanego to another
		/// sales document, which supplies numer_fa and data_wystawienia_fa, so sales documents
		/// without such a link are left out. kurs_dm is fixed at 1, numer_dm at '' and nr_magazynu
		/// at 0, and the margin placeholders are not recalculated.
		/// </summary>
		public DataTable ZaladujPozycjeKorektyZbiorczej(int dok_id)
		{
			using(PgSqlConnection conn=GetConnectionPostG())
			{
				PgSqlDataAdapter da=new PgSqlDataAdapter(@"select 
																p.nr_stawki_vat,
																p.data_zmiany_stanu, 
																p.id_zastepowanego,
																p.status_potwierdzony, 
																p.data_potwierdzenia, p.zmienil_potw, 
																p.potwierdzil_id,	p.uzyt_id, 
																p.data_modyfikacji,  
																p.zrodlo,	p.srednia_cena_zakupu, 
																p.ilosc_w_dostawie, p.wazna, 
																p.ip_potwierdzajacego, p.wartosc_vat,
																a.nazwa, p.zmieniona_nazwa, 
																a.prefiks, a.indeks, 
																p.poz_id, p.id_powiazanej, 
																p.cena,
																p.ilosc, p.ilosc_na_stanie,	
																p.wartosc_vat, sv.procent_vat, 
																p.rabat_procentowy, 1 as kurs_dm, 
																kz.numer as numer_sp, 
																'' as numer_dm,
																coalesce(p.ilosc_przed,0) as ilosc_przed_korekta, 
																coalesce(p.cena_przed,0) as cena_przed_korekta, 
																p.koryg_id, p.docelowo,
																p.art_id, a.rodzaj as rodzaj_art, 
																p.doksp_id, p.dokmag_id, 
																dsp.kurs as kurs_dsp,
																p.sztywna_cena, 
																p.status, 
                                                                0::decimal(10,2) as margin_with_discount, 
									                            0::decimal(10,2) as margin_without_discount, 
									                            0::decimal(10,2) as margin_worth_with_discount, 
									                            0::decimal(10,2) as margin_worth_without_discount, 
									                            0::decimal(10,2) as markup_with_discount, 
									                            0::decimal(10,2) as markup_without_discount, 
																0::decimal(10,2) as cena_zakupu,
																0::decimal(10,2) as cena_sprzedazy,
																0 as nr_magazynu, 
																p.nr_magazynu_poz,
																kz.status as status_sp,
																p.znacznik,
																p.data_modyfikacji,
																p.kontr_id,
																a.nr_dostawcy,
																a.nr_jednostki_miary,
																sv.oznaczenie,
																p.reg_id,
																a.cena_bazowa,
																dsp.skonto,
																dokfa.numer as numer_fa,
																u.nazwisko_imie,
																pu.uwagi,
																a.taryfa_celna,
																a.kod_kraju,
																p.nr_przekierowanego,
																p.niezwracalny,
																dokfa.data_wystawienia as data_wystawienia_fa,
																' ' as skrot_gpa,
																a.nr_oryginalu,
																a.podstawowa_cena_zbytu,
																a.nr_waluty_zbytu

															from korekta_zbiorcza kz, 
																		dokument_sp dsp, 
																		dokument_sp dokfa, 
																		pozycja p left outer join uzytkownik u on p.uzyt_id=u.uzyt_id
																								left outer join pozycja_uwagi pu on p.poz_id=pu.poz_id,
																		artykul a,
																		s_stawka_vat sv
														where p.art_id=a.art_id and p.nr_stawki_vat=sv.nr_stawki_vat and p.dokmag_id is null
																and p.doksp_id=dsp.doksp_id and kz.zbiorcza_id=dsp.zbiorcza_id and kz.zbiorcza_id="+dok_id.ToString()+
						" and dsp.id_powiazanego=dokfa.doksp_id "
						+" order by a.art_id,p.poz_id" ,conn);
				DataSet ds=new DataSet();
				da.Fill(ds);				
				ds.AcceptChanges();
				return ds.Tables[0];
			}
		}

		public DataTable ZwrocDokumentyWZ(int[] kontr_id,int obsluga_id)
		{
			using(PgSqlConnection conn=GetConnectionPostG())
			{

			// Builds the IN list. A nonzero obsluga_id becomes a subquery over
			// kontrahent.nr_obslugi and kontr_id is ignored. Otherwise the ids are listed, so
			// [3,7] yields " (3,7)" once the trailing comma is removed.
			string pstr=" (";
			if(obsluga_id!=0)
				pstr=pstr+"select kontr_id from kontrahent where nr_obslugi = "+obsluga_id.ToString();
			else
			{
				foreach(int kid in kontr_id)
				{
					decimal kide=(decimal)kid;
					pstr=pstr+kide.ToString()+",";
				}
				pstr=pstr.Remove(pstr.Length-1);
			}
			pstr=pstr+")";

			// Selects warehouse documents with rodzaj 'W' and status 'Z'. pozostalo starts at 0
			// and is computed per document below.
			PgSqlDataAdapter da=new PgSqlDataAdapter(@"select dokmag_id, kontr_id, rodzaj,numer, data_wystawienia, docelowo, netto, vat, uwagi, 0::decimal as pozostalo 
														from dokument_mag dm where dm.rodzaj = 'W' and dm.STATUS = 'Z' and dm.kontr_id in "+pstr,conn);
			DataSet ds=new DataSet();
			da.Fill(ds);

			// Sums round(cena·ilosc,2) per VAT rate, counting only items with status 'O' that are
			// not yet on a sales document.
			PgSqlCommand cmd=new PgSqlCommand(@"select procent_vat, sum(round(cena*ilosc,2)) as suma_netto 
														from pozycja p, s_stawka_vat sv where p.dokmag_id=:dmid
														 and P.NR_STAWKI_VAT=SV.NR_STAWKI_VAT and p.status='O' and p.doksp_id is null
														group by procent_vat ",conn);
			cmd.Parameters.Add("dmid",PgSqlType.Int);
			// The adapter is replaced by one over the parameterized command, and the same command
			// runs once per document with only dmid changed.
			da=new PgSqlDataAdapter(cmd);

			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				cmd.Parameters["dmid"].Value=dr["dokmag_id"];
				DataSet ds2=new DataSet();
				da.Fill(ds2);
				decimal nettow;nettow=0;
				decimal vatw;vatw=0;
				// VAT is rounded per rate away from zero. Sums of 100.00 at 23 and 50.00 at 8 give
				// 150.00 net plus 23.00 + 4.00 VAT, so pozostalo is 177.00.
				foreach(DataRow dr_pos in ds2.Tables[0].Rows)
				{
					decimal dsuman=decimal.Parse(dr_pos["suma_netto"].ToString());
					decimal vatp=decimal.Parse(dr_pos["procent_vat"].ToString());
					nettow=nettow+dsuman;
					vatw=vatw+Math.Round((dsuman*vatp/100),2,MidpointRounding.AwayFromZero);
				}
				dr["pozostalo"]=nettow+vatw;
			}
			ds.AcceptChanges();
			return ds.Tables[0];
			}
		}

		public DataTable ZaladujRezerwacjeKontrahenta(int[] kontr_id,int obsluga_id)
		{
			using(PgSqlConnection conn=GetConnectionPostG())
			{
			
			// Builds the same IN list as ZwrocDokumentyWZ, with the same choice between obsluga_id
			// and kontr_id.
			string pstr=" (";
			if(obsluga_id!=0)
				pstr=pstr+"select kontr_id from kontrahent where nr_obslugi = "+obsluga_id.ToString();
			else
			{
				foreach(int kid in kontr_id)
				{
					decimal kide=(decimal)kid;
					pstr=pstr+kide.ToString()+",";
				}
				pstr=pstr.Remove(pstr.Length-1);
			}
			pstr=pstr+")";

			// Returns the items on warehouse documents of kind 'O' or 'X' for those customers.
			// Each row carries the average purchase price from the stock row of the item's
			// warehouse.
			PgSqlDataAdapter da=new PgSqlDataAdapter(@"select ART.PREFIKS,ART.INDEKS,ART.NAZWA,MAG.CENA_ZAKUPU_SREDNIA,poz.CENA,poz.ILOSC,poz.wartosc_vat,dm.status 
												from dokument_mag dm,ARTYKUL ART ,MAGAZYN mag,POZYCJA poz 
												where poz.ART_id = ART.ART_ID
													and POZ.NR_MAGAZYNU_POZ =  MAG.NR_MAGAZYNU 
													and mag.ART_ID =ART.ART_ID
													and dm.dokmag_id = poz.dokmag_id
													and dm.rodzaj in ('O','X')
													and Dm.kontr_id in "+pstr,conn);

			DataSet ds=new DataSet();
			da.Fill(ds);
			return ds.Tables[0];
			}
		}

		/// <summary>
		/// sp_mag picks the key: true filters annotations by doksp_id and false by dokmag_id. The
		/// result holds the s_adnotacja columns plus an empty skrot.
		/// </summary>
		public DataTable ZaladujAdnotacjeDokumentu(int dok_id,bool sp_mag)
		{
			using(PgSqlConnection conn=GetConnectionPostG())
			{
				string str="select sa.*, '' as skrot from s_adnotacja sa, adnotacja a\n\t\t\t\t\t\t\t\t\t\t\t\t\twhere sa.adn_id=a.adn_id ";
				if(sp_mag)
					str=str+" and a.doksp_id="+dok_id.ToString();
				else
					str=str+" and a.dokmag_id="+dok_id.ToString();
				
				PgSqlDataAdapter da=new PgSqlDataAdapter(str,conn);
				DataSet ds=new DataSet();
				
				da.Fill(ds);
				return ds.Tables[0];
			}
		}
		/// <summary>
		/// Runs the overload that takes a connection inside one transaction on a new connection. It
		/// commits when that overload returns true and rolls back when it returns false, and the
		/// result is passed on to the caller.
		/// </summary>
		public bool ZapiszAdnotacjeDokumentu(int dok_id,bool sp_mag,int[]adnid)
		{
			using(PgSqlConnection conn=GetConnectionPostG())
			{
				PgSqlTransaction qtrans=conn.BeginTransaction();
				if(ZapiszAdnotacjeDokumentu(dok_id,sp_mag,adnid,conn) == true)
				{
					qtrans.Commit();
					return true;
				}
				else
				{
					qtrans.Rollback();
					return false;
				}
			}
		}		
	}
}
