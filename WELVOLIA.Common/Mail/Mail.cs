/*
 * Sends HTML mail over SMTP with settings read from one general-parameter group, and reads and
 * writes those settings. GP_Mail picks the group name and has to be set before Read or Update,
 * because Mail_GeneralParam stays null until then. SendMail(string, …) and both
 * SendMailVerification overloads call Read, copy the result into a TYPE_MAILING_PARAMETERS value
 * and pass it to the SMTP overload of SendMail. That overload returns an error text instead of
 * throwing. Update writes the eight settings inside one DB_TRX and commits only after each write
 * succeeds.
 */
using System;
using System.Net.Mail;
using WELVOLIA.Common.CardEncode;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common.Mail
{
  public class Mail : ClassBase
  {
    /// <summary>
    /// Each member name is used as a general-parameter group name. GP_Mail selects the member by
    /// its numeric value.
    /// </summary>
    public enum MAILING_GP_TYPES
    {
      Mailing,
      EmailValidation
    }

    /// <summary>
    /// These tags are the HTML-escaped form of the placeholders in the template. ReplaceTag uses
    /// them as regex patterns, and they contain no regex metacharacters, so they match literally.
    /// </summary>
    private const String  TAG_NAME_REPLACE = "&lt;@NAME&gt;";
    private const String  TAG_LINK_REPLACE = "&lt;@LINK&gt;";
    private string        Mail_GeneralParam;
    /// <summary>
    /// The value must be a numeric string. For example, "1" becomes "EmailValidation" and "0"
    /// becomes "Mailing". A non-numeric value makes Convert.ToInt32 throw. A number outside the
    /// enum makes Enum.GetName return null.
    /// </summary>
    public string         GP_Mail { set { Mail_GeneralParam = Enum.GetName(typeof(Mail.MAILING_GP_TYPES), Convert.ToInt32(value)); } }

    #region CONSTRUCTORS METHODS

    public Mail() { }

    /// <summary>
    /// This has the same effect as calling the default constructor and then setting GP_Mail.
    /// </summary>
    public Mail(String gp_Mail){ GP_Mail = gp_Mail; }

    #endregion

    /// <summary>
    /// Sends email based on input messages
    /// </summary>
    public string SendMail(TYPE_MAILING_PARAMETERS mailing_params, string mail_To, string subject, string body)
    {
      String _error;
      MailAddress _smtpInfo;
      MailMessage _mailMessage;

      // An empty string is the success result. The catch block overwrites it with the error text.
      _error = "";

      try
      {
        // A new SmtpClient is built for each call, so changes made by Update take effect on the
        // next send without any cached state.
        SmtpClient _smtp = new SmtpClient();
        _smtp.Host = mailing_params.smtp_server;
        _smtp.Port = mailing_params.smtp_port;
        _smtp.EnableSsl = mailing_params.smtp_secured;
        _smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
        _smtp.Credentials = new System.Net.NetworkCredential(mailing_params.smtp_username, mailing_params.smtp_password, mailing_params.smtp_domain);
        _smtpInfo = new MailAddress(mailing_params.smtp_email_from);
        _mailMessage = new MailMessage();
        _mailMessage.From = _smtpInfo;                               // FROM
        _mailMessage.Bcc.Add(mail_To);                               // TO
        _mailMessage.Subject = subject;
        _mailMessage.SubjectEncoding = System.Text.Encoding.UTF8;
        _mailMessage.Body = body;
        _mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
        // The body is sent as HTML, which matches the anchor markup that HyperLink inserts for
        // verification mail.
        _mailMessage.IsBodyHtml = true;
        
        _smtp.Send(_mailMessage);
      }
      catch (Exception ex)
      {
        // The exception is logged and then turned into text, so callers see failure only through
        // the returned string.
        Log.Exception(ex);
        _error = ex.Message;
        // This walks the whole InnerException chain and puts each message on its own line. For
        // example, an outer "Failure sending mail." with one inner "Unable to connect" gives two
        // lines.
        while (ex.InnerException != null)
        {
          _error += Environment.NewLine + ex.InnerException.Message;
          ex = ex.InnerException;
        }
      }
      return _error;
    }

    /// <summary>
    /// Sends with the settings currently stored for this group. It returns "Error" when Read fails;
    /// otherwise it returns whatever the SMTP overload returns.
    /// </summary>
    public string SendMail(string mailTo, string subject = "", string body ="")
    {
      var _readResponse = Read();
      if (_readResponse.Success)
      {
        TYPE_MAILING_PARAMETERS _mailing_params;

        _mailing_params.authorized_server_list = _readResponse.Result.AuthorizedServerList;
        // Both enable flags are forced to true, so stored settings never disable a send made
        // through this path.
        _mailing_params.enabled = true;
        _mailing_params.smtp_enabled = true;
        _mailing_params.smtp_server = _readResponse.Result.SmtpServer;
        _mailing_params.smtp_port = _readResponse.Result.SmtpPort;
        _mailing_params.smtp_secured = _readResponse.Result.SmtpSecured;
        _mailing_params.smtp_username = _readResponse.Result.SmtpUsername;
        _mailing_params.smtp_password = _readResponse.Result.SmtpPassword;
        _mailing_params.smtp_domain = _readResponse.Result.SmtpDomain;
        _mailing_params.smtp_email_from = _readResponse.Result.SmtpEmailFrom;

        return SendMail(_mailing_params, mailTo, subject, body);
      }

      return "Error";
    }

    /// <summary>
    /// Builds the verification mail from the template and sends it. It returns "Error" if the
    /// parameters fail validation or the settings cannot be read.
    /// </summary>
    public string SendMailVerification(Int64 accountId, string mailTo, string name)
    {
      if (!ValidateParameters(accountId,mailTo,name))
      {
        return "Error";
      }
      
      EmailValidation _email = new EmailValidation();
      // The validation URL is generated before the settings are read, so GenerateUrl runs even
      // when the send later returns "Error".
      string _url = _email.GenerateUrl(accountId, mailTo);

      var _settingResponse = Read();
      TYPE_MAILING_PARAMETERS _mailing_params;     

      String _subject = GeneralParam.GetString("EmailValidation", "SubjectText");
      String _messageBody = EmailValidation.LoadTemplateHtml();
      String _link = GeneralParam.GetString("EmailValidation", "LinkValidation");

      // The final link is the configured LinkValidation prefix followed directly by the generated
      // URL. No separator is added.
      _link += _url;

      if (_settingResponse.Success)
      {
        _mailing_params.authorized_server_list = _settingResponse.Result.AuthorizedServerList;
        _mailing_params.enabled = true;
        _mailing_params.smtp_enabled = true;
        _mailing_params.smtp_server = _settingResponse.Result.SmtpServer;
        _mailing_params.smtp_port = _settingResponse.Result.SmtpPort;
        _mailing_params.smtp_secured = _settingResponse.Result.SmtpSecured;
        _mailing_params.smtp_username = _settingResponse.Result.SmtpUsername;
        _mailing_params.smtp_password = _settingResponse.Result.SmtpPassword;
        _mailing_params.smtp_domain = _settingResponse.Result.SmtpDomain;
        _mailing_params.smtp_email_from = _settingResponse.Result.SmtpEmailFrom;

        _messageBody = ReplaceTag(_messageBody, TAG_NAME_REPLACE, name);
        // The name tag is replaced first, then the link tag. Each replacement affects every
        // occurrence in the template.
        _messageBody = ReplaceTag(_messageBody, TAG_LINK_REPLACE,  HyperLink(_link));

        return SendMail(_mailing_params, mailTo, _subject, _messageBody);
      }

      return "Error";
    }
    
    /// <summary>
    /// Looks up the address and name for the account, then hands off to the three-argument
    /// overload, which validates them again.
    /// </summary>
    public string SendMailVerification(Int64 accountId)
    {
      String _emailTo = EmailValidation.GetEmailByAccountId(accountId);
      String _accountName = EmailValidation.GetNameByAccountId(accountId);

      if (ValidateParameters(accountId, _emailTo, _accountName))
      {
        return SendMailVerification(accountId, _emailTo, _accountName);
      }

      return "Error";
    }

    /// <summary>
    /// A negative accountId passes. Whitespace-only strings also pass, because only null and empty
    /// strings are rejected.
    /// </summary>
    public bool ValidateParameters(Int64 accountId, String mailTo, String name)
    {
      return accountId != 0 && !String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(mailTo);
    }

    private String HyperLink(String link_Uri)
    {
      String _format_link;

      // The format can be overridden by the FormatLink parameter. With the built-in default, a
      // link "x" becomes "<a href='x' target='_blank'>x</a>", because every "###" is replaced.
      _format_link = GeneralParam.GetString("EmailValidation", "FormatLink", "<a href='###' target='_blank'>###</a>");

      return _format_link.Replace("###", link_Uri);
    }

    private String ReplaceTag(String body, String tag, String value)
    {
      // The value goes in as a regex replacement string, so any "$" sequence in it is read as a
      // substitution.
      return System.Text.RegularExpressions.Regex.Replace(body, tag, value);
    }
    
    /// <summary>
    /// Copies the eight setting fields from original into a new response with Success set to true,
    /// whatever the original's Success was.
    /// </summary>
    public BaseReponse<MailSettingDTO> Duplicate(BaseReponse<MailSettingDTO> original)
    {
      return new BaseReponse<MailSettingDTO>()
      {
        Result = {
          AuthorizedServerList = original.Result.AuthorizedServerList,
          SmtpServer = original.Result.SmtpServer,
          SmtpPort = original.Result.SmtpPort,
          SmtpSecured = original.Result.SmtpSecured,
          SmtpUsername = original.Result.SmtpUsername,
          SmtpPassword = original.Result.SmtpPassword,
          SmtpDomain = original.Result.SmtpDomain,
          SmtpEmailFrom = original.Result.SmtpEmailFrom
        },
        Success = true
      };
    }

    public BaseReponse<MailSettingDTO> Read()
    {
      var _baseReponse = new BaseReponse<MailSettingDTO>();
      try
      {

        // Read looks up all of its keys under Mail_GeneralParam, so the group chosen by GP_Mail
        // decides which stored settings come back.
        var _genralParam = Bralavia.CommonExtended.GeneralParamDictionaryFactory.Create();

        _baseReponse.Result.AuthorizedServerList = _genralParam.GetString(Mail_GeneralParam, "AuthorizedServerList");
        _baseReponse.Result.SmtpServer = _genralParam.GetString(Mail_GeneralParam, "SMTP.Connection.ServerAddress");
        // The port falls back to 25 when the key has no stored value.
        _baseReponse.Result.SmtpPort = _genralParam.GetInt32(Mail_GeneralParam, "SMTP.Connection.ServerPort", 25);
        _baseReponse.Result.SmtpSecured = _genralParam.GetBoolean(Mail_GeneralParam, "SMTP.Connection.Secured");
        _baseReponse.Result.SmtpUsername = _genralParam.GetString(Mail_GeneralParam, "SMTP.Credentials.UserName");
        var _hexpass = _genralParam.GetString(Mail_GeneralParam, "SMTP.Credentials.Password");
        // The password is stored in the form that Update writes through StringToHex, and it is
        // converted back here. The two calls must stay paired.
        _baseReponse.Result.SmtpPassword = WELVOLIA.CommonA.Misc.HexToString(_hexpass);
        _baseReponse.Result.SmtpDomain = _genralParam.GetString(Mail_GeneralParam, "SMTP.Credentials.Domain");
        _baseReponse.Result.SmtpEmailFrom = _genralParam.GetString(Mail_GeneralParam, "SMTP.Credentials.EMailAddress");
        _baseReponse.Success = true;

      }
      catch
      {
        // Any exception reports failure without logging. Result may already hold the settings read
        // before the throw.
        _baseReponse.Success = false;
      }

      return _baseReponse;
    }

    /// <summary>
    /// Saves all eight settings under the current group. It returns Result and Success both true
    /// only after commit.
    /// </summary>
    public BaseReponse<Boolean> Update(BaseRequest<MailSettingDTO> request)
    {
      var listGeneralParams = new System.Collections.Generic.List<String[]>();
      var baseReponse = new BaseReponse<Boolean>();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "AuthorizedServerList", request.MetaDTO.AuthorizedServerList));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.ServerAddress", request.MetaDTO.SmtpServer));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.ServerPort", request.MetaDTO.SmtpPort.ToString()));
          // The boolean is stored as "1" or "0", which is the text that GetBoolean in Read reads
          // back.
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.Secured", (request.MetaDTO.SmtpSecured ? "1" : "0")));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.UserName", request.MetaDTO.SmtpUsername));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.Password", WELVOLIA.CommonA.Misc.StringToHex(request.MetaDTO.SmtpPassword)));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.Domain", request.MetaDTO.SmtpDomain));
          listGeneralParams.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.EMailAddress", request.MetaDTO.SmtpEmailFrom));

          foreach (string[] item in listGeneralParams)
          {
            // Each array is indexed by the GeneralParam column positions, so its layout must match
            // what AddToList produces.
            if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam(
              item[(int)GeneralParam.COLUMN_NAME.GROUP_KEY],
              item[(int)GeneralParam.COLUMN_NAME.SUBJECT_KEY],
              item[(int)GeneralParam.COLUMN_NAME.KEY_VALUE],
              _db_trx.SqlTransaction,
              Bralavia.CommonExtended.ParametersTypeForSite.Center))
            {
              // This returns on the first failed write, before Commit is reached, so the later
              // settings in the list are not attempted.
              baseReponse.Result = false;
              baseReponse.Success = false;
              return baseReponse;
            }
          }
          // Commit happens only after every item in the loop has been written successfully.
          _db_trx.Commit();
        }
        baseReponse.Result = true;
        baseReponse.Success = true;
        return baseReponse;
      }
      catch (Exception ex)
      {
        baseReponse.Result = false;
        baseReponse.Success = false;
        Log.Exception(ex);
        return baseReponse;
      }
    }

  }
  
}
