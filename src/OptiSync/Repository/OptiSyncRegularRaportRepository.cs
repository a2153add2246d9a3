/*
 * Reads one day's posted sale documents and their positions from PostgreSQL with Dapper, and turns
 * them into accounting document messages. GetSellDocumentsFromDate loads the documents, running
 * one extra query per document for its positions. GetRegularRaportsFromDate groups them by main
 * branch and payment method and builds one message per group. Building a message first loads that
 * group's constants into the shared _consts field, which CreateBaseDocumentMessage and
 * CreateBasePositionMessage then read, so LoadConsts must run before either of them.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.OptiSync.Repository.DBO;
using SelroTro.MotoDB.OptiSync.Repository.MethodsConsts;
using OptiSync.Dto.AddDocument;
using OptiSync.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace SelroTro.MotoDB.OptiSync.Repository
{
	public class OptiSyncRegularRaportRepository
    {
        /// <summary>
        /// Stands in for any integer constant left null in the settings.
        /// </summary>
        private const int DEFAULT_INT_VALUE = 0;
        /// <summary>
        /// Holds the constants for the message being built; each call to LoadConsts overwrites it.
        /// </summary>
        private AddDocumentConsts _consts;
        public MethodConstSettings MethodConstSettings { get; set; }
		/// <summary>
		/// Returns each document's id paired with the first character of its kind.
		/// </summary>
		public IEnumerable<Tuple<int, char>> GetDocumentsIds(DateTime date)
		{
			// Kind F with fiscalised 'T' or a linked kind-G document, status W, bit 2 of znacznik
			// clear, and entered on the given calendar day.
			string query = @"select dsp.doksp_id,
											dsp.rodzaj
                                     FROM dokument_sp dsp
											JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
											JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty
									LEFT JOIN kontrahent k ON dsp.kontr_id=k.kontr_id
											LEFT JOIN dokument_sp pds on pds.doksp_id = dsp.id_powiazanego 
											where (dsp.rodzaj='F' and (dsp.zafiskalizowany = 'T' or pds.rodzaj = 'G'))
											and dsp.status='W'
											and (dsp.znacznik & 2) <> 2
											and DATE(dsp.data_wprowadzenia) = DATE(:date)";

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				return conn.Query(query, new { date })
					.Select(x => new Tuple<int, char>(x.doksp_id, x.rodzaj[0]))
					.ToList();
			}
		}

		/// <summary>
		/// Differs from GetDocumentsIds by also accepting every kind-G document directly, and by
		/// returning full rows with their positions.
		/// </summary>
		public IEnumerable<RegularRaportSellDocument> GetSellDocumentsFromDate(DateTime date)
		{
			// The aliases use nameof, so Dapper maps each column onto the property with that exact
			// name.
			string query = string.Format(@"select dsp.doksp_id as {0},
											dsp.rodzaj as {1},
											dsp.numer as {2},
											dsp.filia_id as {3},
											w.symbol as {4},
											sp.nazwa as {5}
                                     FROM dokument_sp dsp
											JOIN s_sposob_platnosci sp ON dsp.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
											JOIN s_waluta w ON dsp.nr_waluty = w.nr_waluty
									LEFT JOIN kontrahent k ON dsp.kontr_id=k.kontr_id
											LEFT JOIN dokument_sp pds on pds.doksp_id = dsp.id_powiazanego 
											where ((dsp.rodzaj='F' and dsp.zafiskalizowany = 'T')
											or dsp.rodzaj ='G')
											and dsp.status='W'
											and (dsp.znacznik & 2) <> 2
											and DATE(dsp.data_wprowadzenia) = DATE(:date)", nameof(RegularRaportSellDocument.DocumentId)
																						  , nameof(RegularRaportSellDocument.Kind)
																						  , nameof(RegularRaportSellDocument.Numer)
																						  , nameof(RegularRaportSellDocument.BranchId)
																						  , nameof(RegularRaportSellDocument.Currency)
																						  , nameof(RegularRaportSellDocument.Payment));

			using (var conn = new SVDBManager().GetConnectionPostG())
			{
				var results = conn.Query<RegularRaportSellDocument>(query, new { date }).ToList();

				// Runs one position query per document, each on its own connection.
				foreach (var result in results)
				{
					result.Positions = GetPositionForSellDocument(result.DocumentId).ToList();
				}

				return results;
			}
		}

		public IEnumerable<SellDocumentPosition> GetPositionForSellDocument(int documentId)
		{
			// Sums price times quantity for each pair of VAT code and article base currency, so a
			// document yields one row per pair.
			string query = $@"SELECT sv.oznaczenie as {nameof(SellDocumentPosition.Vat)},
							   w.symbol as {nameof(SellDocumentPosition.Currency)},
							   sum(cena * ilosc) as {nameof(SellDocumentPosition.Value)}
							   FROM pozycja p 
							   left join artykul a on  a.art_id = p.art_id
							   left	join dokument_sp dsp on p.doksp_id = dsp.doksp_id
							   left join s_jednostka_miary jsm on a.nr_jednostki_miary = jsm.nr_jednostki_miary
							   left join s_waluta w on a.nr_waluty_bazowej = w.nr_waluty
							   left join s_stawka_vat sv on p.nr_stawki_vat = sv.nr_stawki_vat
							   where p.doksp_id = :{nameof(documentId)}
							   group by sv.oznaczenie,  w.symbol";

			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				return conn.Query<SellDocumentPosition>(query, new { documentId= documentId });
			}
		}

		/// <summary>
		/// Branch id 1 is the main branch; every other id falls into one shared group.
		/// </summary>
		bool IsMainBranch(int branchId)
		{
			return branchId == 1;
		}

		public IEnumerable<AddDocumentMessage> GetRegularRaportsFromDate(DateTime date, IEnumerable<RegularRaportSellDocument> regularRaportSellDocuments)
		{
			// Example: main-branch cash sales, other-branch cash sales and main-branch card sales
			// form three groups.
			var groupedByPaymentMethodRapports = regularRaportSellDocuments.GroupBy(x => new { IsMainBranch = IsMainBranch(x.BranchId), x.Payment });

			// The lambda captures index, so groups are numbered 0, 1, 2 in the order they are
			// enumerated.
			int index = 0;
			return groupedByPaymentMethodRapports.Select(x => CreateRegularRaportMessage(date,index++ ,  x));
		}

		/// <summary>
		/// The group's first document supplies the branch, kind, payment and currency for the whole
		/// message. An empty or null group yields null.
		/// </summary>
		public AddDocumentMessage CreateRegularRaportMessage(DateTime date, int iterator, IEnumerable<RegularRaportSellDocument> groupedRegularRaportSellDocuments)
		{
            if (groupedRegularRaportSellDocuments == null || groupedRegularRaportSellDocuments.Count() == 0)
            {
				return null;
            }

			var regularRaportSellDocument = groupedRegularRaportSellDocuments.First();

			var branchId = regularRaportSellDocument.BranchId;
			var type = regularRaportSellDocument.Kind.ToString();

			// This must run before CreateBaseDocumentMessage, which reads _consts.
			LoadConsts(branchId, type);

			var message = CreateBaseDocumentMessage();

			// The digits are concatenated, not added: iterator 12 appends "12", which gives an
			// eight-digit id.
			message.ZrodlowyId = int.Parse($"{date.ToString("yyMMdd")}{iterator}");
            message.DocelowyTyp = global::OptiSync.DocumentType.AnalitycznyDowodKsiegowyPrzychodow;
			message.FormaPlatnosciSymbol = regularRaportSellDocument.Payment;
			// An unrecognised payment name gives an empty code.
			message.KontrahentKod = GetContrahentCode(message.FormaPlatnosciSymbol);
			message.Waluta = regularRaportSellDocument.Currency;
			message.DataDokumentu = date;
			message.DataOperacjiMagazynowej = date;
			message.DataOperacji = date;
			message.DokumentObcy = $"Raport sprzedaży z dnia {date.ToString("yyyy/MM/dd")}";
			message.RokVat = date.Year;
			message.MiesiacVat = date.Month;

			// Positions from every document in the group are flattened and then regrouped by VAT
			// code.
			message.Elementy = GroupPositionByVat(date, groupedRegularRaportSellDocuments.SelectMany(x => x.Positions));


			return message;
		}

		/// <summary>
		/// Returns null, not an empty list, when there are no positions.
		/// </summary>
		private List<DocumentPosition> GroupPositionByVat(DateTime date, IEnumerable<SellDocumentPosition> positions)
		{
			if(positions == null || positions.Count() == 0)
            {
				return null;
            }

			// Grouping by VAT alone merges rows that differ only in currency; each group takes its
			// currency from its first row.
			return positions.GroupBy(x => x.Vat)
					.Select(x => CreateDocumentPosition(date, x))
					.ToList();
		}

		/// <summary>
		/// Example: values 100 and 50 at "23%" give StawkaVAT "23" and Wartosc -150.
		/// </summary>
		private DocumentPosition CreateDocumentPosition(DateTime date, IEnumerable<SellDocumentPosition> positions)
        {
			if (positions == null || positions.Count() == 0)
			{
				return null;
			}

			var message = CreateBasePositionMessage();

			var position = positions.First();

			message.Waluta = position.Currency;
			var vat = position.Vat.Replace("%", "");
			message.StawkaVAT = vat;
			message.Wartosc = -positions.Sum(x => x.Value);
			message.DeklRok = date.Year;
			message.DeklMiesiac = date.Month;

			return message;



		}

		/// <summary>
		/// The match ignores case through ToUpper, so "Gotówka" and "GOTÓWKA" both give "00000".
		/// </summary>
		private string GetContrahentCode(string paymentMethod)
		{
			switch (paymentMethod.ToUpper()) {
				case "GOTÓWKA":
					return "00000";
				case "KARTA":
					return "90000";
				case "ZA POBRANIEM":
					return "90001";
				default:
					return String.Empty;
			}
		}

		#region tworzenie dokumentu protege

		/// <summary>
		/// Sets _consts to null when there are no settings, no matching entry, or empty Data, so a
		/// stale value from an earlier group never carries over.
		/// </summary>
		protected void LoadConsts(int branchId, string type)
        {
			if (MethodConstSettings != null)
			{
				var settings = MethodConstSettings.GetConstValue(branchId, type);
				if (settings != null && !string.IsNullOrEmpty(settings.Data))
				{
					_consts = settings.Data.ToObject<AddDocumentConsts>();
				}
				else
				{
					_consts = null;
				}
			}
			else
			{
				_consts = null;
			}
		}
		/// <summary>
		/// Empty strings become null and missing numbers become DEFAULT_INT_VALUE; without _consts
		/// the message keeps its default property values.
		/// </summary>
		protected AddDocumentMessage CreateBaseDocumentMessage()
		{
			AddDocumentMessage message = new AddDocumentMessage();

				if (_consts != null)
				{
					message.Seria = String.IsNullOrEmpty(_consts.Seria) ? null : _consts.Seria;
					message.NB = String.IsNullOrEmpty(_consts.NB) ? null : _consts.NB;
					message.DeklaracjaVat7 = _consts.DeklaracjaVat7.HasValue ? _consts.DeklaracjaVat7.Value : DEFAULT_INT_VALUE;
					message.DokTypJpk = String.IsNullOrEmpty(_consts.DokTypJpk) ? null : _consts.DokTypJpk;
					message.TrybZamkniecia = _consts.TrybZamkniecia.HasValue ? _consts.TrybZamkniecia.Value : DEFAULT_INT_VALUE;
					message.Avista = _consts.Avista.HasValue ? _consts.Avista.Value : DEFAULT_INT_VALUE;


				}

			
			return message;
		}

		/// <summary>
		/// Reads the same shared _consts as the document header, so the positions follow the
		/// constants of their group.
		/// </summary>
		protected DocumentPosition CreateBasePositionMessage()
		{
			DocumentPosition message = new DocumentPosition();
			
				if(_consts != null)
				{
					message.RodzajVat = _consts.RodzajVatPozycji.HasValue ?  _consts.RodzajVatPozycji.Value : DEFAULT_INT_VALUE;
					message.Rozliczac = _consts.RozliczacPozycji.HasValue ?  _consts.RozliczacPozycji.Value : DEFAULT_INT_VALUE;
				}
					
			
			return message;
		}
		#endregion


	}
}
