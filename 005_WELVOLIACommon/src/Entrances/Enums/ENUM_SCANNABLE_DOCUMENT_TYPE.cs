/*
 * Kinds of scannable document, numbered explicitly from 0 to 5, so stored values keep their
 * meaning even if members are reordered.
 */
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.Enums
{
    /// <summary>
    /// Each member's DescriptionResource attribute names a resource key apart from the member name,
    /// so renaming a member leaves its key unchanged.
    /// </summary>
    public enum ENUM_SCANNABLE_DOCUMENT_TYPE
    {
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_PHOTO")]
        PHOTO = 0,
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_DNI")]
        DNI = 1,
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_PASSPORT")]
        PASSPORT = 2,
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_SS")]
        SS = 3,
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_DRIVE_LICENSE")]
        DRIVE_LICENSE = 4,
        [DescriptionResource("STR_ENUM_SCANNABLE_DOCUMENT_TYPE_OTHER")]
        OTHER = 5,
    }
}
