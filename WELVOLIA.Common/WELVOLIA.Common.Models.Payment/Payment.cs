namespace WELVOLIA.Common.Models.Payment
{
  // The namespace that 006's Handpays.7.cs names in a using line; nothing of it is used yet.
}
