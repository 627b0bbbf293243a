namespace Bralavia.Drawings.Application.BusinessLayer.Enums
{
  // FlagPurposeType: what a drawing flag row is for (DRAWING_FLAGS.DF_FLAG_PURPOSE_TYPE): 0 filters the
  // accounts that can take part (required, excluded and spent flags), 1 is given to the account.
  public enum FlagPurposeType
  {
    Filter = 0,
    Assign = 1,
  } // FlagPurposeType
}
