/*
 * Card payment terminal contract. InitDevice takes a cashier terminal and ReleaseDevice is its
 * counterpart; Pay, Cancel, Reverse and SendTransaction return success as a bool and give back a
 * PinPadResponse through an out parameter, while Read gives back a PinPadCard. NotifyResult takes
 * one response and returns another, and driver checks and installation, terminal id access and
 * type and mode queries sit alongside.
 */
using System;

namespace WELVOLIA.Common.PinPad
{
    public interface IPinPad
    {
        Boolean InitDevice(PinPadCashierTerminal PinPadCashierTerminal);

        Boolean ReleaseDevice();

        void ResetDevice();

        void StartTransaction();

        void EndTransaction();

        Boolean IsAvailable();

        /// <summary>
        /// The amount is a decimal and the control number a string; this same control number is
        /// what Cancel and Reverse take later.
        /// </summary>
        Boolean Pay(decimal Amount, String ControlNumber, out PinPadResponse PinPadResponse);

        Boolean Read(out PinPadCard PinPadCard);

        Boolean Cancel(string ControlNumber, string Reference, out PinPadResponse ResponseOut);

        Boolean Reverse(string ControlNumber, out PinPadResponse ResponseOut);

        Boolean SendTransaction(PinPadCard PinPadCard, Decimal Amount, String ControlNumber, out PinPadResponse PinPadResponse);

        Boolean NotifyResult(PinPadResponse ResponseIn, out PinPadResponse ResponseOut);

        PinPadType GetPinPadType();

        string GetPinPadMode();

        Boolean IsDriverInstalled();

        Boolean InstallDriver();

        string GetPinPadTerminalID();

        void SetPinPadTerminalID(string TerminalId);

        void Initialize();

        void ShowMessage();

    } // IPinPad
}
