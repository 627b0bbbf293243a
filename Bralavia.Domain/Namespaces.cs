// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Domain.BusinessLayer.Mappers.Dto.Payment
{
}

namespace Bralavia.Domain.Dtos.BusinessLayer.Operations.AccountMovements.Dtos
{
}

namespace Bralavia.Domain.Dtos.CashDesk.Draw
{
}

namespace Bralavia.Domain.Dtos.QueryResult
{
}

namespace Bralavia.Domain.Exceptions.Base.Interfaces
{
}

namespace Bralavia.Domain.Extensions.Service
{
}

namespace Bralavia.Domain.Services.Application.BusinessLayer.Dtos
{
}

namespace Bralavia.Domain.Services.Application.CoreFramework
{
}

namespace Bralavia.Domain.Services.CurrencyDetailsTranslator
{
}

namespace Bralavia.Domain.Services.MultiCurrencyChip
{
}

namespace Bralavia.Domain.Services.MultiSiteMultiCurrency.Interfaces
{
}

namespace Bralavia.Domain.Extensions.Currency
{
}

namespace Bralavia.Domain.Enums.Accounts
{
}
