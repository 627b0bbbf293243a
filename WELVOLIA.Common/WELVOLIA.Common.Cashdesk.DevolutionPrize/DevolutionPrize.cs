namespace WELVOLIA.Common.Cashdesk.DevolutionPrize
{
  // The namespace that Buckets.cs names in a using line; nothing of it is used yet.
}
