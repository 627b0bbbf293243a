/*
 * Carries the eight SMTP settings that Mail.Read fills from general parameters and Mail.Update
 * writes back, with the password in decoded form.
 */
namespace WELVOLIA.Common.Mail
{
  public class MailSettingDTO
  {
    public string AuthorizedServerList { get; set; }
    public string SmtpServer { get; set; }
    public int SmtpPort { get; set; }
    public bool SmtpSecured { get; set; }
    public string SmtpUsername { get; set; }
    public string SmtpPassword { get; set; }
    public string SmtpDomain { get; set; }
    public string SmtpEmailFrom { get; set; }

    public MailSettingDTO()
    {
    }

  }
}
