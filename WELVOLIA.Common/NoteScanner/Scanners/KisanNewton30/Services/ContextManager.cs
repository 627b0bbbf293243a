using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Device;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Ejects;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Enable;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Recycler;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Resets;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Stackers;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Status;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Others;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;
using System.Threading;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
    /// <summary>
    /// Wraps one CommPointContext. Each operation runs a command through a new MethodInvoker and
    /// judges success only by the ErrorCode left on the context afterwards.
    /// </summary>
    public class ContextManager
    {
        /// <summary>
        /// Objeto de conexión
        /// </summary>
        readonly CommPointContext _context;

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="Context">Objeto de tipo CommPointContext con la estructura de la clase para la conexión</param>
        public ContextManager(CommPointContext Context)
        {
            _context = Context;
        }

        /// <summary>
        /// Initialise, Open and Configure all driver objects
        /// </summary>
        /// <param name="total_attemps">Total de attemptos de conexión</param>
        /// <returns>true o false </returns>
        public bool OpenConnection(int total_attemps = 1)
        {
            bool _bRet = false;
            _context.LoggerService.LogChangeStatus();
            // The order of these AppendLine calls defines the layout of the logged record, so
            // moving a step changes the log structure.
            _context.LoggerService.AppendLine("{ ScriptName : OpenConnection,  ");
            _context.LoggerService.AppendLine("  TotalAttemps : " + total_attemps + ",");
            _context.LoggerService.AppendLine("  Attemps : [ ");
            // With total_attemps of 0 or less, no attempt runs and false is returned.
            for (int TryCount = 0; TryCount < total_attemps; TryCount++)
            {
                _context.LoggerService.AppendLine("  { Attemp = " + (TryCount + 1) + ",");
                _context.LoggerService.AppendLine("    Steps: [");
                _bRet = this.OpenSerialPort();
                _context.LoggerService.AppendLine("  Online: { Value:'" + _bRet.ToString() + "'},");
                _context.LoggerService.AppendLine("     ],");

                // Success ends the loop, and COMMUNICATION_ERROR also stops it at once. Any other
                // error code leads to another attempt.
                if (_bRet || _context.ErrorCode == ENUM_RETURN_ERROR.COMMUNICATION_ERROR)
                {
                    break;
                }

                // Runs after every failed attempt, the last one included. Three attempts that fail
                // with a retryable error wait at least 3 × 2000 ms = 6 s in total.
                Thread.Sleep(2000);
            }

            _context.LoggerService.AppendLine("  Return : " + _bRet.ToString() + "},");
            return _bRet;
        } 

        /// <summary>
        /// Envía una cadena de caracteres onvertida en un Array de tipo String mandandola a través del puerto serie.
        /// </summary>
        /// <param name="BatchArrayItems">Array de tipo String que contiene los comandos a ejecutar.</param>
        /// <param name="ProtocolType">Enumerador que indica el tipo de comando a ejecutar.</param>
        /// <returns>Retorna verdadero en caso de que el comando se ejecute correctamente o falso en caso contrario.</returns>
        public bool SendBatch(string[] BatchArrayItems, ENUM_PROTOCOL_TYPE ProtocolType)
        {
            bool _bRet = false;

            _context.LoggerService.LogChangeStatus();
            _context.LoggerService.AppendLine("{ ScriptName : SendBatch, ");
            var invoker = new MethodInvoker(_context);
            invoker.Invoke(new SendBatchCommand(_context, BatchArrayItems, ProtocolType));
            _context.LoggerService.AppendLine("  Return : " + _bRet.ToString() + "}");
            // The result is taken from ErrorCode after the command, not from _bRet.
            return !this.IsErrorCode();
        }
        
        public bool Reset()
        {
            MethodInvoker _methodInvoker = new MethodInvoker(_context);
            _methodInvoker.Invoke(new ResetCommand(_context));

            // Success means ErrorCode is NO_ERROR after the reset command has run.
            return !this.IsErrorCode();
        }

        /// <summary>
        /// Cierra La conexión del puerto en comunicación.
        /// </summary>
        /// <returns>Retorna verdadero en caso de el cierre del puerto o falso en caso contrario.</returns>
        public bool CloseConnection()
        {
            var invoker = new MethodInvoker(_context);
            invoker.Invoke(new CloseSerialPort(_context));
            // Success means ErrorCode is NO_ERROR after the close command has run.
            return !this.IsErrorCode();
        }
        private bool OpenSerialPort()
        {
            _context.LoggerService.LogChangeStatus();

            MethodInvoker _methodInvoker = new MethodInvoker(_context);
            _methodInvoker.Invoke(new OpenSerialPort(_context));
            
            // Reset is sent only after the port opened without error. A failed reset still makes
            // the whole attempt count as failed.
            if (!this.IsErrorCode())
            {
                _methodInvoker.Invoke(new ResetCommand(_context));
            }

            return !this.IsErrorCode();
        }

        private bool IsErrorCode()
        {
            // Any value other than NO_ERROR counts as failure, whichever command set it.
            return _context.ErrorCode != ENUM_RETURN_ERROR.NO_ERROR;
        }
    }
}
