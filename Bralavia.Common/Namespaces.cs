// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Common.Factories.Common
{
}

namespace Bralavia.Common.OperationsBusiness
{
}

namespace Bralavia.Common.Shared
{
}

namespace Bralavia.Common.TITODrawTickets
{
}

namespace Bralavia.Common.Promotion
{
}
