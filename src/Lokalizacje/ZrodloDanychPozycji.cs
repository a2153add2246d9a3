/*
 * Three values; PozycjaArtykulu is the zero default, so an unset field takes it.
 */
namespace SelroTro.MotoDB.Lokalizacje
{
    public enum ZrodloDanychPozycji
    {
        PozycjaArtykulu,
        PozycjaDostawaZrodlo,
        PozycjaDostawaWskazana,
    }
}
