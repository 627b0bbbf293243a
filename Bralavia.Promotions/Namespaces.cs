// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
