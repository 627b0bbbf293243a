/*
 * Tracks, per draw and awarded day, counts of numbers awarded, pending printing, pending at the
 * POS and printed, and combines those counts across lists. DrawNumbers holds one draw-and-day
 * record. Its constructors and Update overloads chain downward: the eight-argument form clamps
 * negatives, then delegates to the seven- and six-argument forms. DrawNumberList looks up records
 * by draw id (and optionally by awarded day), inserts or refreshes them, and sums counters across
 * the list. Through GroupByDraw it merges records of the same draw into fresh copies using
 * SumValues. NumbersPerDay is a separate holder of per-day played, spent and awarded amounts,
 * which start at zero.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// One draw-and-awarded-day record. No constructor or Update sets PosPendingPast, PosPendingToday
  /// or TotalPrintedNumbers, so they stay 0 until assigned through their setters. The Cashier
  /// properties are likewise independent of every counter.
  /// </summary>
  public class DrawNumbers
  {
    private DrawTicket m_draw;
    private DateTime m_awarded_day;
    private Int64 m_pending_numbers;              // Numbers awarded, but not printed
    private Int64 m_real_pending_numbers;         // Numbers awarded, but not printed & not counting the discounted ones.
    private Int64 m_total_numbers;                // Total numbers awarded for this draw and played date.
    private Int64 m_total_numbers_per_points;
    private Int64 m_auto_print_pending_numbers;   // Auto printing pending numbers
    /// <summary>
    /// Unlike the other counters, this is stored without clamping, so it can hold a negative value.
    /// </summary>
    private Int64 m_pos_pending_numbers;
    private Int64 m_pos_pending_past;             // Numbers awarded from a previous day the draw was played in POS Pending Numbers table
    /// <summary>
    /// Counterpart of m_pos_pending_past; it is assigned only through PosPendingToday and
    /// accumulated by SumValues.
    /// </summary>
    private Int64 m_pos_pending_today;

    private Int64 m_total_printed_numbers;        // Total printed numbers

    /// <summary>
    /// Forwards with AutoPrintPendingNumbers 0 and ends in the seven-argument Update, which does
    /// not clamp, so negative inputs are stored as given.
    /// </summary>
    public DrawNumbers (DrawTicket Draw,
                        DateTime   AwardedDay,
                        Int64      PendingNumbers,
                        Int64      RealPendingNumbers,
                        Int64      TotalAwardedNumbers,
                        Int64      TotalNumbersPerPoints)
      : this(Draw,
             AwardedDay,
             PendingNumbers,
             RealPendingNumbers,
             TotalAwardedNumbers,
             TotalNumbersPerPoints, 0)
    {
    }

    /// <summary>
    /// Goes through the non-clamping seven-argument Update, so the POS and printed counters keep
    /// their default 0.
    /// </summary>
    public DrawNumbers (DrawTicket Draw,
                        DateTime   AwardedDay,
                        Int64      PendingNumbers,
                        Int64      RealPendingNumbers,
                        Int64      TotalAwardedNumbers,
                        Int64      TotalNumbersPerPoints, 
                        Int64      AutoPrintPendingNumbers)
    {
      this.Update (Draw,
                   AwardedDay,
                   PendingNumbers,
                   RealPendingNumbers,
                   TotalAwardedNumbers,
                   TotalNumbersPerPoints, 
                   AutoPrintPendingNumbers);
    }

    /// <summary>
    /// The only constructor that clamps negative counts to 0, because it uses the eight-argument
    /// Update; PosPending is the exception. GroupByDraw copies records through this constructor.
    /// </summary>
    public DrawNumbers(DrawTicket Draw,
                        DateTime AwardedDay,
                        Int64 PendingNumbers,
                        Int64 RealPendingNumbers,
                        Int64 TotalAwardedNumbers,
                        Int64 TotalNumbersPerPoints,
                        Int64 AutoPrintPendingNumbers,
                        Int64 PosPending)
    {
      this.Update(Draw,
                   AwardedDay,
                   PendingNumbers,
                   RealPendingNumbers,
                   TotalAwardedNumbers,
                   TotalNumbersPerPoints,
                   AutoPrintPendingNumbers,
                   PosPending);
    }

    /// <summary>
    /// Overwrites the six base fields only. Auto-print, POS and printed counters keep their
    /// previous values, so they survive when DrawNumberList.Update refreshes an existing record.
    /// </summary>
    public void Update (DrawTicket Draw,
                        DateTime   AwardedDay,
                        Int64      PendingNumbers,
                        Int64      RealPendingNumbers,
                        Int64      TotalAwardedNumbers,
                        Int64      TotalNumbersPerPoints)
       
    {
      m_draw = Draw;
      m_awarded_day = AwardedDay;
      m_pending_numbers = PendingNumbers;
      m_real_pending_numbers = RealPendingNumbers;
      m_total_numbers = TotalAwardedNumbers;
      m_total_numbers_per_points = TotalNumbersPerPoints;
    }
    /// <summary>
    /// Base fields first, then the auto-print count; nothing is clamped on this path.
    /// </summary>
    public void Update (DrawTicket Draw,
                        DateTime   AwardedDay,
                        Int64      PendingNumbers,
                        Int64      RealPendingNumbers,
                        Int64      TotalAwardedNumbers,
                        Int64      TotalNumbersPerPoints, 
                        Int64      AutoPrintPendingNumbers)
    {
      this.Update(Draw,
                  AwardedDay,
                  PendingNumbers,
                  RealPendingNumbers,
                  TotalAwardedNumbers,
                  TotalNumbersPerPoints);
      m_auto_print_pending_numbers = AutoPrintPendingNumbers;
    }

    /// <summary>
    /// Update the values of numbers
    /// </summary>
    public void Update(DrawTicket Draw,
                        DateTime AwardedDay,
                        Int64 PendingNumbers,
                        Int64 RealPendingNumbers,
                        Int64 TotalAwardedNumbers,
                        Int64 TotalNumbersPerPoints,
                        Int64 AutoPrintPendingNumbers,
                        Int64 PosPending)
    {
      // Clamp each awarded or pending count to 0 before storing; for example, PendingNumbers -3 is
      // stored as 0. PosPending is not clamped.
      if (PendingNumbers < 0)
      {
        PendingNumbers = 0;
      }
      if (RealPendingNumbers < 0)
      {
        RealPendingNumbers = 0;
      }
      if (TotalAwardedNumbers < 0)
      {
        TotalAwardedNumbers = 0;
      }
      if (TotalNumbersPerPoints < 0)
      {
        TotalNumbersPerPoints = 0;
      }
      if (AutoPrintPendingNumbers < 0)
      {
        AutoPrintPendingNumbers = 0;
      }

      this.Update(Draw,
                   AwardedDay,
                   PendingNumbers,
                   RealPendingNumbers,
                   TotalAwardedNumbers,
                   TotalNumbersPerPoints,
                   AutoPrintPendingNumbers); 

      m_auto_print_pending_numbers = AutoPrintPendingNumbers;
      // Stored as given, including negative values.
      m_pos_pending_numbers = PosPending;
    }

    /// <summary>
    /// Sum the values of a receive number class to this one
    /// </summary>
    public void SumValues(DrawNumbers DrawNumber)
    {
      // Adds every counter, including those set only through properties, with no clamping; for
      // example, pending 2 plus 3 gives 5. Draw, AwardedDay and the Cashier properties are left
      // alone, so the receiver keeps its own draw and day.
      m_pending_numbers           += DrawNumber.PendingNumbers;
      m_real_pending_numbers      += DrawNumber.RealPendingNumbers;
      m_total_numbers             += DrawNumber.TotalAwardedNumbers;
      m_total_numbers_per_points  += DrawNumber.TotalNumbersPerPoints;
      m_auto_print_pending_numbers += DrawNumber.AutoPrintPendingNumbers;
      m_pos_pending_numbers       += DrawNumber.PosPendingNumbers;
      m_pos_pending_past          += DrawNumber.PosPendingPast;
      m_pos_pending_today         += DrawNumber.PosPendingToday;
      m_total_printed_numbers     += DrawNumber.TotalPrintedNumbers;
    }

    /// <summary>
    /// GroupByDraw uses this to swap in the draw of a record awarded on the current opening day.
    /// </summary>
    public void UpdateDraw(DrawTicket Draw)
    {
      this.m_draw = Draw;
    }
    
    public DrawTicket Draw
    {
      get
      {
        return m_draw;
      }
    }

    public DateTime AwardedDay
    {
      get
      {
        return m_awarded_day;
      }
    }

    public Int64 PendingNumbers
    {
      get
      {
        return m_pending_numbers;
      }
    }

    public Int64 RealPendingNumbers
    {
      get
      {
        return m_real_pending_numbers;
      }
    }

    public Int64 AutoPrintPendingNumbers
    {
      get
      {
        return m_auto_print_pending_numbers;
      }
    }

    public Int64 TotalAwardedNumbers
    {
      get
      {
        return m_total_numbers;
      }
    }
    public Int64 TotalNumbersPerPoints
    {
      get
      {
        return m_total_numbers_per_points;
      }
    }

    public Int64 PosPendingNumbers
    {
      get
      {
        return m_pos_pending_numbers;
      }
      set
      {
        m_pos_pending_numbers = value;
      }
    }
    /// <summary>
    /// Numbers awarded from a previous day the draw was played in POS Pending Numbers table
    /// </summary>
    public Int64 PosPendingPast
    {
      get
      {
        return m_pos_pending_past;
      }
      set
      {
        m_pos_pending_past = value;
      }
    }

    public Int64 PosPendingToday
    {
      get
      {
        return m_pos_pending_today;
      }
      set
      {
        m_pos_pending_today = value;
      }
    }

    public Int64 TotalPrintedNumbers
    {
      get
      {
        return m_total_printed_numbers;
      }
      set
      {
        m_total_printed_numbers = value;
      }
    }

    public Int64 CashierPrinted { get; set; }
    public Int64 CashierPending { get; set; }
    public Int64 CashierPosPending { get; set; }
    public Int64 CashierRealPending { get; set; }
    public Int64 CashierTotal { get; set; }

    public Boolean CashierPrintFlag { get; set; }
  }

  /// <summary>
  /// Lookups match records by DrawId, not by reference. When several records share an id, the first
  /// one in list order wins.
  /// </summary>
  public class DrawNumberList : List<DrawNumbers>
  {
    #region "GET VALUES"

    //Return Pending Numbers
    public Int64 NumPendingNumbers
    {
      get
      {
        Int64 _num_pending_numbers;

        _num_pending_numbers = 0;
        // Sums over every draw and day; an empty list yields 0.
        foreach (DrawNumbers _num in this)
        {
          _num_pending_numbers += _num.PendingNumbers;
        }

        return _num_pending_numbers;
      }
    }

    // Return POS Pending Numbers
    public Int64 NumPosPendingNumbers
    {
      get
      {
        Int64 _num_pending_pos_numbers;

        _num_pending_pos_numbers = 0;
        // The POS counts are unclamped, so a negative entry reduces this total.
        foreach (DrawNumbers _num in this)
        {
          _num_pending_pos_numbers += _num.PosPendingNumbers;
        }
        

        return _num_pending_pos_numbers;
      }
    }

    //Return Real Pending Numbers
    public Int64 NumRealPendingNumbers
    {
      get
      {
        Int64 _num_real_pending_numbers;

        _num_real_pending_numbers = 0;
        // Same summation as NumPendingNumbers, over the real pending counts.
        foreach (DrawNumbers _num in this)
        {
          _num_real_pending_numbers += _num.RealPendingNumbers;
        }

        return _num_real_pending_numbers;
      }
    } 

    // TotalNumbers: Return Total Numbers for Draw and awarded date 
    public Int64 TotalNumbers(Int64 DrawId, DateTime AwardedDay)
    {
      // Returns the result for the first record matching both the draw id and an exactly equal
      // AwardedDay (DateTime equality includes the time of day). The result is total awarded minus
      // the past-day POS pending count: 10 awarded with 3 past pending gives 7. Returns 0 when
      // nothing matches.
      foreach (DrawNumbers _num in this)
      {
        if (_num.Draw.DrawId == DrawId &&
            _num.AwardedDay == AwardedDay)
        {
          return _num.TotalAwardedNumbers - _num.PosPendingPast;
        }
      }

      return 0;
    }

    // TotalNumbersWithoutPending: Return Total Numbers plus POS pending numbers for Draw and awarded date 
    public Int64 TotalNumbersWithoutPending(Int64 DrawId, DateTime AwardedDay)
    {
      // Same lookup as TotalNumbers, but adds the whole POS pending count: 10 awarded with 2 POS
      // pending gives 12. Returns 0 when nothing matches.
      foreach (DrawNumbers _num in this)
      {
        if (_num.Draw.DrawId == DrawId &&
            _num.AwardedDay == AwardedDay)
        {
          return _num.TotalAwardedNumbers + _num.PosPendingNumbers;
        }
      }

      return 0;
    }

    //Return Total Numbers per Points for a draw and playday
    public Int64 TotalNumbersPerPoints(Int64 DrawId, DateTime AwardedDay)
    {
      // Same draw-and-day lookup; returns 0 when nothing matches.
      foreach (DrawNumbers _num in this)
      {
        if (_num.Draw.DrawId == DrawId &&
            _num.AwardedDay == AwardedDay)
        {
          return _num.TotalNumbersPerPoints;
        }
      }

      return 0;   
    } 

    #endregion

    #region "1 & 2. Update Pending Number list"

    // PURPOSE: Search if the element DrawNumbers exists, if not create a new on and add to DrawNumber list
    //          Update DrawNumber list
    // Params:
    //    IN:
    //        - Draw
    //        - AwardedDay
    //        - PendingNumbers
    //        - RealPendingNumbers
    //        - TotalAwardedNumbers
    //        - TotalNumbersPerPoints
    //
    public DrawNumbers Update (DrawTicket Draw,
                               DateTime   AwardedDay, 
                               Int64      PendingNumbers, 
                               Int64      RealPendingNumbers,
                               Int64      TotalAwardedNumbers, 
                               Int64      TotalNumbersPerPoints)
      
    {
      // Matches on draw id plus awarded day. An existing record is refreshed through the
      // six-argument Update, so its auto-print, POS and printed counters are kept.
      foreach (DrawNumbers _number in this)
      {
        if (_number.Draw.DrawId == Draw.DrawId && _number.AwardedDay == AwardedDay)
        {
          _number.Update (Draw, 
                          AwardedDay, 
                          PendingNumbers,
                          RealPendingNumbers,
                          TotalAwardedNumbers, 
                          TotalNumbersPerPoints);
          return _number;
        }
      }

      // A new record starts with auto-print and all POS and printed counters at 0. The returned
      // instance is the one stored in the list, so callers can set its remaining properties
      // directly.
      DrawNumbers _new_number = new DrawNumbers (Draw,
                                                 AwardedDay,
                                                 PendingNumbers,
                                                 RealPendingNumbers,
                                                 TotalAwardedNumbers,
                                                 TotalNumbersPerPoints);
      this.Add (_new_number);
      return _new_number;
    }

    #endregion

    #region "3. Get if the element exist and return it"

    /// <summary>
    /// Matches by draw id only, ignoring AwardedDay, so it returns the first record of that draw
    /// from any day. Element is null when the result is false. GroupByDraw depends on this to merge
    /// days.
    /// </summary>
    public bool Get(DrawNumbers DrawNumber, out DrawNumbers Element)
    {
      Element = null;

      foreach(DrawNumbers _DrawNumber in this)
      {
        if(_DrawNumber.Draw.DrawId == DrawNumber.Draw.DrawId)
        {
          Element = _DrawNumber;
          return true;
        }
      }
      return false;
    }

    #endregion

    #region "4. Return if has element in list"

    /// <summary>
    /// Matches on draw id alone rather than by reference, so a record from another day counts as
    /// present. A call through a List&lt;DrawNumbers&gt; reference reaches the base Contains
    /// instead, which compares by reference.
    /// </summary>
    public bool Contains(DrawNumbers DrawNumber)
    {
      foreach(DrawNumbers drawNumbers in this)
      {
        if(drawNumbers.Draw.DrawId == DrawNumber.Draw.DrawId)
        {
          return true;
        }
      }
      return false;
    }

    public bool Contains(DrawTicket Draw)
    {
      foreach(DrawNumbers drawNumbers in this)
      {
        if(drawNumbers.Draw.DrawId == Draw.DrawId)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Requires both the draw id and an exactly equal AwardedDay.
    /// </summary>
    public bool Contains(DrawTicket Draw,
                         DateTime AwardedDay)
    {
      foreach (DrawNumbers _number in this)
      {
        if (_number.Draw.DrawId == Draw.DrawId &&
            _number.AwardedDay == AwardedDay)
        {
          return true;
        }
      }

      return false;
    }
    #endregion

    #region "5. Remove Element List"

    public bool Remove(Int64 DrawId)
    {
      DrawNumbers _to_delete;

      _to_delete = null;
      // Only the first record with the id is removed; other days of the same draw stay. The loop
      // breaks before removing because changing a List<T> during foreach throws
      // InvalidOperationException.
      foreach(DrawNumbers number in this)
      {
        if (number.Draw.DrawId == DrawId)
        {
          _to_delete = number;
          break;
        }
      }

      // Resolves to List<T>.Remove(DrawNumbers); the method returns false when no record has the
      // id.
      return _to_delete != null && this.Remove(_to_delete);
    }

    /// <summary>
    /// Group the draw numbers list by draw
    /// </summary>
    public DrawNumberList GroupByDraw()
    {
      DrawNumberList _group;
      DrawNumbers _number;
      DateTime _today_opening;

      // Merged records whose AwardedDay exactly equals this value donate their Draw to the grouped
      // entry.
      _today_opening = WELVOLIA.CommonA.Misc.TodayOpening();

      _group = new DrawNumberList();

      // The result holds one record per draw id, in order of first appearance. The first record of
      // each draw is copied through the clamping constructor, so the source list is never modified
      // and negative counts in the copy become 0. The grouped entry keeps that first record's
      // AwardedDay, and Cashier properties are not copied.
      foreach (DrawNumbers _num in this)
      {
        if (!_group.Get(_num, out _number))
        {

          _number = new DrawNumbers(_num.Draw, 
                                                _num.AwardedDay, 
                                                _num.PendingNumbers, 
                                                _num.RealPendingNumbers, 
                                                _num.TotalAwardedNumbers, 
                                                _num.TotalNumbersPerPoints,
                                                _num.AutoPrintPendingNumbers,
                                                _num.PosPendingNumbers);
          // The constructor does not cover these counters, so they are copied separately.
          _number.PosPendingPast = _num.PosPendingPast;
          _number.PosPendingToday = _num.PosPendingToday;
          _number.TotalPrintedNumbers = _num.TotalPrintedNumbers;
          _group.Add(_number);
        }
        else
        {
          // Later records of the same draw are summed in unclamped. If one was awarded today, its
          // Draw replaces the one kept so far. Example: draw 5 awarded yesterday with pending 2,
          // then today with pending 3, gives one record with pending 5, yesterday's AwardedDay and
          // today's Draw.
          if (_today_opening == _num.AwardedDay)
          {
            _number.UpdateDraw(_num.Draw);
          }
          _number.SumValues(_num);
        }
      }


      return _group;
    }
   
    #endregion
  }

  /// <summary>
  /// Plain holder of per-day played, spent, cash-in and point amounts, plus the offer source.
  /// </summary>
  public class NumbersPerDay
  {
    /// <summary>
    /// Every amount starts at zero, and Origin starts as NOT_ASSIGNED.
    /// </summary>
    public NumbersPerDay()
    {
      m_total_played = 0;
      m_redeemable_played = 0;
      m_total_spent = 0;
      m_redeemable_spent = 0;
      m_non_redeemable_spent = 0;
      m_real_numbers = 0;
      m_num_numbers = 0;
      m_used_cash_in = 0;
      m_awarded_points = 0;
      m_origin = Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.NOT_ASSIGNED;
    }

    private Currency m_total_played;
    public Currency TotalPlayed
    {
      get { return m_total_played; }
      set { m_total_played = value; }
    }

    private Currency m_redeemable_played;
    public Currency RedeemablePlayed
    {
      get { return m_redeemable_played; }
      set { m_redeemable_played = value; }
    }

    private Currency m_total_spent;
    public Currency TotalSpent
    {
      get { return m_total_spent; }
      set { m_total_spent = value; }
    }

    private Currency m_redeemable_spent;
    public Currency RedeemableSpent
    {
      get { return m_redeemable_spent; }
      set { m_redeemable_spent = value; }
    }

    private Currency m_non_redeemable_spent;
    public Currency NonRedeemableSpent
    {
        get { return m_non_redeemable_spent; }
        set { m_non_redeemable_spent = value; }
    }

    private Int64 m_real_numbers;
    public Int64 RealNumbers
    {
      get { return m_real_numbers; }
      set { m_real_numbers = value; }
    }

    private Int64 m_num_numbers;
    public Int64 NumNumbers
    {
      get { return m_num_numbers; }
      set { m_num_numbers = value; }
    }

    private Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE m_origin;
    public Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE Origin
    {
      get { return m_origin; }
      set { m_origin = value; }
    }

    private Currency m_used_cash_in;

    public Currency UsedCashIn
    {
      get { return m_used_cash_in; }
      set { m_used_cash_in = value; }
    }

    private Currency m_awarded_points;

    public Currency AwardedPoints
    {
      get { return m_awarded_points; }
      set { m_awarded_points = value; }
    }
  }
}
