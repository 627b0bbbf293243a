// Namespaces of the voucher library that the code names in using directives but from which it
// takes no type (each type it does take stands in its own file). Declared here so the using
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.CommonExtended.Voucher.Application.Extensions
{
}

namespace Bralavia.Vouchers.Application.Accounts
{
}

namespace Bralavia.Vouchers.Application.AutoPrint.Entities
{
}

namespace Bralavia.Vouchers.Application.AutoPrint.Entities.CashierSessions
{
}

namespace Bralavia.Vouchers.Application.BusinessLayer.VoucherCard.VoucherCardDraw.Dtos
{
}

namespace Bralavia.Vouchers.Application.BusinessLayer.VoucherGenerator
{
}

namespace Bralavia.Vouchers.Application.BusinessLayers.VoucherGeneration.Dtos
{
}

namespace Bralavia.Vouchers.Application.BusinessLogics
{
}

namespace Bralavia.Vouchers.Application.BusinessLogics.Command
{
}

namespace Bralavia.Vouchers.Application.Common.Builders
{
}

namespace Bralavia.Vouchers.Application.Common.Extensions
{
}

namespace Bralavia.Vouchers.Application.Common.Interfaces
{
}

namespace Bralavia.Vouchers.Application.Common.Methods.Values
{
}

namespace Bralavia.Vouchers.Application.Common.Models.Shared.Models
{
}

namespace Bralavia.Vouchers.Application.CommonExtended.VouchersFactories.Identity.Currency
{
}

namespace Bralavia.Vouchers.Application.Controllers
{
}

namespace Bralavia.Vouchers.Application.Controllers.Interfaces
{
}

namespace Bralavia.Vouchers.Application.Data.Managers
{
}

namespace Bralavia.Vouchers.Application.Dtos
{
}

namespace Bralavia.Vouchers.Application.Entities
{
}

namespace Bralavia.Vouchers.Application.Enums.CommonDefinitions
{
}

namespace Bralavia.Vouchers.Application.Extensions
{
}

namespace Bralavia.Vouchers.Application.GamingTablesTournament.Classes
{
}

namespace Bralavia.Vouchers.Application.Interfaces
{
}

namespace Bralavia.Vouchers.Application.Interfaces.GamingTablesTournament
{
}

namespace Bralavia.Vouchers.Application.Models
{
}

namespace Bralavia.Vouchers.Application.Services
{
}

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.CashierVoucher
{
}

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Formatters
{
}

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Managers
{
}

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.VouchersParams
{
}

namespace Bralavia.Vouchers.Application.VoucherExtensions
{
}

namespace Bralavia.Vouchers.Common.BusinessLogic.Entities
{
}

namespace Bralavia.Vouchers.Domain
{
}

namespace Bralavia.Vouchers.Domain.BusinessLogic.Enums
{
}

namespace Bralavia.Vouchers.Models.Service.Dtos
{
}
