/*
 * One JPK mark of a document, sent in its KodyJpk list.
 */
namespace OptiSync.Dto
{
    public class JpkCode
    {
        public JpkCodeType Rodzaj { get; set; }
        public string Wartosc { get; set; }
    }
}
