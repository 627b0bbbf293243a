// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Operations.Application.Builders.Concrete
{
}

namespace Bralavia.Operations.Application.BusinessLayer.AccountMovements.Dtos
{
}

namespace Bralavia.Operations.Application.BusinessLayer.CardExchange.Dtos
{
}

namespace Bralavia.Operations.Application.BusinessLayer.Dtos
{
}

namespace Bralavia.Operations.Application.BusinessLayer.Utils
{
}

namespace Bralavia.Operations.Application.BusinessLayer.VoucherOperations.Dtos
{
}

namespace Bralavia.Operations.Application.Common.Extensions
{
}

namespace Bralavia.Operations.Application.Converter
{
}

namespace Bralavia.Operations.Application.DataAccess.Operations
{
}

namespace Bralavia.Operations.Application.Domain.AccountOperation
{
}

namespace Bralavia.Operations.Application.Dtos
{
}

namespace Bralavia.Operations.Application.Enums
{
}

namespace Bralavia.Operations.Application.Interfaces.Operations
{
}

namespace Bralavia.Operations.Application.Models
{
}

namespace Bralavia.Operations.Application.Services
{
}

namespace Bralavia.Operations.Domain.Models.Enums
{
}
