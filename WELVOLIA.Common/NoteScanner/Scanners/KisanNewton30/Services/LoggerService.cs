/*
 * Wraps calls to device functions passed in as delegates and writes a brace-delimited record of
 * each call's name, inputs, result and outputs through an ILogBuilder. It also copies the device's
 * ref status back onto the shared CommPointContext. Most Call overloads read the port, handle or
 * machine status from that context, so the context must be set, by the first constructor or the
 * Context property, before they run. A second path tracks settings: LogChangeStatus compares
 * chosen context values with a private string snapshot, logs the ones that differ, then refreshes
 * the snapshot through ApplyChanges.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;


namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
  public class LoggerService : ILoggerService, ILogBuilder
  {
    #region "Class Visible,Internal"

    #region "Delegetes Events"
    /// <summary>
    /// Each device function takes a port name or a device handle, and the machine status passes by
    /// reference so the device can update it.
    /// </summary>
    public delegate int CallMethodEventString(string bsCommPort, ref int lpMachineState);
    public delegate int CallMethodEventInt(int lHandle, ref int lpMachineState);
    /// <summary>
    /// The counts travel as a ref object, so the callee can leave the passed object in place or
    /// hand back a different one.
    /// </summary>
    public delegate int CallMethodDenomiCountEvent(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);
    public delegate int CallMethodEventNone();
    /// <summary>
    /// Reports availability, serial number and bar code through its ref parameters and returns a
    /// bool.
    /// </summary>
    public delegate bool CallMethodEventTicketInfo(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode);
    public delegate void CallSetEventEvent();
    #endregion
    #endregion

    /// <summary>
    /// Holds, as strings, the context values last applied. Each property name must match a
    /// CommPointContext property for the reflection in HasChanges and ApplyChanges to reach it. All
    /// properties start null, so the first comparison counts any non-null context value as a
    /// change.
    /// </summary>
    private class PropertyContextValues
    {
      #region "Propierties"
      public string BarCodeLength { get; set; }
      public string BatchStackerNumber { get; set; }
      public string BatchStatus { get; set; }
      public string Baud { get; set; }
      public string CurrencyCashList { get; set; }
      public string CurrencyCode { get; set; }
      public string CurrencyCodeList { get; set; }
      public string DataBit { get; set; }
      public string DepositCounts { get; set; }
      public string DepositCountsATM { get; set; }
      public string DepositCountsTLR { get; set; }
      public string DepositCountsUNFIT { get; set; }
      public string DepositStatus { get; set; }
      public string DeviceModel { get; set; }
      public string FileAddress { get; set; }
      public string FlowControl { get; set; }
      public string FullStackerNumber { get; set; }
      public string FullStatus { get; set; }
      public string HopperStatus { get; set; }
      public string Parity { get; set; }
      public string RejectStackerStatus { get; set; }
      public string RemainStackerNumber { get; set; }
      public string SetEvent { get; set; }
      public string SimExeSW { get; set; }
      public string StackerStatus { get; set; }
      public string StopBit { get; set; }
      public string SubBaud { get; set; }
      public string SubDataBit { get; set; }
      public string SubFlowControl { get; set; }
      public string SubParity { get; set; }
      public string SubStopBit { get; set; }
      public string StackerStatusNumber { get; set; }
      public string ComPort { get; set; }
      public string SubComPort { get; set; }
      #endregion "Propierties"
    }

    #region  "Variables GLOBALS"
    /// <summary>
    /// Created only inside HasChanges, so an ApplyChanges call before any HasChanges call fails
    /// inside its try and copies nothing.
    /// </summary>
    private PropertyContextValues _contextValues;
    /// <summary>
    /// Set by any HasChanges call that finds a difference and cleared only after LogChangeStatus
    /// writes its record. Differences found by outside HasChanges calls therefore also make the
    /// next LogChangeStatus write.
    /// </summary>
    private bool           _any_change;
    private CommPointContext _context;
    #endregion

    /// <summary>
    /// Assigning this after the ILogBuilder or StringBuilder constructor supplies the context that
    /// the Call overloads and LogChangeStatus read.
    /// </summary>
    public CommPointContext Context 
    {
      get 
      {
        return _context;
      }
      set 
      {
        _context = value;
      }
    }

    private readonly ILogBuilder _log_builder;

    public ILogBuilder LogBuilder
    {
      get { return _log_builder; }
    }

    /// <summary>
    /// Taken from the log builder at construction. With LogBuilder it is the same buffer every
    /// logged line is added to.
    /// </summary>
    public StringBuilder StringBuilder { get; set; }

    // Constructor
    public LoggerService(CommPointContext Context, LogBuilder LogBuilder)
    {
      // Only this constructor sets the context; the other two leave it null until Context is
      // assigned.
      this._context = Context;
      this._log_builder = LogBuilder;

      this.StringBuilder = LogBuilder.StringBuilder;
    }

    // Constructor
    public LoggerService(ILogBuilder LogBuilder)
    {
      this._log_builder = LogBuilder;

      this.StringBuilder = LogBuilder.StringBuilder;
    }

    // Constructor
    public LoggerService(StringBuilder stringBuilder) : this(new LogBuilder(stringBuilder)) {}

    //Call Method
    public int Call(string nameMethod, string paramStringName, CallMethodEventString callMethod)
    {
      // The record is left open: this overload writes no closing line, so the caller appends '},'
      // after any lines of its own.
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("  Type:'CallMethod',");

      _log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
      // The logged name comes from the caller, but the value sent is the context's ComPort.
      _log_builder.AppendLine($"  Param1: {{ Modifier:'In', Type:'{ typeof(string) }', Name:'{ paramStringName }', Value:'{ _context.ComPort }'}},");
      _log_builder.AppendLine($"  Param2In: {{ Modifier:'RefIn', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}},");
      
      // A property can't be passed by ref, so the status goes through a local and is written back
      // after the call. Param2Out then shows the device's value.
      int _returnStatus = _context.StatusMachine;
      var callResult = callMethod(_context.ComPort, ref _returnStatus);

      _context.StatusMachine = _returnStatus;

      _log_builder.AppendLine($"  Result: {{ Type:'{ typeof(int) }', Value:'{ callResult }'}},");
      _log_builder.AppendLine($"  Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}}");
      return callResult;
    }

    //Call Method
    public bool Call(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode, CallMethodEventTicketInfo callMethod)
    {
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("   DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("   Type:'CallMethod',");

      _log_builder.AppendLine("   NameMethod:'GetTicketInfo',");
      _log_builder.AppendLine($"   Param1: {{ Modifier:'In', Type:'{ typeof(int) }', Name:'lIndex', Value:'{ lIndex }'}},");
      _log_builder.AppendLine($"   Param2In: {{ Modifier:'RefIn', Type:'{ typeof(short) }', Name:'sAvailable', Value:'{ sAvailable }'}},");
      _log_builder.AppendLine($"   Param3In: {{ Modifier:'RefIn', Type:'{ typeof(int) }', Name:'lSerialNumber', Value:'{ lSerialNumber }'}},");
      _log_builder.AppendLine($"   Param4In: {{ Modifier:'RefIn', Type:'{ typeof(string) }', Name:'bstrBarCode', Value:'{ bstrBarCode }'}},");
      
      // The caller's own variables are passed by ref, so the device's outputs reach the caller
      // directly and the lines after the call show them.
      var callResult = callMethod(lIndex, ref sAvailable, ref lSerialNumber, ref bstrBarCode);

      _log_builder.AppendLine($"   Result: {{ Type:'{ typeof(bool) }', Value:'{ callResult.ToString() }'}},");
      _log_builder.AppendLine($"   Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(short) }', Name:'sAvailable', Value:'{ sAvailable }'}}");
      _log_builder.AppendLine($"   Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(int) }', Name:'lSerialNumber', Value:'{ lSerialNumber }'}}");
      _log_builder.AppendLine($"   Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(string) }', Name:'bstrBarCode', Value:'{ bstrBarCode }'}}");
      
      // Unlike the int-returning overloads, this one closes its own record.
      _log_builder.AppendLine("},");
      return callResult;
    }

    public void LogMessage(string message)
    {
      // Writes a complete record in one go, with its closing line.
      _log_builder.AppendLine("{");

      _log_builder.AppendLine("   DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine($"   Type:'Message',");
      _log_builder.AppendLine($"   Message: { message },");

      _log_builder.AppendLine("},");
    }


     
    //Call Method
    public int Call(string nameMethod, CallMethodEventNone callMethod)
    {
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("  Type:'CallMethod',");

      _log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");

      int _returnStatus = _context.StatusMachine;
      // The function takes no arguments, so only the name and the result are logged.
      var callResult = callMethod();

      _context.StatusMachine = _returnStatus;

      _log_builder.AppendLine($"  Result: {{ Type:'{ typeof(int) }', Value:'{ callResult }'}},");

      return callResult;
    }

    //Call Method
    public int Call(string nameMethod, CallMethodEventInt callMethod)
    {
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("  Type:'CallMethod',");

      _log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
      _log_builder.AppendLine($"  Param1: {{ Modifier:'In', Type:'{ typeof(int) }', Name:'lHandle', Value:'{ _context.HandleDevice }'}},");
      _log_builder.AppendLine($"  Param2In: {{ Modifier:'RefIn', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}},");
      
      int _returnStatus = _context.StatusMachine;
      // Passes whatever HandleDevice holds as the handle, and the status round-trips through a
      // local as in the port overload.
      var callResult = callMethod(_context.HandleDevice, ref _returnStatus);

      _context.StatusMachine = _returnStatus;
      _log_builder.AppendLine($"  Result: {{ Type:'{ typeof(int) }', Value:'{ callResult }'}},");
      _log_builder.AppendLine($"  Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}}");
      
      return callResult;
    }

    // Method Event
    public int Call(string nameMethod, CallMethodDenomiCountEvent callMethod)
    {
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("  Type:'CallMethod',");

      _log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
      _log_builder.AppendLine($"  Param1: {{ Modifier:'In', Type:'{ typeof(int) }', Name:'lHandle', Value:'{ _context.HandleDevice }'}},");
      
      // VariantWrapper makes COM interop pass the 96-slot int array as a by-reference VARIANT, so
      // the device can fill it or put another value in its place.
      object value = new VariantWrapper(new int[96]);

      int[] denomiCountArrayInt;
      // The wrapped array is converted before the call, so 96 zeros are logged ('0,0,...,0') and
      // that same array is kept in denomiCountArrayInt.
      _log_builder.AppendLine($"  Param2In: {{ Modifier:'RefIn', Type:'{ typeof(object) }', Name:'lpsaryDnmCount', Value:'{ ConvertObjectArrayIntToString(((VariantWrapper)value).WrappedObject, out denomiCountArrayInt) }'}},");

      _log_builder.AppendLine($"  Param3In: {{ Modifier:'RefIn', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}},");
      
      int _returnStatus = _context.StatusMachine;
      // The object is passed as value itself, so any replacement the device makes is seen in value
      // afterwards.
      var callResult = callMethod(_context.HandleDevice, ref value, ref _returnStatus);

      _log_builder.AppendLine($"  Result: {{ Type:'{ typeof(int) }', Value:'{ callResult }'}},");

      _context.StatusMachine = _returnStatus;
      // DenomiCount is set from the array taken before the call, and replaced below by the
      // array the device returned when that one converts.
      _context.DenomiCount = denomiCountArrayInt;

      // Here value itself is converted. If it still holds the VariantWrapper, the int[] cast
      // fails, the text is 'object_no_casting' and the out array is null, so DenomiCount keeps the
      // pre-call array. If the call put an int[] in value, that array replaces it.
      _log_builder.AppendLine($"  Param2Out: {{ Modifier:'RefOut', Type:'{ typeof(object) }', Name:'lpsaryDnmCount', Value:'{ ConvertObjectArrayIntToString(value, out denomiCountArrayInt) }'}},");
      if (denomiCountArrayInt != null)
      {
        _context.DenomiCount = denomiCountArrayInt;
      }
      _log_builder.AppendLine($"  Param3Out: {{ Modifier:'RefOut', Type:'{ typeof(int) }', Name:'statusMachine', Value:'{ _context.StatusMachine }'}}");
      
      return callResult;
    }

    //Call Method
    public void CallSetEvent(string nameEvent, Type typeEvent, CallSetEventEvent setEvent)
    {
      _log_builder.AppendLine("{");
      _log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
      _log_builder.AppendLine("  Type:'SetEvent',");


      _log_builder.AppendLine("  NameEvent:'" + nameEvent + "',");
      
      // The name is logged before setEvent runs and the type after it, so if setEvent throws the
      // record has no type line and no closing line.
      setEvent();

      _log_builder.AppendLine("  TypeEvent: { Type:'" + typeEvent.ToString() + "'}");
      _log_builder.AppendLine("},");
    }

    // Detecta los cambios en los atributos de contexto
    public bool HasChanges(string nameProperty, string currentValue)
    {
      try
      {
        if (_contextValues == null)
          _contextValues = new PropertyContextValues();

        // Strings compare by value: a snapshot 'COM1' against a current 'COM1' is no change, and
        // against 'COM2' it is one. For a name not in PropertyContextValues, GetProperty returns
        // null and the exception reaches the catch, which reports a change without setting
        // _any_change.
        var someChange = (string)typeof(PropertyContextValues).GetProperty(nameProperty).GetValue(_contextValues, null) != currentValue;
        // The flag only goes from false to true here; a later matching value never clears it.
        _any_change = someChange ? true : _any_change;
        return someChange;
      }
      catch { }

      return true;
    }

    //Aplica cambios en los nuevos valores de contexto
    public bool ApplyChanges()
    {
      try
      {
        foreach (var pp in typeof(PropertyContextValues).GetProperties())
        {
          // Only snapshot properties with a same-named context property are copied; the others
          // keep their old values.
          var cp = _context.GetType().GetProperty(pp.Name);
          if (cp != null)
          {
            // Values are stored through ToString. A null context value throws, and the catch then
            // ends the loop, so properties not yet reached keep their old values while the method
            // still returns true.
            string value = cp.GetValue(_context, null).ToString();
            pp.SetValue((_contextValues), value, null);
          }
        }
      }
      catch { }

      return true;
    }

    // Logging de los cambios de context
    public void LogChangeStatus()
    {

      // The list begins with the record header, the changed properties come next and the closing
      // lines last, so the whole record goes out in one Append.
      List<String> lines = new List<String> {
        "{",
        "  Type:'ContextChanged',",
        "  Properties :  [",
      };

      // Only these six settings are checked, though the snapshot holds more. Each OldValue is read
      // from the snapshot as its line is built.
      if (HasChanges("Baud", _context.Baud))
        lines.Add($"        {{ Type: 'string', PropertyName: 'Baud',                 NewValue:'{ _context.Baud }'  OldValue:'{ _contextValues.Baud }'}},");
      
      if (HasChanges("CurrencyCode", _context.CurrencyCode))
        lines.Add($"        {{ Type: 'string', PropertyName: 'CurrencyCode',         NewValue:'{ _context.CurrencyCode }'  OldValue:'{ _contextValues.CurrencyCode }'}},");
      if (HasChanges("DataBit", _context.DataBit))
        lines.Add($"        {{ Type: 'string', PropertyName: 'DataBit',              NewValue:'{ _context.DataBit }'  OldValue:'{ _contextValues.DataBit }'}},");
      if (HasChanges("Parity", _context.Parity))
        lines.Add($"        {{ Type: 'string', PropertyName: 'Parity',               NewValue:'{ _context.Parity }'  OldValue:'{ _contextValues.Parity }'}},");
      if (HasChanges("StopBit", _context.StopBit))
        lines.Add($"        {{ Type: 'string', PropertyName: 'StopBit',              NewValue:'{ _context.StopBit }'  OldValue:'{ _contextValues.StopBit }'}},");
      if (HasChanges("ComPort", _context.ComPort))
        lines.Add($"        {{ Type: 'string', PropertyName: 'ComPort',              NewValue:'{ _context.ComPort }'  OldValue:'{ _contextValues.ComPort }'}},");

      lines.Add("   ],");
      lines.Add("},");

      // Must run after the lines are built, because it overwrites the snapshot that the OldValue
      // texts read.
      ApplyChanges();

      if (this._any_change)
      {
        // The timestamp goes in as the second line, after the opening brace, and only when
        // something changed. An unchanged context writes nothing.
        lines.Insert(1, "  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
        // Written through the context's logger service rather than through this instance's own
        // builder.
        this._context.LoggerService.Append(lines);
        this._any_change = false;
      }

    }

    /// <summary>
    /// Returns 'null' for null input and 'object_no_casting' for any object that is not an int[].
    /// An int[] gives its comma-joined values: {3,0,7} gives '3,0,7' and an empty array gives ''.
    /// The out array is set only when the cast succeeds.
    /// </summary>
    private string ConvertObjectArrayIntToString(object denomiCount, out int[] denomiCountArrayInt)
    {
      denomiCountArrayInt = null;
      string tmpDenomiCount = "";

      if (denomiCount != null)
        tmpDenomiCount = "object_no_casting";

      else
        return "null";

      try
      {
        // A failed cast throws before the assignment, so the out array stays null.
        denomiCountArrayInt = (int[])denomiCount;
        var result = new StringBuilder();

        for (int i = 0; i < denomiCountArrayInt.Length; i++)
        {
          result.Append(denomiCountArrayInt[i]);
          if (i < denomiCountArrayInt.Length - 1)
            result.Append(",");
        }

        tmpDenomiCount = result.ToString();
      }

      catch { }

      return tmpDenomiCount;
    }
 
    /// <summary>
    /// AppendLine and Append let LoggerService act as an ILogBuilder by forwarding to the wrapped
    /// builder.
    /// </summary>
    public void AppendLine(string text)
    {
      this._log_builder.AppendLine(text);
    }

    public void Append(IList<string> lines)
    {
      this._log_builder.Append(lines);
    }
  }
}
