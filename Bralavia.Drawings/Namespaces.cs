// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

// 006's draw factories (a using alias generalParamsDraws and a using line).
namespace Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws
{
}

// 006's SpendAccountFlagsFactory.cs.
namespace Bralavia.Drawings.Application.BusinessLayer.Constants.Promotions.Tickets
{
}

// 006's VoucherBuilderCashInFactory.cs.
namespace Bralavia.Drawings.Application.CashDeskDrawSettings
{
}
