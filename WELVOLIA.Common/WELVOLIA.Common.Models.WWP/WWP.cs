namespace WELVOLIA.Common.Models.WWP
{
  // The namespace that 006's promotion.6.cs names in a using line; nothing of it is used yet.
}
