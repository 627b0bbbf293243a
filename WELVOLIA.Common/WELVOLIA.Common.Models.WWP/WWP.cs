namespace WELVOLIA.Common.Models.WWP
{
  // The namespace that a part of Promotion names in a using line; nothing of it is used yet.
}
