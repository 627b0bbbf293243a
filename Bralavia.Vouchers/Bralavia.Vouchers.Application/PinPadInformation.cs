/*
 * Gathers what a pin pad card payment returns for its voucher. The strings are kept as given, and
 * the nested Transaction is null until a caller sets it.
 */
using System;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: pin pad information, as the voucher code fills and reads it.
  public class PinPadInformation
  {
    public string AID { get; set; }
    public string AL { get; set; }
    public string APN { get; set; }
    public string BanorteSignatureText { get; set; }
    /// <summary>
    /// Typed as object, so a reader must cast it back to the type that was stored.
    /// </summary>
    public object CardType { get; set; }
    public string EncodedEMV { get; set; }
    public string EntryMode { get; set; }
    public String ExpirationDate { get; set; }
    public string ProductType { get; set; }
    public bool SignatureNeeded { get; set; }
    public string TSI { get; set; }
    public string TVR { get; set; }
    public Bralavia.Vouchers.Application.PinPadTransaction Transaction { get; set; }
    public bool WithPin { get; set; }
    public bool WithSignature { get; set; }
  } // PinPadInformation
}
