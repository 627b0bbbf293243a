//------------------------------------------------------------------------------
//
// MODULE NAME:   CommPoint.cs
// DESCRIPTION:   ActiveX CommPoint control wrapper.
// 
// -------------------------------------------
#region Imports
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;
#endregion

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory
{
  /// <summary>
  /// ActiveX CommPoint control wrapper.
  /// </summary>
  public abstract class CommPoint : AxCOMMPOINTLib.AxCommPoint, ICommPoint
  {
    #region Class Methods

    /// <summary>
    /// Initializes a new instance of the CommPoint class.
    /// </summary>
    protected CommPoint()
    {
    }

    #endregion

    #region Public functions

    //
    // Summary:
    //     initializes and displays the control with a Microsoft Visual Basic-compatible
    //     appearance.
    void ICommPoint.CreateControl()
    {
      // Explicit implementation, so callers reach the ActiveX CreateControl through the ICommPoint
      // interface.
      base.CreateControl();
    }

    #endregion

    #region Public events

    // Summary:
    //     Occurs when an alarm has occured
    event AxCOMMPOINTLib._DCommPointEvents_AlarmEventHandler ICommPoint.Alarm
    {
      // Each ICommPoint event forwards subscription straight to the base ActiveX event, so
      // handlers are attached to the control itself.
      add { base.Alarm += value; }
      remove { base.Alarm -= value; }
    }

    //
    // Summary:
    //     Occurs on completion of a count command (after the command has executed).
    event AxCOMMPOINTLib._DCommPointEvents_CountEndEventHandler ICommPoint.CountEnd
    {
      add { base.CountEnd += value; }
      remove { base.CountEnd -= value; }
    }

    //
    // Summary:
    //     Occurs when the control is double-clicked.
    event EventHandler ICommPoint.DblClick
    {
      add { base.DblClick += value; }
      remove { base.DblClick -= value; }
    }

    //
    // Summary:
    //     Occurs when the control-switchable hopper is turned on to count coins.
    event AxCOMMPOINTLib._DCommPointEvents_HopperOnEventHandler ICommPoint.HopperOn
    {
      add { base.HopperOn += value; }
      remove { base.HopperOn -= value; }
    }

    //
    // Summary:
    //     Occurs when the coin stackers are removed while coins are still present.
    event AxCOMMPOINTLib._DCommPointEvents_StackerEmptyEventHandler ICommPoint.StackerEmpty
    {
      add { base.StackerEmpty += value; }
      remove { base.StackerEmpty -= value; }
    }

    //
    // Summary:
    //     Occurs when the current status of the device has changed.
    event AxCOMMPOINTLib._DCommPointEvents_StautsUpdateEventHandler ICommPoint.StautsUpdate
    {
      // The misspelt "StautsUpdate" follows the ActiveX interop member name and must stay as it is
      // to bind.
      add { base.StautsUpdate += value; }
      remove { base.StautsUpdate -= value; }
    }
        
    #endregion
  }
}
