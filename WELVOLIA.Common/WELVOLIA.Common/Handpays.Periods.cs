using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // Handpays (periods part): the minutes a handpay stays pending without its ticket (Cashier.HandPays /
  // TimePeriod) and the minutes a paid handpay can still be cancelled (Cashier.HandPays / CancelTimePeriod),
  // and the stored status of the handpay being registered.
  public partial class Handpays
  {
    private const Int32 DEFAULT_TIME_PERIOD = 60;
    private const Int32 DEFAULT_CANCEL_TIME_PERIOD = 30;

    private static Int32 m_time_period = DEFAULT_TIME_PERIOD;
    private static Int32 m_cancel_time_period = DEFAULT_CANCEL_TIME_PERIOD;
    private static Boolean m_periods_read = false;

    // Reads both periods again from the general params
    public static void GetTimePeriod()
    {
      m_time_period = GeneralParam.GetInt32("Cashier.HandPays", "TimePeriod", DEFAULT_TIME_PERIOD, 5, 999999);
      m_cancel_time_period = GeneralParam.GetInt32("Cashier.HandPays", "CancelTimePeriod", DEFAULT_CANCEL_TIME_PERIOD, 0, 999999);
      m_periods_read = true;
    } // GetTimePeriod

    // Minutes after its status changed that a handpay payment can still be undone
    public static Int32 GetCancelTimePeriod()
    {
      if (!m_periods_read)
      {
        GetTimePeriod();
      }

      return m_cancel_time_period;
    } // GetCancelTimePeriod

    // The status stored for the handpay: by its id, or else the handpay of the terminal at that date
    private static Boolean GetHandpayStatus(HandpayRegisterOrCancelParameters InputHandpay, out Int32 Status, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      Status = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   TOP 1 HP_STATUS                  ");
        _sb.AppendLine("  FROM   HANDPAYS                         ");

        if (InputHandpay.HandpayId > 0)
        {
          _sb.AppendLine(" WHERE   HP_ID          = @pHpId          ");
        }
        else
        {
          _sb.AppendLine(" WHERE   HP_TERMINAL_ID = @pTerminalId    ");
          _sb.AppendLine("   AND   HP_DATETIME    = @pDateTime      ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = InputHandpay.HandpayId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = InputHandpay.TerminalId;
          _cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = InputHandpay.HandpayDate;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          return false;
        }

        Status = (Int32)_obj;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetHandpayStatus
  } // Handpays
}
