/*
 * Parameter set for a PZ with rodzaj_pz '('. The caller supplies the document, user, rate,
 * contractor, currency, warehouse, numbers, branch and whether to finish the PZ. The remarks text
 * "KOMIS MOFA" is fixed and marked for printing with 'T'. komis_przyjecie is true,
 * aktualizacja_zamowien is 'T' and aktualizacja_cenZak is false.
 */
namespace SelroTro.MotoDB.PzParamModel
{
    public class PzCzescioweMotoFactoryCreationParam : PzParamBaseModel
    {
        public override int doksp_id { get; }
        public override int uzyt_id { get; }
        public override decimal kurs { get; }
        public override int kontr_id { get; }
        public override int nr_waluty { get; }
        public override int nr_magazynu { get; }
        public override string numerDost { get; }
        public override string nr_fakt_dostawcy { get; }
        /// <summary>
        /// Here zakoncz_pz is chosen by the caller. BilansOtwarciaCreationParam and both Komis
        /// classes fix it to false instead.
        /// </summary>
        public override bool zakoncz_pz { get; }
        public override int filia_id { get; }
        public override string uwagi => "KOMIS MOFA";
        public override char drukowanie_uwag => 'T';
        public override decimal netto => Default.Netto;
        public override decimal vat => Default.Netto;
        public override int id_tabeli_kursu => Default.Id_tabeli_kursu;
        public override bool aktualizacja_oczekujacych => true;
        public override bool aktualizacja_standostawy => true;
        public override bool aktualizacja_cenBazowych => false;
        public override bool aktualizacja_cenZak => false;
        public override bool aktualizacja_stanow => true;
        public override bool komis_przyjecie => true;
        public override char aktualizacja_zamowien => 'T'; //--obsługa częściowa moto factory--
        public override char rodzaj_pz => '('; //obsługa częściowa moto factory
        /// <summary>
        /// The argument order differs from the order in which values are stored. numerFakDost and
        /// _zakonczPz come last, after _filiaId, and _kurs and _kontrId come before _nrWaluty.
        /// </summary>
        public PzCzescioweMotoFactoryCreationParam(
            int _dokspId,
            int _uzytId,
            decimal _kurs,
            int _kontrId,
            int _nrWaluty,
            int _nrMag,
            string _numerDost,
            int _filiaId,
            string numerFakDost,
            bool _zakonczPz
        )
        {
            doksp_id = _dokspId;
            uzyt_id = _uzytId;
            nr_waluty = _nrWaluty;
            nr_magazynu = _nrMag;
            numerDost = _numerDost;
            filia_id = _filiaId;
            kurs = _kurs;
            kontr_id = _kontrId;
            nr_fakt_dostawcy = numerFakDost;
            zakoncz_pz = _zakonczPz;
        }
    }
}
