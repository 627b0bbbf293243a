/*
 * Base for remote-control commands that round-trip through a small XML form: a CMD element holding
 * the numeric command code, containing one Param element per property. ToXml writes the wrapper
 * and asks the subclass for its Param elements. LoadXml first resets the subclass through
 * Initialize, then passes each Param name and value back through SetPropertyFromXml.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace WELVOLIA.Common.SmibRemoteControl
{
    public abstract class RemoteControlSessionCommand : IRemoteSessionControlCommand
    {
        public WCP_RemoteControlType Code { get; }

        protected abstract string AddPropertiesToXml();
        protected abstract void Initialize();
        protected abstract void SetPropertyFromXml(string propertyName, string propertyValue);
        protected string AddPropertyToXml(string propertyName, string propertyValue)
        {
            return $"<Param Name=\"{propertyName}\" Value=\"{propertyValue}\" />";
        }

        /// <summary>
        /// Code is fixed at construction; LoadXml checks incoming XML against it but never changes
        /// it.
        /// </summary>
        protected RemoteControlSessionCommand(WCP_RemoteControlType code = WCP_RemoteControlType.RCT_CODE_NONE)
        {
            Code = code;
        }

        #region Public
        public string ToXml()
        {
            var xmlMessage = new StringBuilder();
            xmlMessage.AppendFormat("<CMD Code=\"{0}\">", ((int)Code).ToString());
            xmlMessage.Append(AddPropertiesToXml());
            xmlMessage.Append("</CMD>");
            return xmlMessage.ToString();
        }

        public void LoadXml(string xmlData)
        {
            // Reset first so properties absent from the XML end at their defaults rather than
            // keeping values from before.
            Initialize();
            // The XML declaration is prepended, so callers pass only the CMD fragment.
            using (var reader = XmlReader.Create(new StringReader("<?xml version=\"1.0\"?>" + xmlData)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        if (reader.Name.Equals("CMD"))
                        {
                            // A missing Code attribute converts to 0, which differs from the code
                            // of every concrete command.
                            if (Convert.ToInt32(reader["Code"]) != (int)Code)
                            {
                                throw new InvalidCommandCodeException("Invalid command code");
                            }
                        }
                        else if (reader.Name.Equals("Param"))
                        {
                            SetPropertyFromXml(reader["Name"], reader["Value"]);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
