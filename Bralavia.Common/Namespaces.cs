// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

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
