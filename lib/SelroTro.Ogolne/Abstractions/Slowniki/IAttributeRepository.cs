/*
 * Attributes are saved by name and edited or deleted by id, and a contractor's links are added or
 * removed by attribute id and contractor id.
 */
using SelroTro.Ogolne.Dto.Slowniki;

namespace SelroTro.Ogolne.Abstractions.Slowniki
{
    /// <summary>
    /// The attribute dictionary and its links to contractors.
    /// </summary>
    public interface IAttributeRepository
    {
        AttributeDto[] GetAllAttributes();
        /// <summary>
        /// Only the name is passed in, and no new id comes back.
        /// </summary>
        void SaveAttribute(string attributeName);
        void DeleteAttribute(int attributeId);
        void EditAttribute(AttributeDto attribute);
        AttributeDto[] QueryAttributesForContractor(int contractorId);
        void SaveAttributeForContractor(int attributeId, int contractorId);
        void DeleteAttributeFromContractor(int attributeId, int contractorId);
    }
}
