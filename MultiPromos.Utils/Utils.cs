namespace MultiPromos.Utils
{
  // The namespace that 006's LiveOperation.cs names in a using line; nothing of it is used yet.
}
