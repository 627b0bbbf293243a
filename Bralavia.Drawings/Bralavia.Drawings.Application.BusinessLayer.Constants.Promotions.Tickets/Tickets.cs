namespace Bralavia.Drawings.Application.BusinessLayer.Constants.Promotions.Tickets
{
  // The namespace that 006's SpendAccountFlagsFactory.cs names in a using line; nothing of it is used yet.
}
