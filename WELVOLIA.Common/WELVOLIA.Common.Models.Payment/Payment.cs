namespace WELVOLIA.Common.Models.Payment
{
  // The namespace that a part of Handpays names in a using line; nothing of it is used yet.
}
