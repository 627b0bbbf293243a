/*
 * Holds two plain data records: a mutable pair of a draw count and an id, and a schedule whose
 * earning and activation windows are read-only to outside callers. DrawSchedule has no constructor
 * or setters, so only code in the same assembly can fill it, by writing its internal fields
 * directly.
 */
using System;
using WELVOLIA.Common;



namespace WELVOLIA.Common
{
  public class PendingDrawTicketItem
  {
    private long m_draw_numbers;
    private long m_id;

    public long Draw_numbers
    {
      get { return m_draw_numbers; }
      set { m_draw_numbers = value; }
    }

    public long Id
    {
      get { return m_id; }
      set { m_id = value; }
    }

    /// <summary>
    /// Copies both arguments into the fields unchanged, with no range or sign check.
    /// </summary>
    public PendingDrawTicketItem(long DrawNumbers, long PendingId)
    {
      this.m_draw_numbers = DrawNumbers;
      this.m_id = PendingId;
    }
  }

  public class DrawSchedule
  {
    #region Attributes
    /// <summary>
    /// These fields are internal rather than private so code in this assembly can fill in the
    /// schedule; the public properties below only read them.
    /// </summary>
    internal Int64 m_id;

    internal DateTime m_earning_date_start;
    internal DateTime m_earning_date_finish;
    internal Int32 m_earning_hour_start;
    internal Int32 m_earning_hour_finish;
    internal Int32 m_earning_days;

    internal DateTime m_activation_date_start;
    internal DateTime m_activation_date_finish;
    internal Int32 m_activation_hour_start;
    internal Int32 m_activation_hour_finish;
    internal Int32 m_activation_days;
    #endregion

    #region Properties

    public Int64 ID
    {
      get { return m_id; }
    }

    public DateTime EarningDateStart
    {
      get { return m_earning_date_start; }
    }

    public DateTime EarningDateFinish
    {
      get { return m_earning_date_finish; }
    }

    /// <summary>
    /// Returns the stored hour integer, not a DateTime; every Time property below works the same
    /// way.
    /// </summary>
    public Int32 EarningTimeStart
    {
      get { return m_earning_hour_start; }
    }

    public Int32 EarningTimeFinish
    {
      get { return m_earning_hour_finish; }
    }

    public Int32 EarningDays
    {
      get { return m_earning_days; }
    }

    public DateTime ActivationDateStart
    {
      get { return m_activation_date_start; }
    }

    public DateTime ActivationDateFinish
    {
      get { return m_activation_date_finish; }
    }

    public Int32 ActivationTimeStart
    {
      get { return m_activation_hour_start; }
    }

    public Int32 ActivationTimeFinish
    {
      get { return m_activation_hour_finish; }
    }

    public Int32 ActivationDays
    {
      get { return m_activation_days; }
    }

    #endregion
  }
}
