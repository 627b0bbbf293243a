/*
 * Logger extension whose trace check enables extended logging only when the database layer is
 * initialized with an open connection and the Log/ExtendedLog.Enabled general parameter is true.
 */
using System;
using WELVOLIA.Common;
using System.Data;
using Bralavia.Database;

using Bralavia.Logger;


namespace Bralavia.CommonExtended
{
  public class ExtendedLogger : ExtendedLoggerBase
  {
    public ExtendedLogger(ILogger logger)
      : base(logger)
    {
    }

    public override bool IsTraceMode()
    {
      Boolean _isTraceMode;

      _isTraceMode = false;

      if ((WGDB.Initialized)
        &&  (WGDB.ConnectionState == ConnectionState.Open ))
      {
        
        // Resources are initialized on first use, before the parameter is read.
        if ( !ResourceService.m_init )
        {
          ResourceService.Init();
        }

        _isTraceMode = GeneralParam.GetBoolean("Log", "ExtendedLog.Enabled", false);
      }
      return _isTraceMode;
    }
  }
}
