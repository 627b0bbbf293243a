/*
 * Plain data types for a card-reader payment. PinPadInput carries the amount, card, operation id
 * and terminal name in. MetaOutput holds the card and EMV details and the signature and PIN flags
 * read back, and PinPadOutput joins those details to a PinPadTransactions record. PinPadCard holds
 * the card number, holder, bank name, track strings and EMV tag string.
 */
using System;
using WELVOLIA.Common.TPV;

namespace WELVOLIA.Common.PinPad
{
  /// <summary>
  /// A struct, so assigning or passing it copies all four members.
  /// </summary>
  public struct PinPadInput
  {
    public CurrencyExchangeResult Amount { get; set; }
    public CardData Card { get; set; }
    public Int64 OperationId { get; set; }
    public String TerminalName { get; set; }
  }

  public class MetaOutput
  {

    public String ExpirationDate;
    public String ProductType;
    public String CardType;
    public String AID;
    public String TVR;
    public String TSI;

    public String APN;
    public String AL;
    public String EntryMode;
    public Boolean WithSignature;
    public Boolean SignatureNeeded;
    public String EncodedEMV;
    public Boolean WithPin;
    public String BanorteSignatureText;

  }

  public class PinPadOutput : MetaOutput
  {
    public PinPadTransactions PinPadTransaction { get; set; }

    public PinPadOutput()
    {
      // Starts with an empty transaction, so PinPadTransaction is not null on a new instance;
      // Create replaces it with whatever is passed, null included.
      PinPadTransaction = new PinPadTransactions();
    }

    public static PinPadOutput Create(MetaOutput metaOutput, PinPadTransactions transaction)
    {
      PinPadOutput _output;

      _output = new PinPadOutput();

      _output.PinPadTransaction = transaction;

      // Copies the MetaOutput fields one by one; EncodedEMV is not among them, so it stays null on
      // the result.
      _output.AID = metaOutput.AID;
      _output.AL = metaOutput.AL;
      _output.APN = metaOutput.APN;
      _output.CardType = metaOutput.CardType;
      _output.EntryMode = metaOutput.EntryMode;
      _output.ExpirationDate = metaOutput.ExpirationDate;
      _output.ProductType = metaOutput.ProductType;
      _output.TSI = metaOutput.TSI;
      _output.TVR = metaOutput.TVR;
      _output.WithSignature = metaOutput.WithSignature;
      _output.SignatureNeeded = metaOutput.SignatureNeeded;
      _output.WithPin = metaOutput.WithPin;
      _output.BanorteSignatureText = metaOutput.BanorteSignatureText;

      return _output;
    }
  }

  public class PinPadCard
  {
    public String CardNumber { get; set; }
    public String CardHolder { get; set; }
    public String CardBankName { get; set; }
    public String Track1 { get; set; }
    public String Track2 { get; set; }
    public String POSEntryMode { get; set; }
    public String TagsEMV { get; set;}
  }
}
