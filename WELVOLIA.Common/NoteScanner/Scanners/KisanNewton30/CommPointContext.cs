using System;
using System.IO.Ports;
using System.ComponentModel;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30
{
    using ContextManager = WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services.ContextManager;
    /// <summary>
    /// Clase adaptada para interactuar con el dispositivo COMMPOINT
    /// </summary>
    public class CommPointContext : CommPoint
    {
        private SerialPort _serialPort;
        private ILoggerService _loggerService;
        private ContextManager _contextManager;
        private int _handleDevice;

        /// <summary>
        /// Evento de publicación de cambio de propiedades
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Obtiene o establece el objeto de comunicación con el puerto
        /// </summary>
        public SerialPort SerialPort {
            // SerialPort can only be replaced from inside this class, so a new port comes only
            // through SetPortConfiguration.
            get
            {
                return _serialPort;
            }
            private set
            {
                _serialPort = value;
            }
        }

        /// <summary>
        /// Obtiene o establece el estatus del dispositivo
        /// </summary>
        public ENUM_STATUS_CONNECTION StatusConnection { get; set; }

        /// <summary>
        /// Obtiene o establece el servicio de log
        /// </summary>
        public ILoggerService LoggerService
        {
            get
            {
                return _loggerService;
            }
            set
            {
                _loggerService = value;
            }
        }

        /// <summary>
        /// Obtiene o establece el objeto ContextManager para llamar a los métodos de la clase
        /// </summary>
        public ContextManager Manager
        {
            get
            {
                return _contextManager;
            }
            // Manager can be reassigned only from within this assembly. Outside callers get the
            // instance created in the constructor.
            internal set
            {
                _contextManager = value;
            }
        }

        /// <summary>
        /// Obtiene o establece Handle para la conexión con el dispositivo.
        /// </summary>
        public int HandleDevice
        {
            get
            {
                return _handleDevice;
            }
            set
            {
                _handleDevice = value;
                // Notification is raised on every set, even when the value is unchanged.
                // HandleDevice is the only property here that notifies; the others change
                // silently.
                OnPropertyChanged("HandleDevice");
            }
        }

        /// <summary>
        /// Obtiene o establece la cantidad de Denominaciones.
        /// </summary>
        public object DenomiCount { get; set; }
        
        /// <summary>
        /// Obtiene o establece la propiedad que corresponde al Puerto.
        /// </summary>
        public string ComPort { get; set; }

        /// <summary>
        /// Obtiene o establece la propiedad que corresponde al los bit de datos.
        /// </summary>
        public string DataBit { get; set; }
        
        /// <summary>
        /// Obtiene o establece la propiedad que corresponde a Baudios.
        /// </summary>
        public string Baud { get; set; }
        
        /// <summary>
        /// Obtiene o establece la propiedad que corresponde a la Paridad.
        /// </summary>
        public string Parity { get; set; }
        
        /// <summary>
        /// Obtiene o establece la propiedad que corresponde al los bit’s de Paro.
        /// </summary>
        public string StopBit { get; set; }

        /// <summary>
        /// Obtiene o establece la propiedad que corresponde al valor respuesta.
        /// </summary>
        public int ResponseValue { get; set; }

        /// <summary>
        /// Obtiene o establece la propiedad que corresponde al estatus del dispositivo.
        /// </summary>
        public int StatusMachine { get; set; }

        /// <summary>
        /// Obtiene o establece el valor de informar si tenemos un error.
        /// </summary>
        public ENUM_RETURN_ERROR ErrorCode { get; set; }

        /// <summary>
        /// Obtiene o establece el error.
        /// </summary>
        public string Error { get; set; }
        
        /// <summary>
        /// Obtiene o establece la propiedad que corresponde a la divisa del dispositivo.
        /// </summary>
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="loggerService">Objeto de tipo ILoggerService con la configuración del Logear</param>
        public CommPointContext(ILoggerService loggerService)
        {
            // The manager is created first and keeps a reference to this instance. From
            // construction on, the context and its manager always point at each other.
            _contextManager = new ContextManager(this);
            LoggerService = loggerService;
            // loggerService must not be null, because this back-reference assignment dereferences
            // it and would throw a NullReferenceException.
            LoggerService.Context = this;
        }

        /// <summary>
        /// Establece la configuración del puerto
        /// </summary>
        /// <param name="PortName">Propiedad que corresponde al Puerto.</param>
        /// <param name="BaudRate">Propiedad que corresponde a Baudios.</param>
        /// <param name="DataBits">Propiedad que corresponde al los bit de datos.</param>
        /// <param name="Parity">Propiedad que corresponde a la paridad.</param>
        public void SetPortConfiguration(String PortName, Int32 BaudRate, Int32 DataBits, Parity Parity)
        {
            // Each call builds a new, unopened SerialPort and replaces the previous reference.
            // Settings not passed here, such as stop bits, keep the SerialPort defaults.
            this._serialPort = new SerialPort();
            this._serialPort.PortName = PortName;
            this._serialPort.BaudRate = BaudRate;
            this._serialPort.DataBits = DataBits;
            this._serialPort.Parity = Parity;
        }

        /// <summary>
        /// name defaults to null. A null or empty property name in PropertyChangedEventArgs tells
        /// binding clients that all properties changed.
        /// </summary>
        protected void OnPropertyChanged(string name = null)
        {
            // With no subscribers the event is null and nothing is raised.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

    }
}
