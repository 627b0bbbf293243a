/*
 * Logging wrapper around device calls. Each Call overload takes a method name and a LoggerService
 * delegate and returns an int, except the ticket overload, which returns bool with the same ref
 * parameters as ICommPoint.GetTicketInfo. CallSub mirrors Call for the sub device, and
 * CallSetEvent takes an event name and its Type. It extends ILogBuilder, so it also exposes the
 * StringBuilder and the append methods alongside LogMessage.
 */
using AxCOMMPOINTLib;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Services;
using System;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces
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
        int CallSub(string nameMethod, LoggerService.CallMethodEventInt callMethod);
        int CallSub(string nameMethod, string paramStringName, LoggerService.CallMethodEventString callMethod);
        void LogMessage(string message);
    }
}
