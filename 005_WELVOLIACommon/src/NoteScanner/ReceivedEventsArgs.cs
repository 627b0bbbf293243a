using System;

using System.Collections.Generic;
using System.IO.Ports;

using System.Net.Sockets;
using WELVOLIA.Common;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Class to the receiving of a ticket event.
  /// </summary>
  public class TicketReceived : EventArgs,IScanned
  {
    // Attributes
    Int64 m_validation_number;
    /// <summary>
    /// Amount holds the ten-digit amount parsed from a ticket message, as a whole number without
    /// decimal separator.
    /// </summary>
    Int64 m_amount;

    #region Properties

    /// <summary>
    /// Gets the validation number.
    /// </summary>
    public Int64 ValidationNumber
    {
      get { return m_validation_number; }
      set { m_validation_number = value; }
    }
    /// <summary>
    /// Gets the amount.
    /// </summary>
    public Int64 Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }
    #endregion

    public ScannedType GetScannedType()
    {
      return ScannedType.Tickets;
    }


  }

  /// <summary>
  /// Class to the receiving of a notes event.
  /// </summary>
  public class NotesReceived : EventArgs, IScanned
  {
    // Attributes
    private List<NoteReceived> m_notes;

    /// <summary>
    /// ISO code of the configured currency, not one read from the message.
    /// </summary>
    string m_iso_code;



    #region Properties

    /// <summary>
    /// Gets the iso code.
    /// </summary>
    public string IsoCode
    {
      get { return m_iso_code; }
      set { m_iso_code = value; }
    }

    /// <summary>
    /// Gets the list of notes received.
    /// </summary>
    public List<NoteReceived> Notes
    {
      // Stays null for a notes message in which no note was recognized.
      get { return m_notes; }
      set { m_notes = value; }
    }
    #endregion 

    public ScannedType GetScannedType()
    {
      return ScannedType.Currencies;
    }


  }

  /// <summary>
  /// Class to define a note.
  /// </summary>
  public class NoteReceived : EventArgs
  {
    // Attributes
    private Decimal m_denomination;
    /// <summary>
    /// Number of notes counted for one denomination.
    /// </summary>
    private Int32 m_quantity;

    #region Properties

    /// <summary>
    /// Gets the denomination.
    /// </summary>
    public Decimal Denomination
    {
      get { return m_denomination; }
      set { m_denomination = value; }
    }
    /// <summary>
    /// Gets the quantity.
    /// </summary>
    public Int32 Quantity
    {
      get { return m_quantity; }
      set { m_quantity = value; }
    }
    #endregion

  }

  /// <summary>
  /// Class that represents a information event.
  /// </summary>
  public class InformationReceived : EventArgs,IScanned
  {
    // Attributes
    private String m_message;
    /// <summary>
    /// Info text is only set for undefined currencies, as "id-quantity".
    /// </summary>
    private InformationType m_type;
    #region Properties

    /// <summary>
    /// Gets the InformationType
    /// </summary>
    public InformationType InformationType
    {
      get { return m_type; }
      set { m_type = value; }
    }

    /// <summary>
    /// Gets the information.
    /// </summary>
    public String Info
    {
      get { return m_message; }
      set { m_message = value; }
    }
    #endregion

    public ScannedType GetScannedType()
    {
      return ScannedType.Information;
    }
  }
  /// <summary>
  /// Class that represents an error event.
  /// </summary>
  public class ErrorReceived : EventArgs,IScanned
  {
    
    // Attributes
    private AlarmCode m_alarm_code;
    /// <summary>
    /// Severity comes from the optional denomination character of the device error.
    /// </summary>
    private AlarmSeverity m_severity;

    #region Properties
    /// <summary>
    /// Gets the alarm code.
    /// </summary>
    public AlarmCode AlarmCode
    {
      get { return m_alarm_code; }
      set { m_alarm_code = value; }
    }
    /// <summary>
    /// Gets the severity.
    /// </summary>
    public AlarmSeverity Severity
    {
      get { return m_severity; }
      set { m_severity = value; }
    }
    #endregion

    public ScannedType GetScannedType()
    {
      return ScannedType.Error;
    }
  }
}
