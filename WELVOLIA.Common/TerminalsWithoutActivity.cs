/*
 * Builds an XML body from a single list of terminals without activity, read through the caller's
 * transaction. The window is the scheduled time for both bounds, so the subject shows one instant.
 * A null result logs an error and returns false without a body.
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
    private class TerminalsWithoutActivity : MailingInstance
    {

      internal TerminalsWithoutActivity(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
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
      } // TerminalsWithoutActivity

      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataset;
        DataTable _dt_terminals_whithout_activity;

        _dataset = new DataSet();
        
        m_date_from = m_scheduled;
        m_date_to   = m_date_from;

        // The query takes only the transaction, so the scheduled time does not limit which
        // terminals are listed.
        _dt_terminals_whithout_activity = SqlStatistics.GetTerminalsWithoutActivity(SqlTrx);
        if (_dt_terminals_whithout_activity == null)
        {
          Log.Error(" Mailing.TerminalsWithoutActivity: Can't obtain PREVIOUS TerminalsWithoutActivity.");

          return false;
        }
        _dataset.Tables.Add(_dt_terminals_whithout_activity);
   
        // IgnoreSchema writes only the data, without column types.
        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

    } // TerminalsWithoutActivity
  } // MailingInstance
} // WELVOLIA.Common
