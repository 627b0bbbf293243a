// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Accounts.Application.Builders
{
}

namespace Bralavia.Accounts.Application.BusinessLayer.Accounts.Dtos
{
}

namespace Bralavia.Accounts.Application.BusinessLayer.PointsAndCredit.Dtos
{
}

namespace Bralavia.Accounts.Application.Models
{
}

namespace Bralavia.Accounts.Application.Services
{
}

namespace Bralavia.Accounts.HolderLevels.Application.Presentation.Dtos
{
}
