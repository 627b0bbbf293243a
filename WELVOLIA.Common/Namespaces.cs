// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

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
