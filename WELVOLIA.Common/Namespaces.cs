// The namespaces that files of the library name in a using line and that hold no type, so those
// directives resolve.

namespace WELVOLIA.Common.AccountsBusiness
{
}

namespace WELVOLIA.Common.CommonJackpotManager
{
}

namespace WELVOLIA.Common.Counters
{
}

namespace WELVOLIA.Common.DataAccess.Extentions
{
}

namespace WELVOLIA.Common.ExpendituresOrDeposits
{
}

namespace WELVOLIA.Common.ExpiredInactivity
{
}

namespace WELVOLIA.Common.FieldValidator.Enums
{
}

namespace WELVOLIA.Common.FieldValidator.Models
{
}

namespace WELVOLIA.Common.Filters.Interfaces
{
}

namespace WELVOLIA.Common.Model
{
}

namespace WELVOLIA.Common.Osc
{
}

namespace WELVOLIA.Common.Runners
{
}

namespace WELVOLIA.Common.BilletaValidadora
{
}

namespace WELVOLIA.Common.ChipsSaleRegister
{
}

namespace WELVOLIA.Common.Domain.Repository
{
}

namespace WELVOLIA.Common.ElectronicInvoicing.Services
{
}

namespace WELVOLIA.Common.GamingHall.GamificationStrategies
{
}

namespace WELVOLIA.Common.PSA.BusinessLogic
{
}

namespace WELVOLIA.Common.PSA.ExternalService
{
}

namespace WELVOLIA.Common.PSA.Services
{
}

namespace WELVOLIA.Common.PSA.Services.Requests
{
}

namespace WELVOLIA.Common.PlayerTracking
{
}

namespace WELVOLIA.Common.Pools
{
}

namespace WELVOLIA.Common.Schema
{
}

namespace WELVOLIA.Common.TITA.Device
{
}

namespace WELVOLIA.Common.TaxesReport
{
}

namespace WELVOLIA.Common.TelephonyBusinessLogic.Common.Dtos
{
}

namespace WELVOLIA.Common.Underage
{
}

namespace WELVOLIA.Common.Utilities.Controls
{
}

namespace WELVOLIA.Common.ValidationNumber
{
}
