/*
 * General-purpose PZ parameter set in which the caller chooses almost every value, including
 * rodzaj_pz, the remarks and whether they are printed, and the komis and base-price flags. Only
 * netto, vat and id_tabeli_kursu come from PzParamBaseModel.Default. The three remaining update
 * flags are fixed to true.
 */
namespace SelroTro.MotoDB.PzParamModel
{
    public class PzMainParamModel : PzParamBaseModel
    {
        public override int doksp_id { get; }
        public override decimal kurs { get; }
        public override int kontr_id { get; }
        public override int nr_waluty { get; }
        public override int nr_magazynu { get; }
        public override string numerDost { get; }
        public override int filia_id { get; }
        public override string nr_fakt_dostawcy { get; }
        public override string uwagi { get; }
        public override char drukowanie_uwag { get; }
        public override int uzyt_id { get; }
        public override bool aktualizacja_cenZak { get; }
        public override char aktualizacja_zamowien { get; }
        public override char rodzaj_pz { get; }
        public override bool zakoncz_pz { get; }
        public override bool komis_przyjecie { get; }
        public override decimal netto { get => Default.Netto; }
        public override decimal vat { get => Default.Vat; }
        public override int id_tabeli_kursu { get => Default.Id_tabeli_kursu; }
        public override bool aktualizacja_cenBazowych { get; }
        /// <summary>
        /// These three flags are true whatever the caller wants, because the constructor has no
        /// argument for them.
        /// </summary>
        public override bool aktualizacja_stanow => true;
        public override bool aktualizacja_oczekujacych => true;
        public override bool aktualizacja_standostawy => true;


        /// <summary>
        /// The constructor takes seventeen positional arguments. Three are chars (_drukowanie_uwag,
        /// _aktualizacja_zam, _rodzaj_pz), so swapping any two of them still compiles. The same
        /// holds for the adjacent int and bool arguments, so a call must follow this exact order.
        /// numer_fakDost comes before _rodzaj_pz.
        /// </summary>
        public PzMainParamModel(int _dokspId, string _uwagi, char _drukowanie_uwag, int _uzyt_id, decimal _kurs, int _kontrId, int _nrWaluty, int _nrMag, string _numerDost, bool _aktualizacja_cenZak, char _aktualizacja_zam, int _filia_id, string numer_fakDost, char _rodzaj_pz, bool _zakoncz_pz, bool _komis_przyjecie, bool _aktualizacja_cenBazowych)
        {
            doksp_id = _dokspId;
            uwagi = _uwagi;
            drukowanie_uwag = _drukowanie_uwag;
            uzyt_id = _uzyt_id;
            zakoncz_pz = _zakoncz_pz;
            komis_przyjecie = _komis_przyjecie;
            aktualizacja_cenBazowych = _aktualizacja_cenBazowych;
            aktualizacja_cenZak = _aktualizacja_cenZak;
            aktualizacja_zamowien = _aktualizacja_zam;
            rodzaj_pz = _rodzaj_pz;
            nr_waluty = _nrWaluty;
            nr_magazynu = _nrMag;
            numerDost = _numerDost;
            filia_id = _filia_id;
            kurs = _kurs;
            kontr_id = _kontrId;
            nr_fakt_dostawcy = numer_fakDost;
        }
    }
}
