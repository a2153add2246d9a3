/*
 * Parameter set for a PZ with rodzaj_pz 'P'. Every fixed value and the constructor signature match
 * PzKomisCreationParam, so a change meant for both classes has to be made in each one. The caller
 * supplies the document, rate, contractor, currency, warehouse, numbers and branch. The remaining
 * values come from PzParamBaseModel.Default or are fixed flags.
 */
namespace SelroTro.MotoDB.PzParamModel
{
    public class PzKomisMotoFactoryCreationParam : PzParamBaseModel
    {
        public override int doksp_id { get; }
        public override decimal kurs { get; }
        public override int kontr_id { get; }
        public override int nr_waluty { get; }
        public override int nr_magazynu { get; }
        public override string numerDost { get; }
        public override int filia_id { get; }
        public override string nr_fakt_dostawcy { get; }
        public override string uwagi { get => Default.Uwagi; }
        public override char drukowanie_uwag { get => 'N'; }
        /// <summary>
        /// The user is always Default.UzytId, which is 0, because the constructor takes no user
        /// argument.
        /// </summary>
        public override int uzyt_id { get => Default.UzytId; }
        public override decimal netto { get => Default.Netto; }
        public override decimal vat { get => Default.Vat; }
        public override int id_tabeli_kursu { get => Default.Id_tabeli_kursu; }
        public override bool aktualizacja_cenZak => true;
        /// <summary>
        /// Of the update flags, only aktualizacja_cenZak and aktualizacja_standostawy are on.
        /// </summary>
        public override bool aktualizacja_stanow => false;
        public override char aktualizacja_zamowien { get => 'N'; }
        public override char rodzaj_pz => 'P';
        public override bool zakoncz_pz => false;
        public override bool aktualizacja_oczekujacych => false;
        public override bool aktualizacja_standostawy => true;
        public override bool komis_przyjecie => false;
        public override bool aktualizacja_cenBazowych => false;

        /// <summary>
        /// numerFakDost comes last and is stored into nr_fakt_dostawcy.
        /// </summary>
        public PzKomisMotoFactoryCreationParam(int _dokspId, decimal _kurs, int _kontrId, int _nrWaluty, int _nrMag, string _numerDost, int _filiaId, string numerFakDost)
        {
            doksp_id = _dokspId;
            nr_waluty = _nrWaluty;
            nr_magazynu = _nrMag;
            numerDost = _numerDost;
            filia_id = _filiaId;
            kurs = _kurs;
            kontr_id = _kontrId;
            nr_fakt_dostawcy = numerFakDost;
        }

    }
}
