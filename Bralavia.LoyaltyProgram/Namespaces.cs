// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
