/*
 * Builds an outgoing cash-report message from PostgreSQL data: GetRaportMessage loads the report
 * header, looks up per-cash-desk constants by the header's Kasa_Id, fills the header fields and
 * attaches one record per position row. The constants come from MethodConstSettings under the
 * "DEFAULT" key and feed both the message and every record. When the settings or stored constants
 * are absent, the builders leave the constant-driven fields at their defaults. Each query opens
 * its own connection through SVDBManager.
 */
using System.Collections.Generic;
using System.Linq;

using Dapper;

using ProfiBiznesRynkowy;

using SelroTro.MotoDB;
using SelroTro.MotoDB.OptiSync.Repository.DBO;
using SelroTro.MotoDB.OptiSync.Repository.MethodsConsts;
using OptiSync.Dto.AddRaport;
using OptiSync.Helpers;
using OptiSync.Dto;

namespace SelroTro.MotoDB.OptiSync.Repository {
    public class OptiSyncCashRaportRepository {

        /// <summary>
        /// Optional; when it is not set, LoadConsts returns null.
        /// </summary>
        public MethodConstSettings MethodConstSettings { get; set; }

        public AddRaportMessage GetRaportMessage(int raportId) {
            var raportData = LoadRaportData(raportId);

            // The constants depend on the cash desk, so the header must be loaded first to learn
            // Kasa_Id.
            var consts = LoadConsts(raportData.Kasa_Id);
            var msg =  CreateRaportMessage(raportData, consts);
            msg.Zapisy = GetRaportRecords(raportId, consts);
            return msg;
        }

        public CashRaport LoadRaportData(int raportId) {
            string sql = @"SELECT rap_id,
									 kasa_id,
									 data_otwarcia,
									 data_zamkniecia,
									 wart_otwarcia,
									 wart_zamkniecia,
									 numer
									FROM mbiz.kasa_raport where rap_id = :raport_id;";

            using (Devart.Data.PostgreSql.PgSqlConnection cn = new SVDBManager().GetConnectionPostG()) {
                // QueryFirst throws when no report has this rap_id, so a missing report stops
                // GetRaportMessage here.
                var result =  cn.QueryFirst<CashRaport>(sql, new { raport_id = raportId });
                return result;
            }
        }

        public AddRaportMessage CreateRaportMessage(CashRaport cashRaport, AddRaportConsts consts){
            AddRaportMessage msg = this.CreateBaseRaportMessage(consts);
            msg.ZrodlowyId = cashRaport.Rap_Id;
            msg.NumerDokumentu = cashRaport.Numer;
            // Only the date part is kept; a close at 18:45 on a given day becomes midnight of that
            // day.
            msg.DataOtwarcia = cashRaport.Data_Otwarcia.Date;
            msg.DataZamkniecia = cashRaport.Data_Zamkniecia.Date;
            return msg;
        }


        public RaportRecord CreateRaportRecord(CashRaportPosition cashRaportPosition, AddRaportConsts consts) {
            RaportRecord raportRecord = this.CreateBaseRaportRecord(consts);
            raportRecord.DataDokumentu = cashRaportPosition.Data_Wystawienia.Date;
            raportRecord.DataZapisu = cashRaportPosition.Data_Wystawienia.Date;
            raportRecord.PodmiotKod = this.GetContrahentCode(cashRaportPosition.Fiks);
            raportRecord.Kwota = cashRaportPosition.Wartosc;
            raportRecord.Opis = cashRaportPosition.Opis;
            raportRecord.Tresc = cashRaportPosition.Numer;

            return raportRecord;
        }


        /// <summary>
        /// Maps a missing or "DETAL" counterparty code to "00000" and passes any other code
        /// through, e.g. "12345" stays "12345" and null becomes "00000".
        /// </summary>
        private string GetContrahentCode(string fiks) {
            if (!string.IsNullOrEmpty(fiks)) {
                if (fiks == "DETAL")
                    fiks = "00000";
            }
            else {
                fiks = "00000";
            }
            return fiks;
        }
        private IEnumerable<CashRaportPosition> LoadRaportPositionData(int raportId) {
            // The left join to kasa_pozycja yields one row per position, so a document with three
            // positions produces three records that share its number. Only documents with status W
            // or S are included.
            string sql = @"select dok.rap_id,
									kr.kasa_id,
									data_wystawienia,
									kp.wartosc,
									kon.fiks,
									dok.numer ,
									kp.opis 
									from kasa_dokument dok 
									left outer join kontrahent kon on dok.kontr_id = kon.kontr_id  
									left outer join kasa_raport kr on kr.rap_id = dok.rap_id 
									left outer join kasa_pozycja kp on kp.dok_id = dok.dok_id 
									where dok.rap_id = :rid 
									and dok.status_dok in ('W','S')			 
									order by dok.rap_id desc";
            using (Devart.Data.PostgreSql.PgSqlConnection cn = new SVDBManager().GetConnectionPostG()) {
                return cn.Query<CashRaportPosition>(sql, new { rid = raportId });
            }
        }


        public IEnumerable<RaportRecord> GetRaportRecords(int raportId, AddRaportConsts consts) {
            // The Select is deferred, so records are built only when Zapisy is enumerated, and
            // they are rebuilt on each enumeration.
            return this.LoadRaportPositionData(raportId).Select(x => {
                return CreateRaportRecord(x, consts);
            });
        }



        protected AddRaportConsts LoadConsts(int cashId) {
            if (MethodConstSettings != null) {
                // Constants are stored as JSON text per cash desk; a missing entry or empty Data
                // gives null rather than an exception.
                var val = MethodConstSettings.GetConstValue(cashId, "DEFAULT");
                if (val != null && !string.IsNullOrEmpty(val.Data))
                    return JsonHandler.ToObject<AddRaportConsts>(val.Data);
                else
                    return null;
            }
            else {
                return null;
            }
        }

        protected AddRaportMessage CreateBaseRaportMessage(AddRaportConsts consts) {
            AddRaportMessage msg = new AddRaportMessage();
            if (consts != null) {
                // An empty register symbol is turned into null so it is not sent as an empty
                // string.
                msg.SymbolRejestru = (string.IsNullOrEmpty(consts.SymbolRejestru) ? null : consts.SymbolRejestru);
            }

            return msg;
        }

        protected RaportRecord CreateBaseRaportRecord(AddRaportConsts consts) {
            RaportRecord raportRecord = new RaportRecord();
            if (consts != null) {
                raportRecord.SymbolRejestru = (string.IsNullOrEmpty(consts.SymbolRejestru) ? null : consts.SymbolRejestru);
                raportRecord.SymbolOperacji = (string.IsNullOrEmpty(consts.Pozycja_SymbolOperacji) ? null : consts.Pozycja_SymbolOperacji);
                // Unset nullable constants fall back to false and 0.
                raportRecord.NieRozliczaj = (consts.Pozycja_NieRozliczaj.HasValue ? consts.Pozycja_NieRozliczaj.Value : false);
                raportRecord.PodmiotTyp = (consts.Pozycja_PodmiotTyp.HasValue ? consts.Pozycja_PodmiotTyp.Value : 0);
            }

            return raportRecord;
        }
    }
}
