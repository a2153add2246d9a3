/*
 * Keeps the sequence names used for new ids as shared string constants, so callers share one
 * spelling of each sequence.
 */
namespace SelroTro.MotoDB.KsztaltowanieCeny
{
    public class DBInfrastructure
    {
        public const string RotacjaSeq = "rotacja_id_seq";
        public const string DiscoutGroupSeq = "grupaRabatowa_id_seq";
        public const string SubGroupSeq = "podgrupa_rabatowa_id_seq";
        public const string PriceIntervalSeq = "przedzial_cenowy_id_seq";
        public const string ArticleGroupSeq = "grupa_artykul_id_seq";
    }
}
