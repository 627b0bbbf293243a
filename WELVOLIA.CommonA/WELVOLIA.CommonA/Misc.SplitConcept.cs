// Misc (part): the split concept amount a recharge moves from split A to split B, and the tax custody
// voucher mode of the recharge (Accounts.DB_Recharge and AmountInput call both).
using System;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public static partial class Misc
  {
    // The concept's share of split A, rounded to cents: its chips sale percentage for a chips sale with
    // recharge, its cash-in percentage else (as ApplySplitConcept tells them apart); 0 when the splits can't be read.
    public static Currency CalculateSplitConcept(Currency SplitA, Boolean IsChipsSaleWithRecharge)
    {
      Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<Bralavia.Taxes.Application.BusinessLayer.Split.Dtos.TypeSplitsDto> _response;
      Decimal _pct;

      _response = new Bralavia.Taxes.Application.BusinessLayer.Split.SplitBusinessLogic(Bralavia.Logger.Log.GetLogger()).ReadSplitParameters();
      if (_response == null || !_response.Success)
      {
        return 0;
      }

      _pct = IsChipsSaleWithRecharge ? _response.DataOut.SplitConcept.ChipsSalePct : _response.DataOut.SplitConcept.CashinPct;

      return Math.Round((Decimal)SplitA * _pct / 100, 2, MidpointRounding.AwayFromZero);
    } // CalculateSplitConcept

    // How the recharge's tax custody is printed: 0 on its own voucher, else with the cash-in voucher only.
    public static Int32 GetTaxCustodyVoucher()
    {
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Voucher.Mode", 0);
    } // GetTaxCustodyVoucher
  } // Misc
}
