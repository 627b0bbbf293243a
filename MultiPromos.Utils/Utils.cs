namespace MultiPromos.Utils
{
  // The namespace that LiveOperation.cs names in a using line; nothing of it is used yet.
}
