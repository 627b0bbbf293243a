/*
 * Generic factory filling a ReservedTerminalResponse<T> with the given result, code, message,
 * success flag and extended message.
 */
using System;

namespace WELVOLIA.Common.ReservedTerminal
{

    public class ReservedTerminalResponseFactory<T>
    {
        /// <summary>
        /// MessageExtended defaults to an empty string, not null, when omitted.
        /// </summary>
        public static ReservedTerminalResponse<T> Create(T result, Int32 code, String message, Boolean success, String messageExtended="")
        {
            return new ReservedTerminalResponse<T>()
            {
                Code = code
                ,
                Message = message
                ,
                Success = success
                ,
                Result = result,
                MessageExtended = messageExtended
            };
        }
    }

}
