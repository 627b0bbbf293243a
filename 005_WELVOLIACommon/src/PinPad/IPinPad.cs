using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// Interface for handling PinPad
  /// </summary>
  public interface IPinPad
  {
    /// <summary>
    /// Handle Init of device
    /// </summary>
    Boolean            InitDevice(PinPadCashierTerminal PinPadCashierTerminal);

    /// <summary>
    /// Handle Release of device
    /// </summary>
    Boolean            ReleaseDevice();

    /// <summary>
    /// Handle Reset of device
    /// </summary>
    void               ResetDevice();

    /// <summary>
    /// Device is available
    /// </summary>
    Boolean            IsAvailable();

    /// <summary>
    /// Handle Pay with device
    /// </summary>
    Boolean            Pay(Decimal Amount, String ControlNumber, out PinPadResponse PinPadResponse);

    /// <summary>
    /// Handle Read with device
    /// </summary>
    Boolean            Read(out PinPadCard PinPadCard);

    /// <summary>
    /// Handle Cancel with device
    /// </summary>
    Boolean            Cancel(String ControlNumber, out PinPadResponse ResponseOut);

    /// <summary>
    /// Handle Reverse with device
    /// </summary>
    Boolean            Reverse(String ControlNumber, out PinPadResponse ResponseOut);


    /// <summary>
    /// Sends a payment for a card already read, under the given control number; returns the reply
    /// through PinPadResponse.
    /// </summary>
    Boolean            SendTransaction(PinPadCard          PinPadCard, 
                                       Decimal             Amount, 
                                       String              ControlNumber, 
                                       out PinPadResponse  PinPadResponse);

    /// <summary>
    /// Passes a reply back to the device and returns the device's answer.
    /// </summary>
    Boolean            NotifyResult(PinPadResponse  ResponseIn, 
                                    out PinPadResponse ResponseOut);

    /// <summary>
    /// Device kind of this implementation.
    /// </summary>
    PinPadType         GetPinPadType();

    /// <summary>
    /// Current mode as text.
    /// </summary>
    String             GetPinPadMode();

    /// <summary>
    /// Reports whether the device driver is present.
    /// </summary>
    Boolean IsDriverInstalled();

    /// <summary>
    /// Installs the driver and returns whether it succeeded.
    /// </summary>
    Boolean InstallDriver();

    /// <summary>
    /// Terminal id set with SetPinPadTerminalID.
    /// </summary>
    String GetPinPadTerminalID();

    void SetPinPadTerminalID(String TerminalId);

    /// <summary>
    /// Marks the start of a transaction; pair each call with EndTransaction.
    /// </summary>
    void StartTransaction();

    void EndTransaction();

    /// <summary>
    /// Initialize takes no device settings; InitDevice takes the cashier terminal.
    /// </summary>
    void Initialize();

  }
}
