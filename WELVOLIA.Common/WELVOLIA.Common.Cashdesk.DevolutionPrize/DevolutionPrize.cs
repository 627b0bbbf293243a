namespace WELVOLIA.Common.Cashdesk.DevolutionPrize
{
  // The namespace that 006's Buckets.cs names in a using line; nothing of it is used yet.
}
