// The namespaces that first-commit files name in a using line and that hold no type (yet), so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgram.Dtos
{
}

namespace Bralavia.LoyaltyProgram.Application.Constants.BralaviaGeneralParamsContants
{
}

namespace Bralavia.LoyaltyProgram.Application.CoreFramework
{
}

namespace Bralavia.LoyaltyProgram.Application.Dtos.Magicnumber
{
}

namespace Bralavia.LoyaltyProgram.Application.Interfaces
{
}

namespace Bralavia.LoyaltyProgram.Application.Services.Magicnumber
{
}

namespace Bralavia.LoyaltyProgram.Application.Types
{
}

namespace Bralavia.LoyaltyProgram.Application.ValueObjects
{
}

namespace Bralavia.LoyaltyProgram.Domain.MagicNumber
{
}

namespace Bralavia.LoyaltyProgram.Domain.Models
{
}
