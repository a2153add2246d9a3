/*
 * Runs two steps in a fixed order on the same list and data row: SVCeny.ZwrocCenyVatNew first,
 * then SVMagazyn.ZwrocStanNaMagazynieNew, with each helper created fresh per call.
 */
using SelroTro.MotoDB.Cls;

namespace SelroTro.MotoDB.Online
{
    public class PrzygotowanieListyStanCen
    {

        public void PrzygotujListeStanCeny(System.Collections.Generic.List<CLZamowienie> lista_nr_cyvedor, System.Data.DataRow dr_kontr)
        {
            var svCeny = new SVCeny();
            svCeny.ZwrocCenyVatNew(lista_nr_cyvedor, dr_kontr);

            var svMagazyn = new SVMagazyn();
            svMagazyn.ZwrocStanNaMagazynieNew(lista_nr_cyvedor, dr_kontr);
        }
    }
}
