/*
 * Defines the types for a cash desk draw: prize categories, the result of a draw, and a cash prize
 * breakdown. A SinglePrizeCategory can be built from either a draw prize type or a promotional
 * credit type, and a switch fills in the other. Copy clones a category and gives it a position,
 * and CompareTo uses that position alone to order categories. Result holds the bet and winning
 * numbers, the winner flag, the chosen category and its cash amounts. Its constructor creates an
 * OutCashPrizeMode, which in turn creates its three tax parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WELVOLIA.Common.Utilities;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
#region CashDeskDraw

  /// <summary>
  /// Categories are ordered by m_position only, so two categories with different prizes but the
  /// same position compare as equal.
  /// </summary>
  public class SinglePrizeCategory : IComparable<SinglePrizeCategory>
  {
    public Currency m_fixed;
    public Decimal m_percent;
    public Decimal m_percent_probability;
    public Int32 m_prize_id;
    public ACCOUNT_PROMO_CREDIT_TYPE m_credit_type;
    public Bralavia.Constants.Legacy.CashDeskDraw.PrizeType m_prize_type;
    public Int32 m_position;
    public Boolean m_is_winner_type;

    public SinglePrizeCategory(Currency Fixed, Decimal Percent, Decimal PercentageProbability, Int32 PrizeId, Bralavia.Constants.Legacy.CashDeskDraw.PrizeType PrizeType, Boolean IsWinnerType)
    {
      m_fixed = Fixed;
      m_percent = Percent;
      m_percent_probability = PercentageProbability;
      m_prize_id = PrizeId;
      m_prize_type = PrizeType;
      m_is_winner_type = IsWinnerType;

      // The credit type is derived from the prize type, so NoPrize or any unlisted prize type
      // gives NONE.
      m_credit_type = GetPromoCreditTypeByPrizeType(PrizeType);
    }

    public SinglePrizeCategory(Currency Fixed, Decimal Percent, Decimal PercentageProbability, Int32 PrizeId, ACCOUNT_PROMO_CREDIT_TYPE PromoPrizeType, Boolean IsWinnerType)
    {
      m_fixed = Fixed;
      m_percent = Percent;
      m_percent_probability = PercentageProbability;
      m_prize_id = PrizeId;
      // The mappings are not one-to-one, so the given credit type is stored as is on the line
      // below rather than derived again from the prize type. For example,
      // WINNER_PARTICIPATING_CASH gives Cash_Winner, which maps back to WINNER_RE_CASH.
      m_prize_type = GetPrizeTypeByPromoCreditType(PromoPrizeType);
      m_is_winner_type = IsWinnerType;
      m_credit_type = PromoPrizeType;
    }

    /// <summary>
    /// Copies the list's references in index order into a new array of the same length; an empty
    /// list gives an empty array.
    /// </summary>
    internal static SinglePrizeCategory[] ToArray(IList<SinglePrizeCategory> prizes)
    {
      SinglePrizeCategory[] array;
      Int32 idx;

      array = new SinglePrizeCategory[prizes.Count];

      for (idx = 0; idx < array.Length; idx++)
      {
        array[idx] = prizes[idx];
      }

      return array;
    }

    // Copy
    //
    //  PARAMS:
    //      - INPUT: 
    //          position  
    //      - OUTPUT :
    //
    // RETURNS: SinglePrizeCategory
    //
    internal SinglePrizeCategory Copy(Int32 position)
    {
      SinglePrizeCategory _copy;

      // The prize type is passed on and the credit type is then taken over as is, so a category
      // built from WINNER_PARTICIPATING_CASH or NOT_WINNER_NR1_CASH_TAX_1 keeps that credit type.
      _copy = new SinglePrizeCategory(m_fixed, m_percent, m_percent_probability, m_prize_id, m_prize_type, m_is_winner_type);
      _copy.m_credit_type = m_credit_type;
      // Neither constructor sets m_position, so it is 0 until set here; position is the only field
      // in which the copy differs.
      _copy.m_position = position;

      return _copy;
    }

    /// <summary>
    /// PrizeType maps to credit type one-to-one for each listed case, and every other value falls
    /// to NONE.
    /// </summary>
    internal ACCOUNT_PROMO_CREDIT_TYPE GetPromoCreditTypeByPrizeType(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType Type)
    {
      switch (Type)
      {
        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Coin:
          return ACCOUNT_PROMO_CREDIT_TYPE.POINT;

        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_NotWinner:
          return ACCOUNT_PROMO_CREDIT_TYPE.NOT_WINNER_NR1_CASH;

        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_Winner:
          return ACCOUNT_PROMO_CREDIT_TYPE.WINNER_RE_CASH;

        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NR2:
          return ACCOUNT_PROMO_CREDIT_TYPE.NOT_WINNER_NR2_CASH;

        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.RE2:
          return ACCOUNT_PROMO_CREDIT_TYPE.WINNER_RE_CASH_TAX_2;

        case Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NoPrize:
        default:
          return ACCOUNT_PROMO_CREDIT_TYPE.NONE;
      }
    }

    /// <summary>
    /// Two credit types fold into Cash_Winner and two into NR2. A round trip such as
    /// NOT_WINNER_NR1_CASH_TAX_1 to NR2 and back therefore yields NOT_WINNER_NR2_CASH.
    /// </summary>
    internal Bralavia.Constants.Legacy.CashDeskDraw.PrizeType GetPrizeTypeByPromoCreditType(ACCOUNT_PROMO_CREDIT_TYPE Type)
    {
      switch (Type)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Coin;

        case ACCOUNT_PROMO_CREDIT_TYPE.WINNER_RE_CASH:
        case ACCOUNT_PROMO_CREDIT_TYPE.WINNER_PARTICIPATING_CASH:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_Winner;

        case ACCOUNT_PROMO_CREDIT_TYPE.NOT_WINNER_NR1_CASH:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_NotWinner;

        case ACCOUNT_PROMO_CREDIT_TYPE.NOT_WINNER_NR2_CASH:
        case ACCOUNT_PROMO_CREDIT_TYPE.NOT_WINNER_NR1_CASH_TAX_1:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NR2;

        case ACCOUNT_PROMO_CREDIT_TYPE.WINNER_RE_CASH_TAX_2:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.RE2;

        case ACCOUNT_PROMO_CREDIT_TYPE.NONE:
        default:
          return Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NoPrize;

      }

    }

    #region IComparable<SinglePrizeCategory> Members


    public Int32 CompareTo(SinglePrizeCategory other)
    {
      // A null category sorts before any non-null one.
      if (other == null) return 1;
      if (this.m_position < other.m_position)
      {
        return -1;
      }
      else if (this.m_position == other.m_position)
      {
        return 0;
      }
      else
      {
        return 1;
      }
    }

    #endregion
  }


  public class Result
  {
    public DateTime m_date_draw;
    public List<Int32> m_winning_combination;
    public List<Int32> m_bet_numbers;
    public Int64 m_draw_id;

    public Boolean m_is_winner;
    public SinglePrizeCategory m_prize_category;
    public OutCashPrizeMode CashPrizeMode { get; set; }

    /// <summary>
    /// Award, gross and per-tax amounts for both cash kinds start at zero and are only filled in by
    /// callers.
    /// </summary>
    public Currency m_re_awarded = 0;
    public Currency m_re_gross = 0;
    public Currency m_nr_awarded = 0;
    public Currency m_nr_gross = 0;
    public Currency m_unr_tax1 = 0;
    public Currency m_unr_tax2 = 0;
    public Currency m_unr_tax3 = 0;
    public Currency m_ure_tax1 = 0;
    public Currency m_ure_tax2 = 0;
    public Currency m_ure_tax3 = 0;

    public Decimal m_participation_amount;

    public Boolean IsCashPrize;

    public Result()
    {
      // Creates the breakdown so CashPrizeMode, and its Tax1 to Tax3, can be read as soon as the
      // Result exists.
      this.CashPrizeMode = new OutCashPrizeMode();
    }

    /// <summary>
    /// Pads each number to at least two digits and joins them with dashes, then trims the trailing
    /// dash. For example, [3, 17, 42] gives "03-17-42", 123 stays "123", and an empty list gives
    /// "". A null list throws.
    /// </summary>
    public String FormatNumbers(List<Int32> List)
    {
      String _result = "";
      foreach (Int32 _x in List)
      {
        _result += _x.ToString("00") + "-";
      }
      _result = _result.TrimEnd('-');

      return _result;
    }

    public String FormatWinningCombination()
    {
      // m_winning_combination has no initializer, so it must be assigned before this is called;
      // the same holds for m_bet_numbers in FormatBetNumbers.
      return FormatNumbers(this.m_winning_combination);
    }

    public String FormatBetNumbers()
    {
      return FormatNumbers(this.m_bet_numbers);
    }

  }

  public class OutCashPrizeMode
  {
    public Decimal GrossPrize;
    public Decimal NetPrize;
    public TaxParameter Tax1;
    public TaxParameter Tax2;
    public TaxParameter Tax3;
    public Decimal ServiceCharge;
    public Decimal Awarded;
    public Boolean Winner;

    /// <summary>
    /// Only the three tax parameters are created; the decimal amounts stay zero and Winner stays
    /// false until set.
    /// </summary>
    public OutCashPrizeMode()
    {
      Tax1 = new TaxParameter();
      Tax2 = new TaxParameter();
      Tax3 = new TaxParameter();
    }
  }

#endregion

}
