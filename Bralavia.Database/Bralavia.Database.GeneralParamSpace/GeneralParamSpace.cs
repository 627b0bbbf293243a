namespace Bralavia.Database.GeneralParamSpace
{
  // The namespace that the IRS files name in a using line; GeneralParam itself stands in WELVOLIA.Common.
}
