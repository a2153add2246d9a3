/*
 * Holds an ArticleId with its Grupa_rabatowa, Cena_bazowa and Cena_zakupu_fifo values as plain
 * settable properties.
 */
namespace SelroTro.MotoDB.Dtos
{
    public class ArticleForMarginDto
    {
        public int ArticleId { get; set; }
        public int Grupa_rabatowa { get; set; }
        public decimal Cena_bazowa { get; set; }
        public decimal Cena_zakupu_fifo { get; set; }
    }
}
