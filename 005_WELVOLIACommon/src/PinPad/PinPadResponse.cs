/*
 * Carries what a pin pad returns for one operation: authorization and reference codes, card
 * details, EMV data and the outcome, which is expressed with the same STATUS enum as
 * MetaTransaction.
 */
using System;

namespace WELVOLIA.Common.PinPad
{
   public class PinPadResponse: ICloneable
    {
      public string AuthorizationCode { get; set; }
      public string Reference         { get; set; }
      public string ResponseMessage   { get; set; }
      public DateTime ResponseDateTime { get; set; }
      public PinPadCard PinPadCard    { get; set; }
      /// <summary>
      /// Defaults to NO_RESPONSE, the zero member, until a result is assigned.
      /// </summary>
      public MetaTransaction.STATUS StatusResponse { get; set; }
      public string EMVData           { get; set; }
      public string ResponsePay       { get; set; }
      public string ControlNumber     { get; set; }
      public string MerchandId        { get; set; }
      public string ExpirationDate    { get; set; }

      public string ProductType       { get; set; }
      public string CardType          { get; set; }

      public string AID               { get; set; }
      public string TVR               { get; set; }
      public string TSI               { get; set; }
      public string APN               { get; set; }
      public string AL                { get; set; }
      public Boolean WithPin { get; set; }

      /// <summary>
      /// MemberwiseClone makes a shallow copy, so any object that a field refers to is shared by
      /// the original and the copy.
      /// </summary>
      public Object Clone()
      {
         return this.MemberwiseClone();
      }
    }
}
