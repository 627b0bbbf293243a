/*
 * Builds the account movements mail: XMLReport.CajaUnicaOneDayReport returns a one-day dataset for
 * the scheduled time, which is serialized to XML without a schema.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    private class AccountMovements : MailingInstance
    {

      internal AccountMovements(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject)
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
      } // AccountMovements

      // Execute Mailing
      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        DataSet _dataset;

        // The report call also sets the subject window through its out parameters; Execute returns
        // true whatever the dataset holds.
        _dataset = XMLReport.CajaUnicaOneDayReport(m_scheduled, out m_date_from, out m_date_to);

        m_body = Misc.DataSetToXml(_dataset, XmlWriteMode.IgnoreSchema);

        return true;
      } // Execute

    } // class
  } // class
} // namespace
