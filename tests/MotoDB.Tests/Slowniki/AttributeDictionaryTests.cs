/*
 * Runs one round trip through SVSlowniki's attribute dictionary. Two attributes are saved by name,
 * found again by that name, one is renamed, and both are linked to a contractor id. The links and
 * attributes are then removed, with each step's result checked.
 */
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Slowniki
{
    public class AttributeDictionaryTests
    {
        [Fact]
        public void AttributesAreSavedEditedLinkedToAContractorAndDeleted()
        {
            var sv = new SVSlowniki();
            const int contractor = 990001;
            sv.SaveAttribute("test-attr-A");
            sv.SaveAttribute("test-attr-B");
            // Single requires exactly one attribute with each name, so rows left by an earlier
            // failed run make these lookups throw.
            var a = sv.GetAllAttributes().Single(x => x.AttributeName == "test-attr-A");
            var b = sv.GetAllAttributes().Single(x => x.AttributeName == "test-attr-B");

            a.AttributeName = "test-attr-A2";
            sv.EditAttribute(a);
            sv.SaveAttributeForContractor(a.AttributeId, contractor);
            sv.SaveAttributeForContractor(b.AttributeId, contractor);
            var linked = sv.QueryAttributesForContractor(contractor);
            // Sorting the names keeps the check independent of the order the query returns them
            // in.
            Assert.Equal(new[] { "test-attr-A2", "test-attr-B" }, linked.Select(x => x.AttributeName).OrderBy(x => x));

            // Removing a link keeps the attribute; deleting an attribute drops its links too.
            sv.DeleteAttributeFromContractor(b.AttributeId, contractor);
            Assert.Contains(sv.GetAllAttributes(), x => x.AttributeId == b.AttributeId);
            sv.DeleteAttribute(a.AttributeId);
            sv.DeleteAttribute(b.AttributeId);
            // By now b is unlinked and a is deleted, so the contractor has no links left.
            Assert.Empty(sv.QueryAttributesForContractor(contractor));
            Assert.DoesNotContain(sv.GetAllAttributes(), x => x.AttributeId == a.AttributeId || x.AttributeId == b.AttributeId);
        }
    }
}
