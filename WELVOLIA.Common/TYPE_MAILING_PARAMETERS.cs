/*
 * Mail settings: the authorized servers as one string, the overall and SMTP switches, and the SMTP
 * server, port, security flag, credentials, domain and sender address.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_PARAMETERS
  {
    #region "Members"

    public String   authorized_server_list;
    public Boolean  enabled;
    public Boolean  smtp_enabled;
    public String   smtp_server;
    public Int32    smtp_port;
    public Boolean  smtp_secured;
    public String   smtp_username;
    public String   smtp_password;
    public String   smtp_domain;
    public String   smtp_email_from;

    #endregion
  }
}
