// Module: PCD_UpdatePCDMeters.cs

using System;
using System.Data.SqlClient;
using System.Xml;

using WELVOLIA.Common;
using System.Collections.Generic;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class PCD_UpdatePCDMeters
  {
    #region Members

    /// <summary>
    /// A field whose attribute is missing or does not parse is left at 0.
    /// </summary>
    public class UpdatablePCDMeter
    {
      public Int32 Code;
      public Int64 Value;
      public Int32 Action;
    }

    public List<UpdatablePCDMeter> UpdatablePCDMeterList;
    /// <summary>
    /// Keeps the raw input as passed to LoadXml, even when parsing fails afterwards.
    /// </summary>
    public String ParamsStr = String.Empty;

    #endregion Members

    #region Constructors

    public PCD_UpdatePCDMeters()
    {
      this.UpdatablePCDMeterList = new List<UpdatablePCDMeter>();
    }  // PCD_UpdatePCDMeters

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Meters are appended to UpdatablePCDMeterList and the list is never cleared, so a second call
    /// adds to the first call's results.
    /// </summary>
    public void LoadXml(String XmlData)
    {
      XmlDocument _xml_document;

      _xml_document = new XmlDocument();
      try
      {
        ParamsStr = XmlData;
        XmlReader _xml_reader;

        _xml_reader = XmlReader.Create(new System.IO.StringReader(XmlData));
        _xml_reader.Read();
        // The check is made on the first node read, so an XML declaration before the root makes it
        // fail and nothing is loaded.
        if (!_xml_reader.Name.Equals("PCDMeters"))
        {
          Log.Message("Tag PCDMeters not found in content area");
        }
        else
        {
          // Advances to the first Meter start element; if there is none, Read returns false and
          // the next loop adds nothing.
          while (_xml_reader.Name != "Meter" || !_xml_reader.NodeType.Equals(System.Xml.XmlNodeType.Element))
          {
            if (!_xml_reader.Read())
            {
              break;
            }
          }

          // Reads consecutive Meter nodes, skipping whitespace between them; any other node that
          // is not Meter ends the loop.
          while (_xml_reader.Name == "Meter" && !_xml_reader.NodeType.Equals(System.Xml.XmlNodeType.EndElement))
          {
            UpdatablePCDMeter _meter = new UpdatablePCDMeter();
            Int32.TryParse(_xml_reader.GetAttribute("Code"), out _meter.Code);
            Int64.TryParse(_xml_reader.GetAttribute("Value"), out _meter.Value);
            Int32.TryParse(_xml_reader.GetAttribute("Action"), out _meter.Action);
            UpdatablePCDMeterList.Add(_meter);

            _xml_reader.Read();
            // Read leaves the current Meter, and MoveToContent skips whitespace to the next
            // content node.
            _xml_reader.MoveToContent();
          }
        }  // else
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed, so meters read before the error stay in the list.
        Log.Exception(_ex);
      } // catch
    } // LoadXml

    #endregion Methods
  }
}
