namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>A created reservation document and its lines.</summary>
    public class RezerwacjaDto
    {
        public RezerwacjaDto(int id, PozycjaRezerwacjiDto[] pozycje)
        {
            Id = id;
            Pozycje = pozycje;
        }

        public int Id { get; }
        public PozycjaRezerwacjiDto[] Pozycje { get; }
    }
}
