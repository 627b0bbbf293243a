// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
