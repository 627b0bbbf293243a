/*
 * Turns an XML command string into the matching concrete command object. It scans for the first
 * CMD element and picks the subclass from its numeric Code. That object then parses the same
 * string again through LoadXml, which rechecks the code and fills its Params. An unknown code, or
 * input with no CMD element, yields null.
 */
using System;
using System.IO;
using System.Xml;

namespace WELVOLIA.Common.SmibRemoteControl
{
    public static class RemoteControlSessionCommandFactory
    {
        public static RemoteControlSessionCommand BuildFromXml(string xmlDefinition)
        {
            RemoteControlSessionCommand message;
            using (XmlReader reader = XmlReader.Create(new StringReader("<?xml version=\"1.0\"?>" + xmlDefinition)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement() && reader.Name.Equals("CMD"))
                    {
                        // For example, Code="2" builds RemoteControlSessionTransferMoney, while
                        // Code="0" or Code="7" falls to default and yields null.
                        switch ((WCP_RemoteControlType)(Convert.ToInt32(reader["Code"])))
                        {
                            case WCP_RemoteControlType.RCT_CODE_INSERT_CARD:
                                message = new RemoteControlSessionInsertCard();
                                break;
                            case WCP_RemoteControlType.RCT_CODE_TRANSFER_MONEY:
                                message = new RemoteControlSessionTransferMoney();
                                break;
                            case WCP_RemoteControlType.RCT_CODE_REMOVE_CARD:
                                message = new RemoteControlSessionRemoveCard();
                                break;
                            default:
                                message = null;
                                break;
                        }
                        message?.LoadXml(xmlDefinition);
                        // Returns at the first CMD element, so any later CMD elements are not read
                        // here.
                        return message;
                    }
                }
            }
            return null;
        }
    }
}
