// Cashier (part): what the cashier reads of a terminal - whether a terminal is a cashier terminal,
// its related draw device mode (CT_RELATED_DEVICE_DRAW), the name of a draw terminal (TERMINALS)
// and the venue of the cashier terminal.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    #region Classes

    //------------------------------------------------------------------------------
    // PURPOSE: The venue of a cashier terminal (its bank's venue). Instance is the one read last;
    //          before any is read it has no venue (0).
    //
    public class CashierVenueInfo
    {
      private static CashierVenueInfo m_instance;

      private Int32 m_venue_id;

      public static CashierVenueInfo Instance
      {
        get
        {
          if (m_instance == null)
          {
            m_instance = new CashierVenueInfo();
          }

          return m_instance;
        }
      } // Instance

      private CashierVenueInfo()
      {
        m_venue_id = 0;
      } // CashierVenueInfo

      public CashierVenueInfo(SqlTransaction SqlTrx, Int32 TerminalId)
      {
        m_venue_id = GetVenueIdFromCashierTerminal(TerminalId, SqlTrx);
        m_instance = this;
      } // CashierVenueInfo

      public Int32 GetVenueId()
      {
        return m_venue_id;
      } // GetVenueId
    } // CashierVenueInfo

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Whether the terminal is a cashier terminal (has a CASHIER_TERMINALS row).
    //
    public static Boolean CheckIsTerminalCashier(Int32 TerminalId, SqlTransaction SqlTrx)
    {
      Object _count;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT COUNT(*) FROM CASHIER_TERMINALS WHERE CT_CASHIER_ID = @pTerminalId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _count = _cmd.ExecuteScalar();
        }

        return _count != null && _count != DBNull.Value && Convert.ToInt32(_count) > 0;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckIsTerminalCashier

    //------------------------------------------------------------------------------
    // PURPOSE: The related draw device mode of the cashier terminal (CT_RELATED_DEVICE_DRAW,
    //          0 when unset); false when the terminal can't be read.
    //
    public static Boolean ReadRelatedDrawMode(SqlTransaction SqlTrx, Int32 CashierTerminalId, out Int32 RelatedDrawMode)
    {
      Object _mode;

      RelatedDrawMode = 0;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT ISNULL(CT_RELATED_DEVICE_DRAW, 0) FROM CASHIER_TERMINALS WHERE CT_CASHIER_ID = @pCashierId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = CashierTerminalId;
          _mode = _cmd.ExecuteScalar();
        }

        if (_mode != null && _mode != DBNull.Value)
        {
          RelatedDrawMode = Convert.ToInt32(_mode);
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ReadRelatedDrawMode

    //------------------------------------------------------------------------------
    // PURPOSE: The name of the terminal that plays the cash desk draw (TERMINALS.TE_NAME);
    //          false when there is no such terminal.
    //
    public static Boolean CashDeskDrawGetTerminalName(SqlTransaction SqlTrx, Int64 TerminalId, out String TerminalName)
    {
      Object _name;

      TerminalName = String.Empty;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = (Int32)TerminalId;
          _name = _cmd.ExecuteScalar();
        }

        if (_name == null || _name == DBNull.Value)
        {
          Log.Error(String.Format("CashDeskDrawGetTerminalName: terminal {0} not found.", TerminalId));

          return false;
        }

        TerminalName = (String)_name;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CashDeskDrawGetTerminalName

    #endregion
  } // Cashier
}
