/*
 * A draw result carries the draw's date and id, the winning combination and bet numbers, a winner
 * flag, the matched prize category, and the redeemable, non-redeemable and tax amounts. It also
 * holds an OutCashPrizeMode that groups gross, net, awarded and service-charge values with three
 * tax parameters. Both constructors allocate their nested objects, so CashPrizeMode and Tax1 to
 * Tax3 are non-null on creation, while the number lists stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
    public class Result
    {
        public DateTime m_date_draw;
        public List<Int32> m_winning_combination;
        public List<Int32> m_bet_numbers;

        public Int64 m_draw_id;
        public Boolean m_is_winner;

        public SinglePrizeCategory m_prize_category;

        public OutCashPrizeMode CashPrizeMode { get; set; }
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
            CashPrizeMode = new OutCashPrizeMode();
        }

        /// <summary>
        /// Pads each number to at least two digits and joins them with dashes, so 3, 17 and 42 give
        /// "03-17-42"; an empty list gives an empty string.
        /// </summary>
        public String FormatNumbers(List<Int32> List) 
        {
          string TmpPlayed;
          TmpPlayed = "";
          foreach (Int32 Num in List) 
          {
            TmpPlayed += Num.ToString("00") + "-";
          }
          TmpPlayed = TmpPlayed.TrimEnd('-');

          return TmpPlayed;
        } 
        public String FormatWinningCombination()
        {
          return FormatNumbers(m_winning_combination);
        }

        public String FormatBetNumbers() 
        {
          return FormatNumbers(m_bet_numbers);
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

        public OutCashPrizeMode()
        {
            Tax1 = new TaxParameter();
            Tax2 = new TaxParameter();
            Tax3 = new TaxParameter();
        }
    }
}
