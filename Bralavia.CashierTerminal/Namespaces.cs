// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
