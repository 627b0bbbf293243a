// Misc (part): the split concept amount a recharge moves from split A to split B, and the tax custody
// voucher mode of the recharge (005 Accounts.DB_Recharge and AmountInput call both).
using System;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public static partial class Misc
  {
    // The concept's share (split_concept.cashin_pct) of split A, rounded to cents; one percentage for cash
    // and chips, as DevolutionPrizeParts.ComputeTaxConcepts applies it; 0 when the splits can't be read.
    public static Currency CalculateSplitConcept(Currency SplitA, Boolean IsChipsSaleWithRecharge)
    {
      TYPE_SPLITS _splits;

      if (!Split.ReadSplitParameters(out _splits))
      {
        return 0;
      }

      return Math.Round((Decimal)SplitA * _splits.split_concept.cashin_pct / 100, 2, MidpointRounding.AwayFromZero);
    } // CalculateSplitConcept

    // How the recharge's tax custody is printed: 0 on its own voucher, else with the cash-in voucher only.
    public static Int32 GetTaxCustodyVoucher()
    {
      return GeneralParam.GetInt32("Cashier.TaxCustody", "Voucher.Mode", 0);
    } // GetTaxCustodyVoucher
  } // Misc
}
