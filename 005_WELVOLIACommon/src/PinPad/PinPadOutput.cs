using System;
using System.Linq;
using WELVOLIA.Common;

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// Card and EMV data returned by the pin pad. Create copies these fields into a PinPadOutput.
  /// </summary>
  public class MetaOutput
  {
    /// <summary>
    /// Expiration Date of card.
    /// </summary>
    public string ExpirationDate;

    /// <summary>
    /// Type of Card Product
    /// </summary>
    public string ProductType;

    /// <summary>
    /// Card Type ( Debit, Credit )
    /// </summary>
    public string CardType;  

    /// <summary>
    /// The PIN Pad returns this information from the EMV Cryptogram.
    /// </summary>
    public string AID;  

    /// <summary>
    /// The PIN Pad returns this information from the EMV Cryptogram.
    /// </summary>
    public string TVR;  

    /// <summary>
    /// The PIN Pad returns this information from the EMV Cryptogram.
    /// </summary>
    public string TSI;

    /// <summary>
    /// The PIN Pad returns this information from the EMV Cryptogram.
    /// </summary>
    public string APN;  

    /// <summary>
    /// The PIN Pad returns this information from the EMV Cryptogram.
    /// </summary>
    public string AL;

    /// <summary>
    /// Data entry mode by POS
    /// </summary>
    public string EntryMode;

    /// <summary>
    /// This parameter identifies that the transaction completion process 
    /// require a signature captured by a digital device 
    /// </summary>
    public bool WithSignature;
  }

  /// <summary>
  /// Structure with PinPad transaction output data
  /// </summary>
  public class PinPadOutput : MetaOutput
  {
    /// <summary>
    /// PinPad Transaction Object, contains PinPad transaction input/output and request data.
    /// </summary>
    public PinPadTransactions PinPadTransaction { get; set; }

    /// <summary>
    /// PinPad Transaction Constructor
    /// </summary>
    public PinPadOutput()
    {
      // A new instance always starts with a non-null PinPadTransaction.
      this.PinPadTransaction = new PinPadTransactions();
    }

    /// <summary>
    /// Fields are copied one by one. A field added to MetaOutput must also be added here, or it is
    /// lost.
    /// </summary>
    public static PinPadOutput Create(MetaOutput metaOutput, PinPadTransactions transaction)
    {
      return new PinPadOutput()
      {
        PinPadTransaction = transaction,

        AID = metaOutput.AID,
        AL = metaOutput.AL,
        APN = metaOutput.APN,
        CardType = metaOutput.CardType,
        EntryMode = metaOutput.EntryMode,
        ExpirationDate = metaOutput.ExpirationDate,
        ProductType = metaOutput.ProductType,
        TSI = metaOutput.TSI,
        TVR = metaOutput.TVR,
        WithSignature = metaOutput.WithSignature
      };
    }
  } // PinPadOutput
} // WELVOLIA.Common.PinPad
