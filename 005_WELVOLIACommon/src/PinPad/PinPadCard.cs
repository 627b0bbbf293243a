#region Usings

using System;
using System.Data.SqlClient;
using WELVOLIA.Common.Synchronization;
using WELVOLIA.Common;

#endregion 

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// PinPadCard Object
  /// </summary>
  public class PinPadCard
  {
    /// <summary>
    /// Card number.
    /// </summary>
    public String CardNumber { get; set; }
    
    /// <summary>
    /// Card Holder.
    /// </summary>
    public String CardHolder { get; set; }

    /// <summary>
    /// Card Bank Name.
    /// </summary>
    public String CardBankName { get; set; }
    
    /// <summary>
    /// Card Track1.
    /// </summary>
    public String Track1 { get; set; }

    /// <summary>
    /// Card Track2.
    /// </summary>
    public String Track2 { get; set; }
    
    /// <summary>
    /// POS Entry Mode.
    /// </summary>
    public String POSEntryMode { get; set; }
    
    /// <summary>
    /// Card TagsEMV.
    /// </summary>
    public String TagsEMV { get; set; }
  }
}
