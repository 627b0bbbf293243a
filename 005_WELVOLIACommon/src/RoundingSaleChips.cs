using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
namespace WELVOLIA.Common
{
  /// <summary>
  /// Make calculations about rounding sale chips
  /// </summary>
  public class RoundingSaleChips
  {
    public enum GT_CALCULATE_ROUNDED_AMOUNT_RESULT
    {
      /// <summary>
      /// Value by defect
      /// </summary>
      UNDEFINED = 0,

      /// <summary>
      /// All Tests are completed exitosamente
      /// </summary>
      OK = 1,

      /// <summary>
      /// Amount less than minimum denomination
      /// </summary>
      AMOUNT_LESS_THAN_MINIMUM_DENOMINATION = 2,

      /// <summary>
      /// Rounding not enabled
      /// </summary>
      ROUND_NOT_APPLIED = 3,
    }

    private Currency m_input_amount_minus_taxes;
    private Currency m_rounded_amount;
    private Currency m_remaining_amount;
    private Currency m_minimium_denomination;
    private GT_CALCULATE_ROUNDED_AMOUNT_RESULT m_calculate_result;

    /// <summary>
    /// Amount
    /// </summary>
    public Currency InputAmountMinusTaxes
    {
      get { return this.m_input_amount_minus_taxes; }
      set { this.m_input_amount_minus_taxes = value; }
    }

    /// <summary>
    /// Amount rounded base in minimum denomination
    /// </summary>
    public Currency RoundedAmount
    {
      get { return this.m_rounded_amount; }
      set { this.m_rounded_amount = value; }
    }

    /// <summary>
    /// Difference amount input with rounded amount
    /// </summary>
    public Currency RemainingAmount
    {
      get { return this.m_remaining_amount; }
      set { this.m_remaining_amount = value; }
    }

    /// <summary>
    /// Minimum denomination Accepted
    /// </summary>
    public Currency MinimiumDenomination
    {
      get { return this.m_minimium_denomination; }
      set { this.m_minimium_denomination = value; }
    }

    /// <summary>
    /// CalculateResult
    /// </summary>
    public GT_CALCULATE_ROUNDED_AMOUNT_RESULT CalculateResult
    {
      get { return this.m_calculate_result; }
      set { this.m_calculate_result = value; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="AmountMinusTaxes"></param>
    /// <param name="CouldCalculateRounded"></param>
    public RoundingSaleChips(Decimal AmountMinusTaxes, Boolean CouldCalculateRounded)
    {
      InputAmountMinusTaxes = AmountMinusTaxes;
      RoundedAmount = AmountMinusTaxes;
      RemainingAmount = 0;
      MinimiumDenomination = 0;
      CalculateResult = GT_CALCULATE_ROUNDED_AMOUNT_RESULT.UNDEFINED;

      if (CouldCalculateRounded)
      {
        this.GetRoundingSaleChipsValue();
      }
      else
      {
        this.CalculateResult = GT_CALCULATE_ROUNDED_AMOUNT_RESULT.ROUND_NOT_APPLIED;
      }
    }

    /// <summary>
    /// GetRoundingSaleChipsValue
    /// </summary>
    /// <returns></returns>
    private GT_CALCULATE_ROUNDED_AMOUNT_RESULT GetRoundingSaleChipsValue()
    {
      try
      {
        if (GamingTableBusinessLogic.IsEnableRoundingSaleChips())
        {
          // The constructor sets the denomination to 0, so in practice the configured default is
          // always used.
          if (this.MinimiumDenomination <= 0)
          {
            this.MinimiumDenomination = GamingTableBusinessLogic.GetDefaultMinimumDenominationForRoundingSaleChips();
          }

          // test value less than minimum denomination
          if (this.MinimiumDenomination > this.InputAmountMinusTaxes)
          {
            this.CalculateResult = GT_CALCULATE_ROUNDED_AMOUNT_RESULT.AMOUNT_LESS_THAN_MINIMUM_DENOMINATION;
            this.RoundedAmount = 0;
            this.RemainingAmount = this.InputAmountMinusTaxes;

            return this.CalculateResult;
          }

          // Guards the modulo against division by zero, in case the configured default is 0.
          if (this.MinimiumDenomination != 0)
          {
            // Example: 1,250 with a denomination of 100 leaves 50, so the rounded amount is 1,200.
            this.RemainingAmount = this.InputAmountMinusTaxes % this.MinimiumDenomination;
          }
          else
          {
            this.RemainingAmount = 0;
          }
          this.RoundedAmount = this.InputAmountMinusTaxes - this.RemainingAmount;
          this.CalculateResult = GT_CALCULATE_ROUNDED_AMOUNT_RESULT.OK;

          return this.CalculateResult;
        }

        // if is not enabled configuration value, minimun denomination get (0.01)
        this.MinimiumDenomination = (Currency)0.01m;
        this.RemainingAmount = 0;
        this.RoundedAmount = this.InputAmountMinusTaxes;
        this.CalculateResult = GT_CALCULATE_ROUNDED_AMOUNT_RESULT.OK;

        return this.CalculateResult;
      }
      catch
      {
        return this.CalculateResult;
      }
    }
  }
}
