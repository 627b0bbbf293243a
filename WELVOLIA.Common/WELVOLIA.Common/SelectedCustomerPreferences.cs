// SelectedCustomerPreferences: the preferences a customer chose, as a customer record detail of type
// ENUM_TYPE_DETAIL_CUSTOMER_PREFERENCE stores them (CURD_DATA): an XML list of preference ids with
// the value chosen for each, <SelectedCustomerPreferences><Preference Id="n">value</Preference>...
using System;
using System.Collections.Generic;
using System.Xml;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class SelectedCustomerPreferences
  {
    private const String XML_ROOT = "SelectedCustomerPreferences";
    private const String XML_PREFERENCE = "Preference";
    private const String XML_ID = "Id";

    // Preference id (CustomerPreferences.Id) and the value the customer chose for it
    public Dictionary<Int64, String> SelectedForCustomer { get; private set; }

    public SelectedCustomerPreferences()
    {
      SelectedForCustomer = new Dictionary<Int64, String>();
    } // SelectedCustomerPreferences

    /// <summary>
    /// Reads the stored list; false (and an empty list) when the text is not that XML or an id is
    /// not a number. A repeated id keeps its last value.
    /// </summary>
    public Boolean Deserialization(String Data)
    {
      XmlDocument _xml;
      Int64 _id;

      SelectedForCustomer.Clear();

      if (String.IsNullOrEmpty(Data))
      {
        return false;
      }

      try
      {
        _xml = new XmlDocument();
        _xml.LoadXml(Data);

        if (_xml.DocumentElement == null || _xml.DocumentElement.Name != XML_ROOT)
        {
          return false;
        }

        foreach (XmlNode _node in _xml.DocumentElement.SelectNodes(XML_PREFERENCE))
        {
          if (_node.Attributes[XML_ID] == null || !Int64.TryParse(_node.Attributes[XML_ID].Value, out _id))
          {
            SelectedForCustomer.Clear();

            return false;
          }

          SelectedForCustomer[_id] = _node.InnerText;
        }

        return true;
      }
      catch (XmlException _ex)
      {
        Log.Exception(_ex);
      }

      SelectedForCustomer.Clear();

      return false;
    } // Deserialization
  } // SelectedCustomerPreferences
}
