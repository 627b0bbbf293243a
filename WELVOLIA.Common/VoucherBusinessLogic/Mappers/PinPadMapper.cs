/*
 * Converts a pin pad output into the application's PinPadInformation. The card and EMV fields are
 * copied one to one, and the nested transaction data is copied into a new PinPadTransaction built
 * on each call.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;
  public class PinPadMapper : MapperBase<PinPad.PinPadOutput, _Application.PinPadInformation>
  {
    /// <summary>
    /// PinPadTransaction on the input is read for each of its ten fields, so a null one makes this
    /// method throw a NullReferenceException.
    /// </summary>
    protected override _Application.PinPadInformation OnMap(PinPad.PinPadOutput pinPadOutput)
    {
      return new _Application.PinPadInformation
      {
        ExpirationDate = pinPadOutput.ExpirationDate,
        ProductType = pinPadOutput.ProductType,
        CardType = pinPadOutput.CardType,
        AID = pinPadOutput.AID,
        TVR = pinPadOutput.TVR,
        TSI = pinPadOutput.TSI,
        APN = pinPadOutput.APN,
        AL = pinPadOutput.AL,
        EntryMode = pinPadOutput.EntryMode,
        WithSignature = pinPadOutput.WithSignature,
        SignatureNeeded = pinPadOutput.SignatureNeeded,
        WithPin = pinPadOutput.WithPin,
        BanorteSignatureText = pinPadOutput.BanorteSignatureText,
        EncodedEMV = pinPadOutput.EncodedEMV,
        Transaction = new _Application.PinPadTransaction
        {
          AccountLevel = pinPadOutput.PinPadTransaction.AccountLevel,
          BankName = pinPadOutput.PinPadTransaction.BankName,
          CardNumber = pinPadOutput.PinPadTransaction.CardNumber,
          CardHolder = pinPadOutput.PinPadTransaction.CardHolder,
          ControlNumber = pinPadOutput.PinPadTransaction.ControlNumber,
          Reference = pinPadOutput.PinPadTransaction.Reference,
          MerchantId = pinPadOutput.PinPadTransaction.MerchantId,
          AuthCode = pinPadOutput.PinPadTransaction.AuthCode,
          PinPadId = pinPadOutput.PinPadTransaction.PinPadId,
          PinPadType = pinPadOutput.PinPadTransaction.PinPadType
        }
      };
    }
  }
}
