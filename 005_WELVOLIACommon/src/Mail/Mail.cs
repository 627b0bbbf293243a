/*
 * Sends HTML mail over SMTP and loads and saves the SMTP settings those sends use. The settings
 * live as general parameters under a group name chosen through GP_Mail. Read loads them into a
 * MailSettingDTO, decoding the hex-stored password, and Update writes them back in one DB_TRX,
 * hex-encoding the password. The convenience SendMail and SendMailVerification overloads call
 * Read, copy the result into TYPE_MAILING_PARAMETERS and hand it to the core SendMail.
 * SendMailVerification also fills an HTML template with the escaped name and a validation
 * hyperlink. Results come back as strings: empty on success, otherwise "Error" or the exception
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Data;

namespace WELVOLIA.Common.Mail
{
    public class Mail : ClassBase
    {

        /// <summary>
        /// Group name used for every general-parameter lookup in Read and Update. It stays null
        /// when the parameterless constructor is used and GP_Mail is never set.
        /// </summary>
        private string Mail_GeneralParam;
        private const string TAG_NAME_REPLACE = "&lt;@NAME&gt;";
        private const string TAG_LINK_REPLACE = "&lt;@LINK&gt;";

        public enum MAILING_GP_TYPES : int
        {
            Mailing = 0,
            EmailValidation = 1
        }

        public string GP_Mail
        {
            set
            {
                // Takes a numeric string and stores the matching enum member name. For example "0"
                // gives "Mailing" and "1" gives "EmailValidation". A non-integer string makes
                // Convert.ToInt32 throw, and an integer with no matching member makes Enum.GetName
                // return null.
                Mail_GeneralParam = Enum.GetName(typeof(MAILING_GP_TYPES), Convert.ToInt32(value));
            }
        }

        public Mail()
        {

        }

        public Mail(string gp_Mail)
        {
            this.GP_Mail = gp_Mail;
        }
        /// <summary>
        ///  Sends a mail mesage whit the SMTP protocol
        /// </summary>
        /// <param name="mailing_params"></param>
        /// <param name="mail_To"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <returns></returns>

        public string SendMail(TYPE_MAILING_PARAMETERS mailing_params, string mail_To, string subject, string body)
        {
            MailAddress _from;
            MailMessage _message;
            String _error = "";

            try
            {
              
                SmtpClient _smtpClient = new SmtpClient();

                // Set the SMTP server.
                _smtpClient.Host = mailing_params.smtp_server;
                _smtpClient.Port = mailing_params.smtp_port;
                _smtpClient.EnableSsl = mailing_params.smtp_secured;
                _smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // The domain is passed as the third NetworkCredential argument, alongside user
                // name and password.
                _smtpClient.Credentials = new System.Net.NetworkCredential(mailing_params.smtp_username, mailing_params.smtp_password, mailing_params.smtp_domain);

                // Create the objects used in emailing
                _from = new MailAddress(mailing_params.smtp_email_from);
                _message = new MailMessage();

                // Use the objects to construct the email.
                _message.From = _from;
                // The recipient goes into Bcc, not To, so the delivered message shows no visible
                // To recipient.
                _message.Bcc.Add(mail_To);
                _message.Subject = subject;
                _message.SubjectEncoding = Encoding.UTF8;
                _message.Body = body;
                _message.BodyEncoding = Encoding.UTF8;
                // The body is sent as HTML, which the verification template relies on.
                _message.IsBodyHtml = true;

                // Send the e-mail message via the SMTP server.
                _smtpClient.Send(_message);
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                _error = _ex.Message;

                while (_ex.InnerException != null)
                {
                    _ex = _ex.InnerException;
                    _error += Environment.NewLine + _ex.Message;
                }
            }

            return _error;
        } // SendMail


        /// <summary>
        /// Send mail SMTP protocol
        /// </summary>
        /// <param name="mailTo"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public string SendMail(string mailTo, string subject = "", string body = "")
        {
            WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> response = Read();

            if (response.Success)
            {

                TYPE_MAILING_PARAMETERS mailing_params;

                mailing_params.authorized_server_list = response.Result.AuthorizedServerList;
                mailing_params.enabled = true;
                mailing_params.smtp_enabled = true;
                // SMTP Server
                mailing_params.smtp_server = response.Result.SmtpServer;
                mailing_params.smtp_port = response.Result.SmtpPort;
                mailing_params.smtp_secured = response.Result.SmtpSecured;
                mailing_params.smtp_username = response.Result.SmtpUsername;
                mailing_params.smtp_password = response.Result.SmtpPassword;
                mailing_params.smtp_domain = response.Result.SmtpDomain;
                mailing_params.smtp_email_from = response.Result.SmtpEmailFrom;

                return SendMail(mailing_params, mailTo, subject, body);
            }
            else
            {
                return "Error";
            }
        }

        /// <summary>
        /// Returns "Error" for a zero account id or an empty name or address. The validation URL is
        /// generated before the mail settings are read, so it is produced even when Read fails. The
        /// subject, template and link prefix come from the EmailValidation general-parameter group,
        /// not from Mail_GeneralParam.
        /// </summary>
        public string SendMailVerification(Int64 accountId, string mailTo, string name)
        {
            string url = "";

            if (!ValidateParameters(accountId, mailTo, name))
            {
                return "Error";
            }
            EmailValidation emailValidation = new EmailValidation();
            url = emailValidation.GenerateUrl(accountId,mailTo);

            WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> response = Read();
            TYPE_MAILING_PARAMETERS mailing_params;
            string subject = GeneralParam.GetString("EmailValidation", "SubjectText");
            string templateHtml = EmailValidation.LoadTemplateHtml();
            string link = GeneralParam.GetString("EmailValidation", "LinkValidation");
            // The generated URL is appended to the configured link prefix as-is, with no separator
            // added.
            link += url;

            if (response.Success)
            {
                mailing_params.authorized_server_list = response.Result.AuthorizedServerList;
                mailing_params.enabled = true;
                mailing_params.smtp_enabled = true;
                //Datos de cuenta del servidor SMTP(proveedor de correo), por ejemplo gmail
                mailing_params.smtp_server = response.Result.SmtpServer;
                mailing_params.smtp_port = response.Result.SmtpPort;
                mailing_params.smtp_secured = response.Result.SmtpSecured;
                mailing_params.smtp_username = response.Result.SmtpUsername;
                mailing_params.smtp_password = response.Result.SmtpPassword;
                mailing_params.smtp_domain = response.Result.SmtpDomain;
                mailing_params.smtp_email_from = response.Result.SmtpEmailFrom;

                // se reemplazan los tags de las variables que se mostraran en la plantilla
                templateHtml = ReplaceTag(templateHtml, TAG_NAME_REPLACE, System.Net.WebUtility.HtmlEncode(name));
                templateHtml = ReplaceTag(templateHtml, TAG_LINK_REPLACE, HyperLink(link));

                return SendMail(mailing_params, mailTo, subject, templateHtml);
            }
            else
            {
                return "Error";
            }
        }

        /// <summary>
        /// Looks up the stored address and name for the account and checks them before delegating.
        /// The delegated overload checks the same values again.
        /// </summary>
        public string SendMailVerification(Int64 accountId)
        {
            string email = EmailValidation.GetEmailByAccountId(accountId);
            string name = EmailValidation.GetNameByAccountId(accountId);

            if (ValidateParameters(accountId, email, name))
            {
                return SendMailVerification(accountId , email, name);
            }
            else
            {
                return "Error";
            }
        }
        public bool ValidateParameters (Int64 accountId, String mailTo, String name)
        {
            // Only zero is rejected for the id, so negative ids pass. Null and empty strings are
            // both rejected for name and address.
            return accountId != 0 && !String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(mailTo);
        }

        private string HyperLink(string link_Uri)
        {
            // Each ### in the format, both href and visible text in the default, is replaced by
            // the encoded link. For example, a link a&b becomes <a href='a&amp;b'
            // target='_blank'>a&amp;b</a>.
            string format = GeneralParam.GetString("EmailValidation", "FormatLink", "<a href='###' target='_blank'>###</a>");
            return format.Replace("###", System.Net.WebUtility.HtmlEncode(link_Uri));
        }
        private string ReplaceTag(string body, string tag, string value)
        {
            // The tag is used as a regular-expression pattern, not a literal, and every match in
            // the body is replaced.
            return System.Text.RegularExpressions.Regex.Replace(body, tag, value);
        }

        /// <summary>
        /// Duplicates Mail Settings Reponse
        /// </summary>
        /// <param name="original">BaseReponse<MailSettingDTO></param>
        /// <returns></returns>
        public WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> Duplicate(WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> original)
        {
            WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> result = new WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO>
            {
                Result =
                { 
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
            return result;
        }

        /// <summary>
        /// Loads Mail Settings
        /// </summary>
        /// <returns>BaseReponse<MailSettingDTO></returns>
        public WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> Read()
        {
            WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO> response = new WELVOLIA.Common.CardEncode.BaseReponse<MailSettingDTO>();

            try
            {
                GeneralParam.Dictionary dict = GeneralParam.Dictionary.Create();

                response.Result.AuthorizedServerList = dict.GetString(Mail_GeneralParam, "AuthorizedServerList");
                response.Result.SmtpServer = dict.GetString(Mail_GeneralParam, "SMTP.Connection.ServerAddress");
                response.Result.SmtpPort = dict.GetInt32(Mail_GeneralParam, "SMTP.Connection.ServerPort", 25);
                response.Result.SmtpSecured = dict.GetBoolean(Mail_GeneralParam, "SMTP.Connection.Secured");
                response.Result.SmtpUsername = dict.GetString(Mail_GeneralParam, "SMTP.Credentials.UserName");
                string hexPassword = dict.GetString(Mail_GeneralParam, "SMTP.Credentials.Password");
                // The password is stored as hex text and decoded here. Update encodes it with
                // Misc.StringToHex, so the two must stay paired.
                response.Result.SmtpPassword = Misc.HexToString(hexPassword);
                response.Result.SmtpDomain = dict.GetString(Mail_GeneralParam, "SMTP.Credentials.Domain");
                response.Result.SmtpEmailFrom = dict.GetString(Mail_GeneralParam, "SMTP.Credentials.EMailAddress");

                response.Success = true;
            }
            catch
            {
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// Update mail settings
        /// </summary>
        /// <param name="request">BaseRequest<MailSettingDTO></param>
        /// <returns>BaseReponse<bool></returns>
        public WELVOLIA.Common.CardEncode.BaseReponse<bool> Update(WELVOLIA.Common.CardEncode.BaseRequest<MailSettingDTO> request)
        {
            List<string[]> gpList = new List<string[]>();
            WELVOLIA.Common.CardEncode.BaseReponse<bool> responseResult = new WELVOLIA.Common.CardEncode.BaseReponse<bool>();

            try
            {
                using (DB_TRX db_trx = new DB_TRX())
                {
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "AuthorizedServerList", request.MetaDTO.AuthorizedServerList));
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.ServerAddress", request.MetaDTO.SmtpServer));
                    // Values are stored as strings: the port as its decimal text and the secured
                    // flag as "1" or "0".
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.ServerPort", request.MetaDTO.SmtpPort.ToString()));
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Connection.Secured", request.MetaDTO.SmtpSecured ? "1" : "0"));
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.UserName", request.MetaDTO.SmtpUsername));
                    string hexPassword = Misc.StringToHex(request.MetaDTO.SmtpPassword);
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.Password", hexPassword));
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.Domain", request.MetaDTO.SmtpDomain));
                    gpList.Add(GeneralParam.AddToList(Mail_GeneralParam, "SMTP.Credentials.EMailAddress", request.MetaDTO.SmtpEmailFrom));

                    foreach (string[] gp in gpList)
                    {
                        // Each entry is indexed by GeneralParam.COLUMN_NAME, so the array order
                        // must match what GeneralParam.AddToList produces.
                        if (!GeneralParam.GenerateGeneralParam(gp[(int)GeneralParam.COLUMN_NAME.Group], gp[(int)GeneralParam.COLUMN_NAME.Subject], gp[(int)GeneralParam.COLUMN_NAME.Value], db_trx.SqlTransaction))
                        {
                            responseResult.Result = false;
                            responseResult.Success = false;
                            return responseResult;
                        }
                    }
                    // Commit runs only after every entry has been written successfully.
                    db_trx.Commit();
                }
                responseResult.Result = true;
                responseResult.Success = true;
                return responseResult;
            }
            catch (Exception ex)
            {
                responseResult.Result = false;
                responseResult.Success = false;
                Log.Exception(ex); // no impacta la logica de negocios
                return responseResult;
            }
        }
     
    }


    /// <summary>
    /// Carries the SMTP settings between Read, Update, Duplicate and the SendMail overloads.
    /// SmtpPassword holds the decoded plain text, not the stored hex form.
    /// </summary>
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

    }
}
