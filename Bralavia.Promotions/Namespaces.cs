// The namespaces that first-commit files name in a using line and that hold no type (yet), so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Promotions.Application.BusinessLayer.Dtos
{
}

namespace Bralavia.Promotions.Application.BusinessLogic
{
}

namespace Bralavia.Promotions.Application.CrossBoundaries.Common.Enums
{
}

namespace Bralavia.Promotions.Application.Interfaces
{
}

namespace Bralavia.Promotions.Application.Mappers.Requests
{
}

namespace Bralavia.Promotions.Application.Reports.Promotions
{
}
