namespace SelroTro.Ogolne.ValueObjects.Artykuly
{
    /// <summary>The catalogue number of an article: prefix and index (artykul.prefiks, artykul.indeks).</summary>
    public class NumerCyvedor
    {
        public NumerCyvedor() { }

        public NumerCyvedor(string prefiks, string indeks)
        {
            Prefiks = prefiks;
            Indeks = indeks;
        }

        public string Prefiks { get; set; }
        public string Indeks { get; set; }

        /// <summary>Prefix and index as one text, e.g. "BOS 0123".</summary>
        public string Identity => (Prefiks + " " + Indeks).Trim();

        public override string ToString() => Identity;
    }
}
