/*
 * Builds a new voucher-module draw result from a cash-desk draw result, copying each field across
 * one to one and rebuilding the cash prize mode with its three tax entries as new objects. Only
 * the prize type is chosen rather than copied.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;

  /// <summary>
  /// Maps a cash-desk draw result into the voucher module's draw result shape.
  /// </summary>
  public class ResultMapper : MapperBase<Result, _Application.CashdeskDrawResult>
  {
    /// <summary>
    /// The result, its CashPrizeMode and each of Tax1 to Tax3 are read without null checks, so all
    /// of them must be set before mapping.
    /// </summary>
    protected override _Application.CashdeskDrawResult OnMap(Result result)
    {
      // PrizeType falls back to the Nothing constant when the prize category is absent. For
      // example, a result whose m_prize_category is null maps to PrizeType Nothing instead of
      // failing on m_prize_type.
      return new _Application.CashdeskDrawResult
      {
        UreTax3 = result.m_ure_tax3,
        UreTax2 = result.m_ure_tax2,
        UreTax1 = result.m_ure_tax1,
        UnrTax3 = result.m_unr_tax3,
        UnrTax2 = result.m_unr_tax2,
        UnrTax1 = result.m_unr_tax1,
        NrAwarded = result.m_nr_awarded,
        ReGross = result.m_re_gross,
        ReAwarded = result.m_re_awarded,
        IsWinner = result.m_is_winner,
        DrawId = result.m_draw_id,
        BetNumbers = result.m_bet_numbers,
        WinningCombination = result.m_winning_combination,
        DateDraw = result.m_date_draw,
        CashPrizeMode = new _Application.CashdeskDrawOutCashPrizeMode
        {
          NetPrize = result.CashPrizeMode.NetPrize,
          Tax1 = new _Application.TaxesTaxParameter
          {
            TaxAmount = result.CashPrizeMode.Tax1.TaxAmount,
            TaxEnabled = result.CashPrizeMode.Tax1.TaxEnabled,
            TaxName = result.CashPrizeMode.Tax1.TaxName
          },
          Tax2 = new _Application.TaxesTaxParameter
          {
            TaxAmount = result.CashPrizeMode.Tax2.TaxAmount,
            TaxEnabled = result.CashPrizeMode.Tax2.TaxEnabled,
            TaxName = result.CashPrizeMode.Tax2.TaxName
          },
          Tax3 = new _Application.TaxesTaxParameter
          {
            TaxAmount = result.CashPrizeMode.Tax3.TaxAmount,
            TaxEnabled = result.CashPrizeMode.Tax3.TaxEnabled,
            TaxName = result.CashPrizeMode.Tax3.TaxName
          }
        },
        IsCashPrize = result.IsCashPrize,
        PrizeType = result.m_prize_category != null ? result.m_prize_category.m_prize_type : Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Nothing,
        ParticipationAmount = result.m_participation_amount
      };
    }
  }
}
