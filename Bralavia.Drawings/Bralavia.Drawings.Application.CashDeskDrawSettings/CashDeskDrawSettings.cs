namespace Bralavia.Drawings.Application.CashDeskDrawSettings
{
  // The namespace that 006's VoucherBuilderCashInFactory.cs names in a using line; nothing of it is used yet.
}
