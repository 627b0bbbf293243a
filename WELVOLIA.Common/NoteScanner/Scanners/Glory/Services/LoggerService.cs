/*
 * Records calls into a device interface as brace-delimited text blocks in a log builder, holding
 * the arguments, the return value and the by-ref values after the call. Most Call and CallSub
 * overloads read a port name or device handle and the machine status from a CommPointContext, pass
 * them to the supplied delegate, and write the updated status back into that context. The
 * denomination overload also stores the returned counts in the context. LogChangeStatus compares
 * the context with a private snapshot of string values and logs each property that differs. It
 * then refreshes the snapshot through ApplyChanges, so the next check reports only newer changes.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Services
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

	/// <summary>
	/// Acts both as the logging service and as an ILogBuilder, so it can be handed to code that
	/// expects a builder while still writing into the same wrapped builder.
	/// </summary>
	public class LoggerService : ILoggerService, ILogBuilder
	{
		/// <summary>
		/// Snapshot of context property values, all held as strings, taken at the last
		/// ApplyChanges; null until the first HasChanges call creates it, so every property
		/// compares against null on the first check.
		/// </summary>
		private PropertyContextValues _contextValues;

		/// <summary>
		/// Set by HasChanges when a value differs from the snapshot; LogChangeStatus emits its
		/// block only when this is true and clears it afterwards. Because HasChanges is public, an
		/// outside call to it can also set this and make the next LogChangeStatus emit.
		/// </summary>
		private bool _any_change;

		/// <summary>
		/// Context that the call wrappers read arguments from and write results into;
		/// LogChangeStatus also sends its change blocks through this context's LoggerService.
		/// </summary>
		private CommPointContext _context;

		/// <summary>
		/// Destination for every line this class writes; fixed at construction.
		/// </summary>
		private readonly ILogBuilder _log_builder;

		/// <summary>
		/// Can be replaced at any time; later calls read from and write into the new context.
		/// </summary>
		public CommPointContext Context
		{
			get
			{
				return this._context;
			}

			set
			{
				this._context = value;
			}
		}

		public ILogBuilder LogBuilder
		{
			get
			{
				return this._log_builder;
			}
		
		}

		/// <summary>
		/// Holds the StringBuilder instance the wrapped builder exposed at construction; assigning
		/// a new one here does not redirect the wrapped builder, which all writes of this class
		/// still go through.
		/// </summary>
		public StringBuilder StringBuilder
		{
			get;
			set;
		}

		/// <summary>
		/// Takes the concrete LogBuilder and the context together, so the call wrappers can be used
		/// immediately.
		/// </summary>
		public LoggerService(
			CommPointContext Context, 
			LogBuilder LogBuilder)
		{
			this._context = Context;
			this._log_builder = LogBuilder;
			this.StringBuilder = LogBuilder.StringBuilder;
		}

		/// <summary>
		/// Leaves the context null, so Context must be assigned before any member that reads it
		/// (the port and handle overloads, the denomination overload, LogChangeStatus), otherwise
		/// those members throw a NullReferenceException.
		/// </summary>
		public LoggerService(ILogBuilder LogBuilder)
		{
			this._log_builder = LogBuilder;
			this.StringBuilder = LogBuilder.StringBuilder;
		}

		/// <summary>
		/// Wraps a raw StringBuilder in a new LogBuilder and chains to the interface constructor,
		/// so the context is null here as well.
		/// </summary>
		public LoggerService(StringBuilder stringBuilder)
			: this((ILogBuilder)new LogBuilder(stringBuilder))
		{

		}

		/// <summary>
		/// Device function that takes a port name and updates the machine status by reference,
		/// returning an int code.
		/// </summary>
		public delegate int CallMethodEventString(string bsCommPort, ref int lpMachineState);
		/// <summary>
		/// Writes the block header and input values, calls the delegate with the context's ComPort
		/// and a copy of the status, then copies the updated status back and logs the result and
		/// output status. paramStringName only labels the first parameter in the log. If the
		/// delegate throws, only the header lines are written and the context status stays
		/// unchanged.
		/// </summary>
		public int Call(string nameMethod, string paramStringName, CallMethodEventString callMethod)
		{
			this._log_builder.AppendLine("{");
			// Local time at second precision, so calls within the same second share a timestamp.
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
			this._log_builder.AppendLine("  Param1: { Modifier:'In', Type:'" + typeof(string) + "', Name:'" + paramStringName + "', Value:'" + this._context.ComPort + "'},");
			this._log_builder.AppendLine("  Param2In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'},");

			// A property cannot be passed by ref, so the status goes through a local and is
			// written back to the context after the call.
			int iStatusMachine = this._context.StatusMachine;
			int iReturn = callMethod(this._context.ComPort, ref iStatusMachine);
			this._context.StatusMachine = iStatusMachine;
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");
			this._log_builder.AppendLine("  Param2Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'}");

			return iReturn;
		}

		/// <summary>
		/// Same sequence as the port-based Call, but uses the context's SubComPort for both the
		/// logged value and the delegate argument; the shared StatusMachine is still the one
		/// updated.
		/// </summary>
		public int CallSub(string nameMethod, string paramStringName, CallMethodEventString callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
			this._log_builder.AppendLine("  Param1: { Modifier:'In', Type:'" + typeof(string) + "', Name:'" + paramStringName + "', Value:'" + this._context.SubComPort + "'},");
			this._log_builder.AppendLine("  Param2In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'},");

			int iStatusMachine = this._context.StatusMachine;
			int iReturn = callMethod(this._context.SubComPort, ref iStatusMachine);
			this._context.StatusMachine = iStatusMachine;
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");
			this._log_builder.AppendLine("  Param2Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'}");

			return iReturn;
		}

		/// <summary>
		/// Ticket lookup that fills availability, serial number and bar code through ref arguments
		/// and returns a bool.
		/// </summary>
		public delegate bool CallMethodEventTicketInfo(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode);
		/// <summary>
		/// Unlike the port-based overloads, every argument comes from the caller and the context is
		/// not touched. The ref values are logged before and after the delegate, so the block shows
		/// what it changed. The caller sees those updates through its own variables. The logged
		/// method name is fixed.
		/// </summary>
		public bool Call(
			int lIndex,
			ref short sAvailable,
			ref int lSerialNumber,
			ref string bstrBarCode,
			CallMethodEventTicketInfo callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("   DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("   Type:'CallMethod',");
			this._log_builder.AppendLine("   NameMethod:'GetTicketInfo',");
			this._log_builder.AppendLine("   Param1: { Modifier:'In', Type:'" + typeof(int) + "', Name:'lIndex', Value:'" + lIndex + "'},");
			this._log_builder.AppendLine("   Param2In: { Modifier:'RefIn', Type:'" + typeof(short) + "', Name:'sAvailable', Value:'" + sAvailable + "'},");
			this._log_builder.AppendLine("   Param3In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'lSerialNumber', Value:'" + lSerialNumber + "'},");
			this._log_builder.AppendLine("   Param4In: { Modifier:'RefIn', Type:'" + typeof(string) + "', Name:'bstrBarCode', Value:'" + bstrBarCode + "'},");

			// The caller's ref variables are passed straight through, with no local copies.
			bool bReturn = callMethod(lIndex, ref sAvailable, ref lSerialNumber, ref bstrBarCode);

			this._log_builder.AppendLine("   Result: { Type:'" + typeof(bool) + "', Value:'" + bReturn.ToString() + "'},");
			this._log_builder.AppendLine("   Param2Out: { Modifier:'RefOut', Type:'" + typeof(short) + "', Name:'sAvailable', Value:'" + sAvailable + "'}");
			this._log_builder.AppendLine("   Param2Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'lSerialNumber', Value:'" + lSerialNumber + "'}");
			this._log_builder.AppendLine("   Param2Out: { Modifier:'RefOut', Type:'" + typeof(string) + "', Name:'bstrBarCode', Value:'" + bstrBarCode + "'}");
			this._log_builder.AppendLine("},");

			return bReturn;
		}

		/// <summary>
		/// The message is inserted without quotes, so any quoting or escaping must already be in
		/// the text.
		/// </summary>
		public void LogMessage(string message)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("   DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("   Type:'Message',");
			this._log_builder.AppendLine("   Message: " + message + ",");
			this._log_builder.AppendLine("},");
		}

		public delegate int CallMethodEventNone();
		/// <summary>
		/// For delegates with no arguments: no input values are logged, only the method name and
		/// the integer result.
		/// </summary>
		public int Call(string nameMethod, CallMethodEventNone callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");

			int iStatusMachine = this._context.StatusMachine;
			int iReturn = callMethod();
			this._context.StatusMachine = iStatusMachine;
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");

			return iReturn;
		}

		/// <summary>
		/// Handle-based device function: an int handle in, machine status by reference.
		/// </summary>
		public delegate int CallMethodEventInt(int lHandle, ref int lpMachineState);
		/// <summary>
		/// Same logging and write-back sequence as the port-based Call, with the context's
		/// HandleDevice as the argument.
		/// </summary>
		public int Call(string nameMethod, CallMethodEventInt callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
			this._log_builder.AppendLine("  Param1: { Modifier:'In', Type:'" + typeof(int) + "', Name:'lHandle', Value:'" + this._context.HandleDevice + "'},");
			this._log_builder.AppendLine("  Param2In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'},");

			int iStatusMachine = this._context.StatusMachine;
			int iReturn = callMethod(this._context.HandleDevice, ref iStatusMachine);
			this._context.StatusMachine = iStatusMachine;
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");
			this._log_builder.AppendLine("  Param2Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'}");

			return iReturn;
		}

		/// <summary>
		/// Sub-device variant: passes HandleSubDevice and labels the block CallSubMethod, while the
		/// status still goes to the single shared StatusMachine.
		/// </summary>
		public int CallSub(string nameMethod, CallMethodEventInt callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallSubMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
			this._log_builder.AppendLine("  Param1: { Modifier:'In', Type:'" + typeof(int) + "', Name:'lHandlet', Value:'" + this._context.HandleSubDevice + "'},");
			this._log_builder.AppendLine("  Param2In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'},");

			int iStatusMachine = this._context.StatusMachine;
			int iReturn = callMethod(this._context.HandleSubDevice, ref iStatusMachine);
			this._context.StatusMachine = iStatusMachine;
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");
			this._log_builder.AppendLine("  Param2Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'}");

			return iReturn;
		}

		/// <summary>
		/// Handle-based function that also returns denomination counts through a by-reference
		/// object.
		/// </summary>
		public delegate int CallMethodDenomiCountEvent(int lHandle, ref Object lpsaryDnmCount, ref int lpMachineState);
		/// <summary>
		/// Passes the main device handle, a boxed count array and the status. Afterwards it stores
		/// the status in the context, and stores the counts in DenomiCount when the returned object
		/// is an int array.
		/// </summary>
		public int Call(string nameMethod, CallMethodDenomiCountEvent callMethod)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'CallMethod',");
			this._log_builder.AppendLine("  NameMethod:'" + nameMethod + "',");
			this._log_builder.AppendLine("  Param1: { Modifier:'In', Type:'" + typeof(int) + "', Name:'lHandle', Value:'" + this._context.HandleDevice + "'},");

			// The 96-slot int array is wrapped in a VariantWrapper so COM interop marshals it as a
			// by-reference variant; the first conversion logs its initial values and keeps a
			// reference to this array in lpsaryDnmCountArrayInt.
			Object lpsaryDnmCountObject = new VariantWrapper(new int[96]);
			int[] lpsaryDnmCountArrayInt;
			this._log_builder.AppendLine("  Param2In: { Modifier:'RefIn', Type:'" + typeof(Object) + "', Name:'lpsaryDnmCount', Value:'" + ConvertObjectArrayIntToString(((VariantWrapper)lpsaryDnmCountObject).WrappedObject, out lpsaryDnmCountArrayInt) + "'},");
			this._log_builder.AppendLine("  Param3In: { Modifier:'RefIn', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'},");

			int iStatusMachine = this._context.StatusMachine;
			// The delegate may replace the object in lpsaryDnmCountObject, and the second
			// conversion inspects whatever object it holds afterwards.
			int iReturn = callMethod(this._context.HandleDevice, ref lpsaryDnmCountObject, ref iStatusMachine);
			this._log_builder.AppendLine("  Result: { Type:'" + typeof(int) + "', Value:'" + iReturn + "'},");
			this._context.StatusMachine = iStatusMachine;
			// DenomiCount first gets the pre-call 96-slot array, so it is still set if the
			// returned object cannot be read as int[].
			this._context.DenomiCount = lpsaryDnmCountArrayInt;
			// The conversion gives "null" for a null object and "object_no_casting" for anything
			// that is not an int[], such as an unchanged VariantWrapper, leaving the out array
			// null; only a real int[] replaces DenomiCount below.
			this._log_builder.AppendLine("  Param2Out: { Modifier:'RefOut', Type:'" + typeof(Object) + "', Name:'lpsaryDnmCount', Value:'" + ConvertObjectArrayIntToString(lpsaryDnmCountObject, out lpsaryDnmCountArrayInt) + "'},");
			if (lpsaryDnmCountArrayInt != null)
			{
				this._context.DenomiCount = lpsaryDnmCountArrayInt;
			}
			this._log_builder.AppendLine("  Param3Out: { Modifier:'RefOut', Type:'" + typeof(int) + "', Name:'statusMachine', Value:'" + this._context.StatusMachine + "'}");

			return iReturn;
		}

		public delegate void CallSetEventEvent();
		/// <summary>
		/// Logs the name, then invokes setEvent, then writes the event type and the closing line.
		/// If setEvent throws, the block has no TypeEvent or closing line. typeEvent must be
		/// non-null because ToString is called on it.
		/// </summary>
		public void CallSetEvent(string nameEvent, Type typeEvent, CallSetEventEvent setEvent)
		{
			this._log_builder.AppendLine("{");
			this._log_builder.AppendLine("  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
			this._log_builder.AppendLine("  Type:'SetEvent',");
			this._log_builder.AppendLine("  NameEvent:'" + nameEvent + "',");
			setEvent();
			this._log_builder.AppendLine("  TypeEvent: { Type:'" + typeEvent.ToString() +  "'}");
			this._log_builder.AppendLine("},");
		}

		/// <summary>
		/// Returns true when the snapshot value of the named property differs in content from
		/// currentValue, and then sets _any_change. The property is found by reflection, so
		/// nameProperty must match a snapshot property name exactly. Any exception, such as an
		/// unknown name, is swallowed and true is returned without setting _any_change. Example:
		/// snapshot ComPort null and currentValue "COM3" gives true; both "COM3" gives false.
		/// </summary>
		public bool HasChanges(string nameProperty, string currentValue)
		{
			try
			{
				if (this._contextValues == null)
				{
					this._contextValues = new PropertyContextValues();
				}
				
				// Both sides are typed string, so != compares content, and null equals only null.
				if ((string)typeof(PropertyContextValues).GetProperty(nameProperty).GetValue(_contextValues,null) != currentValue)
				{
					this._any_change = true;
					return true;
				}

				return false;
			}
			catch {}
			
			return true;
		}

		/// <summary>
		/// Copies into the snapshot every context property whose name matches a snapshot property,
		/// converting each value with ToString, and always reports true. Any exception is swallowed
		/// and ends the loop, such as a null context value, a null snapshot or a null context.
		/// Properties not yet visited then keep their previous snapshot.
		/// </summary>
		public bool ApplyChanges()
		{
			try
			{
				PropertyInfo[] properties = typeof(PropertyContextValues).GetProperties();
				foreach (PropertyInfo p in properties)
				{
					// Matched by name on the context's runtime type; snapshot properties with no
					// counterpart are skipped.
					PropertyInfo pContext = this._context.GetType().GetProperty(p.Name);
					if (pContext != null)
					{
						String value = pContext.GetValue(this._context, null).ToString();
						p.SetValue((Object)this._contextValues, value, null);
					}
				}	
			}
			catch { }
			return true;
		}

		/// <summary>
		/// Lists each tracked property whose current value, as a string, differs from the snapshot,
		/// with NewValue from the context and OldValue from the snapshot. It then refreshes the
		/// snapshot and emits only if something changed. Example: the first call with ComPort
		/// "COM3" lists ComPort with an empty OldValue, because concatenating null gives an empty
		/// string. A second call with nothing changed emits nothing.
		/// </summary>
		public void LogChangeStatus()
		{
			List<String> lines = new List<String>();
			
			lines.Add("{");
			lines.Add("  Type:'ContextChanged',");
			lines.Add("  Properties :  [");
			// The first HasChanges call creates the snapshot, so _contextValues is non-null when
			// the OldValue expressions below run.
			if (this.HasChanges("BatchStackerNumber", this._context.BatchStackerNumber))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'BatchStackerNumber',   NewValue:'" + this._context.BatchStackerNumber +
					  "'  OldValue:'" + this._contextValues.BatchStackerNumber + "'},");
			}
			// Non-string properties are compared through ToString, matching how ApplyChanges
			// stores them in the snapshot.
			if (this.HasChanges("BatchStatus", this._context.BatchStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'BatchStatus',          NewValue:'" + this._context.BatchStatus +
					  "'  OldValue:'" + this._contextValues.BatchStatus + "'},");
			}
			if (this.HasChanges("Baud", this._context.Baud))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'Baud',                 NewValue:'" + this._context.Baud +
					  "'  OldValue:'" + this._contextValues.Baud + "'},");
			}
			if (this.HasChanges("CurrencyCashList", this._context.CurrencyCashList))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'CurrencyCashList',     NewValue:'" + this._context.CurrencyCashList +
					  "'  OldValue:'" + this._contextValues.CurrencyCashList + "'},");
			}
			if (this.HasChanges("CurrencyCode", this._context.CurrencyCode))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'CurrencyCode',         NewValue:'" + this._context.CurrencyCode +
					  "'  OldValue:'" + this._contextValues.CurrencyCode + "'},");
			}
			if (this.HasChanges("CurrencyCodeList", this._context.CurrencyCodeList))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'CurrencyCodeList',     NewValue:'" + this._context.CurrencyCodeList +
					  "'  OldValue:'" + this._contextValues.CurrencyCodeList + "'},");
			}
			if (this.HasChanges("DataBit", this._context.DataBit))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'DataBit',              NewValue:'" + this._context.DataBit +
					  "'  OldValue:'" + this._contextValues.DataBit + "'},");
			}
			if (this.HasChanges("DepositCounts", this._context.DepositCounts))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'DepositCounts',        NewValue:'" + this._context.DepositCounts +
					  "'  OldValue:'" + this._contextValues.DepositCounts + "'},");
			}
			if (this.HasChanges("DepositCountsATM", this._context.DepositCountsATM))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'DepositCountsATM',     NewValue:'" + this._context.DepositCountsATM +
					  "'  OldValue:'" + this._contextValues.DepositCountsATM + "'},");
			}
			if (this.HasChanges("DepositCountsTLR", this._context.DepositCountsTLR))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'DepositCountsTLR',     NewValue:'" + this._context.DepositCountsTLR +
					  "'  OldValue:'" + this._contextValues.DepositCountsTLR + "'},");
			}
			if (this.HasChanges("DepositCountsUNFIT", this._context.DepositCountsUNFIT))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'DepositCountsUNFIT',   NewValue:'" + this._context.DepositCountsUNFIT +
					  "'  OldValue:'" + this._contextValues.DepositCountsUNFIT + "'},");
			}
			if (this.HasChanges("DepositStatus", this._context.DepositStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'DepositStatus',        NewValue:'" + this._context.DepositStatus +
					  "'  OldValue:'" + this._contextValues.DepositStatus + "'},");
			}
			if (this.HasChanges("DeviceModel", this._context.DeviceModel.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'DeviceModel',          NewValue:'" + this._context.DeviceModel +
					  "'  OldValue:'" + this._contextValues.DeviceModel + "'},");
			}
			if (this.HasChanges("FileAddress", this._context.FileAddress))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'FileAddress',          NewValue:'" + this._context.FileAddress +
					  "'  OldValue:'" + this._contextValues.FileAddress + "'},");
			}
			if (this.HasChanges("FlowControl", this._context.FlowControl))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'FlowControl',          NewValue:'" + this._context.FlowControl +
					  "'  OldValue:'" + this._contextValues.FlowControl + "'},");
			}
			if (this.HasChanges("FullStackerNumber", this._context.FullStackerNumber))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'FullStackerNumber',    NewValue:'" + this._context.FullStackerNumber +
					  "'  OldValue:'" + this._contextValues.FullStackerNumber + "'},");
			}
			if (this.HasChanges("FullStatus", this._context.FullStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'FullStatus',           NewValue:'" + this._context.FullStatus +
					  "'  OldValue:'" + this._contextValues.FullStatus + "'},");
			}
			if (this.HasChanges("HopperStatus", this._context.HopperStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'HopperStatus',         NewValue:'" + this._context.HopperStatus +
					  "'  OldValue:'" + this._contextValues.HopperStatus + "'},");
			}
			if (this.HasChanges("Parity", this._context.Parity))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'Parity',               NewValue:'" + this._context.Parity +
					  "'  OldValue:'" + this._contextValues.Parity + "'},");
			}
			if (this.HasChanges("RejectStackerStatus", this._context.RejectStackerStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'RejectStackerStatus',  NewValue:'" + this._context.RejectStackerStatus +
					  "'  OldValue:'" + this._contextValues.RejectStackerStatus + "'},");
			}
			if (this.HasChanges("RemainStackerNumber", this._context.RemainStackerNumber.ToString()))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'RemainStackerNumber',  NewValue:'" + this._context.RemainStackerNumber +
					  "'  OldValue:'" + this._contextValues.RemainStackerNumber + "'},");
			}
			if (this.HasChanges("SimExeSW", this._context.SimExeSW.ToString()))
			{
				lines.Add(
					  "        { Type: 'bool',   PropertyName: 'SimExeSW',             NewValue:'" + this._context.SimExeSW.ToString() +
					  "'  OldValue:'" + this._contextValues.SimExeSW + "'},");
			}
			if (this.HasChanges("StackerStatus", this._context.StackerStatus.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'StackerStatus',        NewValue:'" + this._context.StackerStatus +
					  "'  OldValue:'" + this._contextValues.StackerStatus + "'},");
			}
			if (this.HasChanges("StopBit", this._context.StopBit))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'StopBit',              NewValue:'" + this._context.StopBit +
					  "'  OldValue:'" + this._contextValues.StopBit + "'},");
			}
			if (this.HasChanges("SubBaud", this._context.SubBaud))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubBaud',              NewValue:'" + this._context.SubBaud +
					  "'  OldValue:'" + this._contextValues.SubBaud + "'},");
			}
			if (this.HasChanges("SubDataBit", this._context.SubDataBit))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubDataBit',           NewValue:'" + this._context.SubDataBit +
					  "'  OldValue:'" + this._contextValues.SubDataBit + "'},");
			}
			if (this.HasChanges("SubFlowControl", this._context.SubFlowControl))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubFlowControl',       NewValue:'" + this._context.SubFlowControl +
					  "'  OldValue:'" + this._contextValues.SubFlowControl + "'},");
			}
			if (this.HasChanges("SubParity", this._context.SubParity))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubParity',            NewValue:'" + this._context.SubParity +
					  "'  OldValue:'" + this._contextValues.SubParity + "'},");
			}
			if (this.HasChanges("BarCodeLength", this._context.BarCodeLength))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'BarCodeLength',        NewValue:'" + this._context.BarCodeLength +
					  "'  OldValue:'" + this._contextValues.BarCodeLength + "'},");
			}
			if (this.HasChanges("SubStopBit", this._context.SubStopBit))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubStopBit',           NewValue:'" + this._context.SubStopBit +
					  "'  OldValue:'" + this._contextValues.SubStopBit + "'},");
			}
			if (this.HasChanges("StackerStatusNumber", this._context.StackerStatusNumber))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'StackerStatusNumber',  NewValue:'" + this._context.StackerStatusNumber +
					  "'  OldValue:'" + this._contextValues.StackerStatusNumber + "'},");
			}
			if (this.HasChanges("ComPort", this._context.ComPort))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'ComPort',              NewValue:'" + this._context.ComPort +
					  "'  OldValue:'" + this._contextValues.ComPort + "'},");
			}
			if (this.HasChanges("SubComPort", this._context.SubComPort))
			{
				lines.Add(
					  "        { Type: 'string', PropertyName: 'SubComPort',           NewValue:'" + this._context.SubComPort +
					  "'  OldValue:'" + this._contextValues.SubComPort + "'},");
			}
			if (this.HasChanges("SetEvent", this._context.SetEvent.ToString()))
			{
				lines.Add(
					  "        { Type: 'int',    PropertyName: 'SetEvent',             NewValue:'" + this._context.SetEvent +
					  "'  OldValue:'" + this._contextValues.SetEvent + "'},");
			}
			lines.Add("   ],");
			lines.Add("},");

			// Must follow every comparison: it overwrites the snapshot, so running it earlier
			// would make each OldValue equal the new value and hide every change.
			this.ApplyChanges();
			
			StringBuilder sb = new StringBuilder();
			foreach (string line in lines)
			{
				sb.AppendLine(line.ToString());
			}

			// No block is emitted when nothing changed; the timestamp becomes the second line,
			// inserted only now, after all comparisons.
			if (this._any_change)
			{
				lines.Insert(1,"  DateTime:'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',");
				// Emits through the context's LoggerService rather than this instance's builder,
				// so the block goes wherever that service writes.
				this._context.LoggerService.Append(lines);
				this._any_change = false;
			}
		}
		/// <summary>
		/// Formats a possibly boxed int array for the log and returns the array when the cast
		/// works. A null object gives "null" and any object that is not an int[] gives
		/// "object_no_casting". An int[] such as {3,0,1} gives "3,0,1", and an empty one gives an
		/// empty string. The out array is null unless the cast succeeds.
		/// </summary>
		private string ConvertObjectArrayIntToString(Object denomiCount, out int[] denomiCountArrayInt)
		{
			denomiCountArrayInt = null;
			String lpsaryDnmCountToString = "";
			if (denomiCount != null)
			{
				lpsaryDnmCountToString = "object_no_casting";
			}
			else
			{
				return "null";
			}

			try
			{
				// A failed cast throws before the assignment, so the out value stays null and the
				// placeholder text is returned.
				denomiCountArrayInt = (int[])denomiCount;
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < denomiCountArrayInt.Length; i++)
				{
					sb.Append(denomiCountArrayInt[i]);
					// The separator goes only between elements, so there is no trailing comma.
					if (i < (denomiCountArrayInt.Length - 1))
					{
						sb.Append(",");
					}
				}
				lpsaryDnmCountToString = sb.ToString();
			}
			catch
			{
			}
			return lpsaryDnmCountToString;
		}

		/// <summary>
		/// ILogBuilder members forward unchanged to the wrapped builder.
		/// </summary>
		public void AppendLine(String text)
		{
			this._log_builder.AppendLine(text);
		}

		public void Append(IList<string> lines)
		{
			this._log_builder.Append(lines);
		}

		/// <summary>
		/// Last applied context values, all as strings, so each comparison is a plain string
		/// comparison; property names must match both the context's names and the names passed to
		/// HasChanges, since both sides are found by reflection.
		/// </summary>
		private class PropertyContextValues
		{
			public string BarCodeLength
			{
				get;
				set;
			}

			public string BatchStackerNumber
			{
				get;
				set;
			}

			public string BatchStatus
			{
				get;
				set;
			}

			public string Baud
			{
				get;
				set;
			}

			public string CurrencyCashList
			{
				get;
				set;
			}

			public string CurrencyCode
			{
				get;
				set;
			}

			public string CurrencyCodeList
			{
				get;
				set;
			}

			public string DataBit
			{
				get;
				set;
			}

			public string DepositCounts
			{
				get;
				set;
			}

			public string DepositCountsATM
			{
				get;
				set;
			}

			public string DepositCountsTLR
			{
				get;
				set;
			}

			public string DepositCountsUNFIT
			{
				get;
				set;
			}

			public string DepositStatus
			{
				get;
				set;
			}

			public string DeviceModel
			{
				get;
				set;
			}

			public string FileAddress
			{
				get;
				set;
			}

			public string FlowControl
			{
				get;
				set;
			}

			public string FullStackerNumber
			{
				get;
				set;
			}

			public string FullStatus
			{
				get;
				set;
			}

			public string HopperStatus
			{
				get;
				set;
			}

			public string Parity
			{
				get;
				set;
			}

			public string RejectStackerStatus
			{
				get;
				set;
			}

			public string RemainStackerNumber
			{
				get;
				set;
			}

			public string SetEvent
			{
				get;
				set;
			}

			public string SimExeSW
			{
				get;
				set;
			}

			public string StackerStatus
			{
				get;
				set;
			}

			public string StopBit
			{
				get;
				set;
			}

			public string SubBaud
			{
				get;
				set;
			}

			public string SubDataBit
			{
				get;
				set;
			}

			public string SubFlowControl
			{
				get;
				set;
			}

			public string SubParity
			{
				get;
				set;
			}

			public string SubStopBit
			{
				get;
				set;
			}

			public string StackerStatusNumber
			{
				get;
				set;
			}

			public string ComPort
			{
				get;
				set;
			}

			public string SubComPort
			{
				get;
				set;
			}
		}
	}
}
