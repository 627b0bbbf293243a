/*
 * Simulates a coupon draw. The numbers 1 to num_numbers are shuffled by a generator seeded with
 * the draw id, and the first num_winning_numbers positions of that order act as the winning set. A
 * coupon of num_selected_numbers distinct numbers is then built, with a chosen count taken from
 * that set and the rest from later positions. Test drives NewDraw over a range of draw ids with
 * one fixed parameter set.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class PrizeCouponDraw
  {

    #region TEST
    public class PrizeCouponDrawParameters
    {
      internal int num_losers;
      internal int num_draws;
      internal int num_numbers;
      internal int num_selected_numbers;
      internal int num_winning_numbers;
      internal int num_hits_to_win;
      internal int num_drawn_numbers;
    }

    public static void Test()
    {
      PrizeCouponDrawParameters _param;

      _param = new PrizeCouponDrawParameters();
      _param.num_losers = 1;
      _param.num_draws = 10000;
      _param.num_numbers = 20;
      _param.num_drawn_numbers = 20;
      _param.num_winning_numbers = 10;
      _param.num_selected_numbers = 4;
      _param.num_hits_to_win = 4;

      // With num_draws at 10000, this runs 20000 draws, with ids 1 to 20000.
      for (Int64 _draw_index = 1; _draw_index <= (_param.num_draws * 2); _draw_index++)
      {
        NewDraw(_draw_index, _param);
      }
    }

    public static PrizeCouponDraw NewDraw(Int64 DrawId, PrizeCouponDrawParameters Param)
    {
      Random _rdn;
      Boolean _losers_cycle;
      List<Int32> _sel_numbers;
      List<Int32> _all_numbers;
      List<Int32> _all_numbers_aux;
      Int32 _idx;
      Int32 _num;
      Int32 _hits_to_win;

      // Seeding with the draw id makes each draw reproducible: the same id and parameters give the
      // same shuffle and the same coupon.
      _rdn = new Random((Int32)DrawId);

      // A draw is a losers cycle with odds of num_losers in num_draws; with the test values that
      // is 1 in 10000.
      _losers_cycle = (_rdn.Next(0, Param.num_draws) < Param.num_losers);

      _sel_numbers = new List<int>();
      _all_numbers = new List<int>();
      _all_numbers_aux = new List<int>();

      // Add all numbers
      for (_num = 1; _num <= Param.num_numbers; _num++)
      {
        _all_numbers_aux.Add(_num);
      }

      // Shuffle the array in a random way
      while (_all_numbers_aux.Count > 0)
      {
        _idx = _rdn.Next(0, _all_numbers_aux.Count);
        _num = _all_numbers_aux[_idx];
        _all_numbers_aux.Remove(_num);
        _all_numbers.Add(_num);
      }

      // Set the winning numbers to select
      if (_losers_cycle)
      {
        if (Param.num_hits_to_win > 1)
        {
          // The upper bound of Next is exclusive, so with num_hits_to_win at 4 a losing draw gets
          // 0 to 2 winning numbers.
          _hits_to_win = _rdn.Next(0, Param.num_hits_to_win - 1);
        }
        else
        {
          _hits_to_win = 0;
        }
      }
      else
      {
        _hits_to_win = Param.num_hits_to_win;
      }

      while (_sel_numbers.Count < _hits_to_win)
      {
        _idx = _rdn.Next(0, Param.num_winning_numbers);
        _num = _all_numbers[_idx];

        // Add it if it's not added yet
        if (!_sel_numbers.Contains(_num))
        {
          _sel_numbers.Add(_num);
        }
      }

      while (_sel_numbers.Count < Param.num_selected_numbers)
      {
        _idx = _rdn.Next(Param.num_winning_numbers + 1, Param.num_numbers);
        _num = _all_numbers[_idx];

        // Add it if it's not added yet
        if (!_sel_numbers.Contains(_num))
        {
          _sel_numbers.Add(_num);
        }
      }

      // Trims the shuffled order to num_drawn_numbers; with the test values both are 20, so
      // nothing is removed.
      while (_all_numbers.Count > Param.num_drawn_numbers)
      {
        _all_numbers.Remove(_all_numbers[_all_numbers.Count - 1]);
      }

      _sel_numbers.Sort();

      return null;
    } // NewDraw
    #endregion

  }
}
