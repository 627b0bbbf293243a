/*
 * Carries a prepared email validation message: Create passes in the body read with the instance,
 * and Execute does no work and returns true, so Process saves that body unchanged with status
 * READY.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  internal partial class MailingInstance
  {
    private class EmailValidation : MailingInstance
    {

      internal EmailValidation(Int64 MailingInstanceId, String Name, DateTime DateSched, MAILING_PROGRAMMING_TYPE Type, String Subject, String Body)
      {
        m_mailing_instance_id = MailingInstanceId;
        m_name = Name;
        m_scheduled = DateSched;
        m_type = Type;
        m_subject = Subject;
        m_body = Body;
        m_date_from = DateTime.MinValue;
        m_date_to = DateTime.MaxValue;
        m_site_id = "";
        m_site_name = "";
      } // EmailValidation

      /// <summary>
      /// Nothing is read; the dates stay at MinValue and MaxValue.
      /// </summary>
      public override Boolean Execute(SqlTransaction SqlTrx)
      {
        return true;
      } // Execute

    } // EmailValidation
  } // MailingInstance
} // WELVOLIA.Common
