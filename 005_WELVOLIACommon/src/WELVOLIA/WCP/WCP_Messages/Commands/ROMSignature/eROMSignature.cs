/*
 * Carries one SOFTWARE_VALIDATIONS row between ROMSignatureDAO and its callers, with no logic of
 * its own.
 */
using System;

namespace WELVOLIA.WCP.WCP_Messages.Commands.ROMSignature
{
  public class  eROMSignature
  {
    public Int64    ValidationId   { get; set; }
    public DateTime Inserted       { get; set; }
    public Int32    TerminalId     { get; set; }
    /// <summary>
    /// -1 stands for a NULL column in both directions, and ReceivedStatus follows the same rule.
    /// </summary>
    public Int32    Method         { get; set; }
    public String   Seed           { get; set; }
    public String   ExpectedSignature  { get; set; }
    public Int32    Status         { get; set; }
    public DateTime LastRequest    { get; set; }
    public Int32    ReceivedStatus { get; set; }
    public String   ReceivedSignature { get; set; }
    public DateTime ReceivedDateTime { get; set; }
    
  }
}
