/*
 * Response holding four decimal LimitKupiecki figures. None is computed from the others here; each
 * is set by whoever fills it.
 */
namespace SelroTro.MotoDB.Serwis.LimityKupieckie
{
    public class DajDaneKupieckieOdpowiedz : BazowaOdpowiedz
    {
        public decimal LimitKupiecki {  get; set; }
        public decimal LimitKupieckiWykorzystany {  get; set; }
        public decimal LimitKupieckiPozostaly { get; set; }
        public decimal LimitKupieckiPrzekroczony { get; set; }
    }
}
