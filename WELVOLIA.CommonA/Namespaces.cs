// The namespaces that files of the library name in a using line and that hold no type, so those
// directives resolve.

namespace WELVOLIA.CommonA.CommonConstants
{
}

namespace WELVOLIA.CommonA.DataDesign
{
}

namespace WELVOLIA.CommonA.Entities
{
}

namespace WELVOLIA.CommonA.TITA_Service
{
}

namespace WELVOLIA.CommonA.Utilities.Constants
{
}
