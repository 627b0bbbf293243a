// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dto
{
}

namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dtos
{
}

namespace Bralavia.Taxes.Application.Common
{
}

namespace Bralavia.Taxes.Application.Exceptions
{
}

namespace Bralavia.Taxes.Application.ExternalService.SplitService
{
}

namespace Bralavia.Taxes.Operations
{
}
