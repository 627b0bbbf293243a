// The namespaces that first-commit files name in a using line and that hold no type (yet), so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Customers.Application.Builders.Customer
{
}

namespace Bralavia.Customers.Application.Builders.CustomerPinChange
{
}

namespace Bralavia.Customers.Application.Builders.IdScanner
{
}

namespace Bralavia.Customers.Application.BusinessLayer.CardValidation.Dtos
{
}

namespace Bralavia.Customers.Application.Common.Dto
{
}

namespace Bralavia.Customers.Application.DataAccessLayer.CustomerAccounts
{
}

namespace Bralavia.Customers.Application.DataAccessLayer.Customers
{
}

namespace Bralavia.Customers.Application.Draw_recharge
{
}

namespace Bralavia.Customers.Application.Dtos
{
}

namespace Bralavia.Customers.Application.Extensions
{
}

namespace Bralavia.Customers.Application.Interfaces
{
}

namespace Bralavia.Customers.Application.LoyaltyProgram
{
}

namespace Bralavia.Customers.Application.Models
{
}

namespace Bralavia.Customers.Application.PaymentOrder.Dtos
{
}

namespace Bralavia.Customers.Application.PaymentOrder.Exceptions
{
}
