using System;
using WELVOLIA.Common;

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// Structure with PinPad transaction input data
  /// </summary>
  public struct PinPadInput
  {
    /// <summary>
    /// OperationId in Bralavia.
    /// </summary>
    public Int64 OperationId { get; set; }

    /// <summary>
    /// CurrencyExchangeResult class included IsoCode, Amount, etc...
    /// </summary>
    public CurrencyExchangeResult Amount { get; set; }

    /// <summary>
    /// Struct with Card data.
    /// </summary>
    public CardData Card { get; set; }

    /// <summary>
    /// Terminal Name, name of communication terminal in PinPad.
    /// </summary>
    public String TerminalName { get; set; }
  } // PinPadInput
} // WELVOLIA.Common.PinPad
