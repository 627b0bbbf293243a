// Split: the cashier's split of its amounts between company A and company B, as TYPE_SPLITS.
using System;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Taxes.Application.BusinessLayer.Split;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;

namespace WELVOLIA.Common
{
  public static class Split
  {
    /// <summary>
    /// Reads the split parameters (general params "Cashier" "Split.*") through SplitBusinessLogic.
    /// False, with empty splits, when they can't be read.
    /// </summary>
    public static Boolean ReadSplitParameters(out TYPE_SPLITS Splits)
    {
      ResponseDto<TypeSplitsDto> _response;

      Splits = new TYPE_SPLITS();

      _response = new SplitBusinessLogic(Bralavia.Logger.Log.GetLogger()).ReadSplitParameters();
      if (_response == null || !_response.Success)
      {
        return false;
      }

      Splits = _response.DataOut;

      return true;
    } // ReadSplitParameters
  } // Split
}
