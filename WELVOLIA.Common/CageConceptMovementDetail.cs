/*
 * Holds one cage concept movement: an amount with its ISO code and currency type, a concept, a
 * source or target id, and a cancel type.
 */
using Bralavia.Enums;

namespace WELVOLIA.Common
{
    public class CageConceptMovementDetail
    {
        public decimal TotalAmount { get; set; }

        public string ISOCode { get; set; }

        public CageCurrencyType CurrencyType { get; set; }

        public long ConceptId { get; set; }

        public long SourceTargetId { get; set; }

        public CageConceptMovementCancelType CancelType { get; set; }
    }
}
