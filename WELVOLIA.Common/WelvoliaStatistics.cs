/*
 * Builds an XML body with two statistics tables for the week before the scheduled opening: game
 * sales information and connected terminals per day. Both are read through the caller's
 * transaction, and a null from either query logs an error and returns false with no body. The
 * schema is written together with the data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common 
{
  internal partial class MailingInstance
  {

    private class WelvoliaStatistics : MailingInstance
    {
      internal WelvoliaStatistics(Int64 MailingInstanceId, String Name, DateTime DateSched, 
                             MAILING_PROGRAMMING_TYPE Type, String Subject)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = "";
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // WelvoliaStatistics

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataset;
        DataTable _dt_games_info_sales;
        DataTable _dt_num_win_terminals;
        DateTime _now;

        // Calculate dates with one-hour truncate. Truncate minutes and seconds.
        _now = WELVOLIA.CommonA.Misc.Opening(m_scheduled);
        // Only the Minute component of the opening time is removed.
        _now = _now.AddMinutes(-_now.Minute);

        // Only the last week will be on the report
        m_date_from = _now.AddDays(-7);
        // The window spans seven days ending at the truncated opening; an opening of 06:20 gives
        // 06:00 seven days earlier up to 06:00.
        m_date_to = _now;

        _dt_games_info_sales = SqlStatistics.GetGamesInfoSales(m_date_from, m_date_to, SqlTrx);
        if (_dt_games_info_sales == null)
        {
          Log.Error(" Mailing.WelvoliaStatistics: Can't obtain GamesInfoSales.");

          return false;
        }
        _dt_num_win_terminals = SqlStatistics.GetNumWinTerminalsConnectedByDay(m_date_from,
                                                                               m_date_to,
                                                                               SqlTrx);

        if (_dt_num_win_terminals == null)
        {
          Log.Error(" Mailing.WelvoliaStatistics: Can't obtain NumWinTerminalsConnectedByDay.");

          return false;
        }
        // Create the dataset
        _dataset = new DataSet();
        // The tables are added in this order, game sales first, and they appear in the XML in that
        // order.
        _dataset.Tables.Add(_dt_games_info_sales);
        _dataset.Tables.Add(_dt_num_win_terminals);

        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.WriteSchema);
        
        return true;
      }
    } // WelvoliaStatistics
  } // MailingInstance

  

} // WELVOLIA.Common
