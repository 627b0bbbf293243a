/*
 * Same logging wrapper as the other scanner's ILoggerService, using the LoggerService delegate
 * types from this namespace's Services, but with no CallSub overloads, so sub-device calls have no
 * entry here. Each Call takes a method name and a delegate and returns an int, except the ticket
 * overload, which returns bool.
 */
using AxCOMMPOINTLib;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services;
using System;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces
{
    public interface ILoggerService : ILogBuilder
    {
        CommPointContext Context { get; set; }

        void LogChangeStatus();
        int Call(string nameMethod, LoggerService.CallMethodEventInt callMethod);
        int Call(string nameMethod, LoggerService.CallMethodDenomiCountEvent callMethod);
        int Call(string nameMethod, LoggerService.CallMethodEventNone callMethod);
        int Call(string nameMethod, string paramStringName, LoggerService.CallMethodEventString callMethod);
        bool Call(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode, LoggerService.CallMethodEventTicketInfo callMethod);
        void CallSetEvent(string nameEvent, Type typeEvent, LoggerService.CallSetEventEvent setEvent);
        void LogMessage(string message);
    }
}
