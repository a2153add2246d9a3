/*
 * Base for service responses; Sukces starts as true and stays true until a caller sets it to
 * false.
 */
namespace SelroTro.MotoDB.Serwis
{
    public class BazowaOdpowiedz
    {
        private bool _sukces = true;

        public bool Sukces
        {
            get => _sukces;
            set => _sukces = value;
        }

        public string Wiadomosc { get; set; }
    }
}
