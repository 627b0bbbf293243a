// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

// Named by the draw factories (a using alias generalParamsDraws and a using line).
namespace Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws
{
}

// Named by SpendAccountFlagsFactory.cs.
namespace Bralavia.Drawings.Application.BusinessLayer.Constants.Promotions.Tickets
{
}

// Named by VoucherBuilderCashInFactory.cs.
namespace Bralavia.Drawings.Application.CashDeskDrawSettings
{
}
