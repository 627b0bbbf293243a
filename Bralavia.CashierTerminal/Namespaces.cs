// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.CashierTerminal.Application.Common
{
}

namespace Bralavia.CashierTerminal.Application.Controllers.Request
{
}

namespace Bralavia.CashierTerminal.Application.Dtos.MgmTransactions
{
}

namespace Bralavia.CashierTerminal.Application.Helpers
{
}

namespace Bralavia.CashierTerminal.Application.Interfaces
{
}

namespace Bralavia.CashierTerminal.Application.InternalServices
{
}

namespace Bralavia.CashierTerminal.Application.Services
{
}

namespace Bralavia.CashierTerminal.Application.Types
{
}
