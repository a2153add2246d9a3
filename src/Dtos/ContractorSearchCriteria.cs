/*
 * Holds contractor search filters: an optional KontrahentId and five text fields. It also offers
 * two emptiness checks and a text dump for debugging. NoFilter looks only at the text fields,
 * while IsEmpty also requires KontrahentId to be null. As a result, criteria that carry only an id
 * count as having no filter but are still not empty.
 */
using System.Text;
using SelroTro.MotoCls;

namespace SelroTro.MotoDB.Dtos
{
    public class ContractorSearchCriteria
    {
        public ContractorSearchCriteria()
        {

        }

        public bool NoFilter
        {
            get 
            { 
                return string.IsNullOrEmpty(this.Nazwa) 
                    && string.IsNullOrEmpty(this.Skrot) 
                    && string.IsNullOrEmpty(this.Miejscowosc) 
                    && string.IsNullOrEmpty(this.Fiks) 
                    && string.IsNullOrEmpty(this.NrTelefonu); 
            }
        }

        public int? KontrahentId { get; set; }
        public string Nazwa { get; set; }
        public string Skrot { get; set; }
        public string Miejscowosc { get; set; }
        public string Fiks { get; set; }
        public string NrTelefonu { get; set; }

        /// <summary>
        /// If kontrahentId is omitted it becomes 0, which HasValue treats as set, so IsEmpty
        /// returns false. CreateEmpty passes null explicitly to avoid this. A call with no
        /// arguments at all binds to the parameterless constructor, which leaves every property
        /// null.
        /// </summary>
        public ContractorSearchCriteria(int? kontrahentId = 0, string nazwa = null, string skrot = null, string miejscowosc = null, string fiks = null, string nrtelefonu = null)
        {
            KontrahentId = kontrahentId;
            Nazwa = nazwa;
            Skrot = skrot;
            Miejscowosc = miejscowosc;
            Fiks = fiks;
            NrTelefonu = nrtelefonu;
        }

        public ContractorSearchCriteria(CLKontrahent kontr)
        {

        }

        public static ContractorSearchCriteria CreateEmpty()
        {
            return new ContractorSearchCriteria(null, null, null, null, null, null);
        }

        public bool IsEmpty()
        {
            // For example, KontrahentId = 5 with all strings empty gives NoFilter true but IsEmpty
            // false.
            return !KontrahentId.HasValue
                && string.IsNullOrEmpty(Nazwa)
                && string.IsNullOrEmpty(Skrot)
                && string.IsNullOrEmpty(Miejscowosc)
                && string.IsNullOrEmpty(Fiks)
                && string.IsNullOrEmpty(NrTelefonu);
        }

        /// <summary>
        /// Debugging purposes
        /// </summary>
        public string ToDebugString()
        {
            var b = new StringBuilder();
            // A missing id is written as the literal "null". A null string property appends
            // nothing after its label, because concatenating null yields an empty string.
            b.AppendLine("KontrahentId: " + (KontrahentId.HasValue ? KontrahentId.ToString() : "null"));
            b.AppendLine("Nazwa: " + Nazwa);
            b.AppendLine("Skrot: " + Skrot);
            b.AppendLine("Miejscowosc: " + Miejscowosc);
            b.AppendLine("Fiks: " + Fiks);
            b.AppendLine("NrTelefonu: " + NrTelefonu);

            return b.ToString();
        }
    }
}
