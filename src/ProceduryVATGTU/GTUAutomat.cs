/*
 * Derives the GTU and procedure markers for one sales document and writes each one that applies as
 * a document code of type "F". SetGTUCode opens a connection and calls Init, which loads the
 * article and contractor VAT procedure data, the contractor's country kind and the I_42/I_63 flags
 * of the source purchase documents into fields. It then runs the marker methods in turn; each
 * reads those fields and inserts its code through GTUCodeValueRepository. Init must run first
 * because every marker depends on what it stores. Any exception is logged against the document id
 * and is not rethrown.
 */
using Devart.Data.PostgreSql;
using Dapper;
using System;
using System.Collections.Generic;
using SelroTro.MotoCls;
using System.Linq;
using SelroTro.MotoCls.DodatkoweProceduryVAT;
using SelroTro.MotoDB.SplitPayment;

namespace SelroTro.MotoDB.ProceduryVATGTU
{
    public class GTUAutomat : SVDBManager
    {
        int _doksId;
        int _filiaId;
        int _kontrId;

        /// <summary>
        /// Country kind of the contractor, read from mbiz.kontrahent. It stays null when no row
        /// matches, and Init treats null as different from "N".
        /// </summary>
        string _kontrRodzaj;

        /// <summary>
        /// This is set only for the duration of SetGTUCode's using block and is disposed
        /// afterwards, so Init and ZnacznikMPP may only run from inside that block.
        /// </summary>
        PgSqlConnection _conn;
        GTUCodeValueRepository _gtuRepository;

        IEnumerable<DodatkoweProceduryVATArtykul> _procedVatArtDok;

        public GTUAutomat(int doksId, int kontrId, int filiaId)
        {
            _doksId = doksId;
            _filiaId = filiaId;
            _kontrId = kontrId;
            _gtuRepository = new GTUCodeValueRepository();
        }

        DodatkoweProceduryVATKontrahent _procedVatKontr; // tabela pozycjiDodatkowychProceduryVAT
        DodatkoweProceduryVATDokumentZak _procedurtDokZak;
        List<string> _gtuDokList;
        /// <summary>
        /// All steps share one try block, so a failure in any step skips the markers after it. The
        /// error goes to the log instead of reaching the caller.
        /// </summary>
        public void SetGTUCode()
        {
            try
            {
                // Init's queries and ZnacznikMPP run on this connection. The code inserts
                // themselves go through the repository, which opens its own connections.
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    _conn = conn;
                    Init();

                    ZnacznikEE();

                    //GTU_TP
                    ZnacznikTP();

                    //GTU_I_42 & GTU_I_63
                    ZnacznikI_42();
                    ZnacznikI_63();

                    //GTU_B_SPV
                    ZnacznikB_SPV();

                    //GTU_MPP
                    ZnacznikMPP();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("SetGTUCode", $"dokspId : {_doksId}", ex);
            }
        }

        private void Init()
        {
            _procedVatArtDok = new DodatkoweProceduryVATRepo().PobierzDodatkoweProceduryArtykulDlaDokumentu(_doksId);
            _procedVatKontr = new DodatkoweProceduryVATRepo().PobierzDodatkoweProceduryKontrahenta(_kontrId);

            _kontrRodzaj = _conn.QuerySingleOrDefault<string>(
                    sql: @"select rodzaj_kraj from mbiz.kontrahent where kontr_id = :kontrId",
                    param: new
                    {
                        kontrId = _kontrId
                    });


            string strSql = @"select distinct gtu.kod from mbiz.pozycja p join mbiz.pozycja_zrodlo pzr on p.poz_id = pzr.poz_id 
								join mbiz.pozycja pozpz on pzr.pz_id = pozpz.poz_id
								join mbiz.dokument_mag pz on pozpz.dokmag_id = pz.dokmag_id
								join mbiz.gtu_dokument gtu on gtu.dok_id = pz.dokmag_id
									where p.doksp_id = :doksp_id;";

            _gtuDokList = _conn.Query<string>(strSql, new { doksp_id = _doksId}).ToList();

            string _procedVatDokZakStr = $@"select I_42, I_63 from mbiz.pozycja p join mbiz.pozycja_zrodlo pzr on p.poz_id = pzr.poz_id 
								join mbiz.pozycja pozpz on pzr.pz_id = pozpz.poz_id
								join mbiz.dokument_mag pz on pozpz.dokmag_id = pz.dokmag_id
								join mbiz.gtu_inne_dokument_zak gtu on gtu.dokmag_id = pz.dokmag_id
									where p.doksp_id = :_doksId";

            // PostgreSQL folds unquoted column names to lower case, which is why the dynamic rows
            // are read as i_42 and i_63.
            var I42I63 = _conn.Query<dynamic>(_procedVatDokZakStr, new { _doksId }).ToList();

            string I_42 = "N";
            string I_63 = "N";

            // A flag ends as "T" if any source row has it set and the contractor kind is not "N".
            // For example, rows (T,N) and (N,T) with kind "U" give I_42 = I_63 = "T", while kind
            // "N" leaves both "N". No rows also leaves both "N".
            foreach (var row in I42I63)
            {
                bool vat0 = row.i_42 == "T" && (_kontrRodzaj != "N");
                if (vat0)
                {
                    I_42 = "T";
                }

                vat0 = row.i_63 == "T" && (_kontrRodzaj != "N");
                if (vat0)
                {
                    I_63 = "T";
                }
            }

            _procedurtDokZak = new DodatkoweProceduryVATDokumentZak() { I_42 = I_42, I_63 = I_63 };
        }
        private void ZnacznikMPP()
        {
            SplitPaymentService sp = new SplitPaymentService();
            // The returned bool drives both the split payment tag added to the document and
            // whether the MPP code is inserted.
            bool eksportTreba = sp.SetSplitPaymentAnnotation(_doksId, _conn);
            new SVDokument().AddMppSPtagToDocument(_doksId, eksportTreba, eksportTreba, _conn);
            if (eksportTreba)
            {
                // Every marker is written with type "F" and user id 0 through the repository
                // overload that opens a separate connection.
                _gtuRepository.SetDocumentGTUValue("MPP", _doksId, "F", 0);
            }
        }

        private void ZnacznikB_SPV()
        {

            if (_procedVatArtDok.Any(x => x.B_SPV == "T"))
            {
                _gtuRepository.SetDocumentGTUValue("B_SPV", _doksId, "F", 0);
            }
        }

        private void ZnacznikI_42()
        {
            if (_procedurtDokZak.I_42 == "T")
            {
                _gtuRepository.SetDocumentGTUValue("I_42", _doksId, "F", 0);
            }
        }

        private void ZnacznikI_63()
        {
            if (_procedurtDokZak.I_63 == "T")
            {
                _gtuRepository.SetDocumentGTUValue("I_63", _doksId, "F", 0);
            }
        }

        private void ZnacznikTP()
        {
            // A contractor without procedure data gives null here, so TP is not set.
            if (_procedVatKontr?.TP == "T")
            {
                _gtuRepository.SetDocumentGTUValue("TP", _doksId, "F", 0);
            }
        }

        private void ZnacznikEE()
        {
            bool warunek1 = _procedVatKontr?.EE == "T";

            bool existEE = _procedVatArtDok.Any(x => x.EE == "T");

            // EE needs both the contractor's EE flag and at least one article on the document
            // marked EE.
            if (warunek1 && existEE)
            {
                _gtuRepository.SetDocumentGTUValue("EE", _doksId, "F", 0);
            }
        }
    }
}
