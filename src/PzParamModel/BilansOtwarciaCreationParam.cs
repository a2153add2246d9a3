/*
 * Parameter set for creating a PZ with rodzaj_pz 'B'. The constructor takes only the document,
 * user, currency, warehouse, supplier-number and branch values. Every other value is either fixed
 * in the class or taken from PzParamBaseModel.Default. Of the update flags, aktualizacja_cenZak,
 * aktualizacja_stanow and aktualizacja_oczekujacych are on and the rest are off.
 */
namespace SelroTro.MotoDB.PzParamModel
{
    public class BilansOtwarciaCreationParam : PzParamBaseModel
    {
        /// <summary>
        /// These get-only overrides can be assigned only in the constructor.
        /// </summary>
        public override int doksp_id { get; }
        public override int nr_waluty { get; }
        public override int nr_magazynu { get; }
        public override string numerDost { get; }
        public override int uzyt_id { get; }
        public override int filia_id { get; }
        /// <summary>
        /// Default.Kurs is the int 1, widened here to the decimal 1.
        /// </summary>
        public override decimal kurs => Default.Kurs;
        public override int kontr_id => Default.Kontr_id;
        public override decimal netto => Default.Netto;
        public override decimal vat => Default.Vat;
        public override string nr_fakt_dostawcy => Default.nr_fakt_dostawcy;
        public override int id_tabeli_kursu => Default.Id_tabeli_kursu;
        /// <summary>
        /// This text is rebuilt on every read from nr_magazynu. For warehouse 3 it reads "Bilans
        /// otwarcia magazyn 3".
        /// </summary>
        public override string uwagi => "Bilans otwarcia magazyn " + this.nr_magazynu;

        public override char drukowanie_uwag => 'N';
        public override bool aktualizacja_cenZak => true;
        public override bool aktualizacja_stanow => true;
        public override char aktualizacja_zamowien => 'N';
        public override char rodzaj_pz => 'B';
        public override bool zakoncz_pz => false;
        public override bool aktualizacja_oczekujacych => true;
        public override bool aktualizacja_standostawy => false;
        public override bool komis_przyjecie => false;
        public override bool aktualizacja_cenBazowych => false;
        public BilansOtwarciaCreationParam(int _dokspId, int _uzytId, int _nrWaluty, int _nrMag, string _numerDost, int _filiaId)
        {
            doksp_id = _dokspId;
            uzyt_id = _uzytId;
            nr_waluty = _nrWaluty;
            nr_magazynu = _nrMag;
            numerDost = _numerDost;
            filia_id = _filiaId;
        }
    }
}
