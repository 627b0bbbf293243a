namespace Bralavia.Drawings.Application.Enums
{
  // FlagsRequirement: how the required flags of a draw are met (FlagRequireType): all of them, or any one.
  public enum FlagsRequirement
  {
    All = 0,
    Any = 1,
  } // FlagsRequirement
}
