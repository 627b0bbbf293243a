/*
 * Holds the record of one card transaction made through a pin pad: the user and account, the card
 * used, the transaction, commission and total amounts, the outcome with any error message, and the
 * retry count and timestamps. The nested STATUS enum defines every outcome StatusCode can take.
 * The class is declared partial, so its members may be split across several declarations.
 */
using System;

namespace WELVOLIA.Common.PinPad
{
  public partial class MetaTransaction
  {
    /// <summary>
    /// Each member has an explicit number, so its integer value stays fixed if members are
    /// reordered. NO_RESPONSE is 0, the enum default, so a new MetaTransaction reports NO_RESPONSE
    /// until StatusCode is set.
    /// </summary>
    public enum STATUS
    {
      NO_RESPONSE    = 0,
      APPROVED       = 1,  // APROBADA         
      DECLINED       = 2,  // DECLINADA (por el cliente)
      REJECTED       = 3,  // RECHAZADA (por el sistema)
      CANCELED       = 4,  // CANCELADA (por operador)
      INITIALIZED    = 5,  // INICIALIZADA
      PENDING_BRALAVIA  = 6,  // PENDIENTE DE PROCESAR EN BRALAVIA
      ERROR          = 7,  // ERROR EN TARJETA
    }

    public long      Id                  { get; set; }
    public string    Transaction         { get; set; }//TIPO DE TRANSACCION (COMPRA, RETIRO, LOGIN, ETC.)  
    public int       UserId              { get; set; }
    public long      AccountId           { get; set; }
    public DateTime  Created             { get; set; }
    public string    BankName            { get; set; }
    public string    CardNumber          { get; set; }
    public bank_card CardType            { get; set; }
    public string    CardIsoCode         { get; set; }
    public string    CardHolder          { get; set; }
    public Currency  TransactionAmount   { get; set; }
    public Currency  CommissionAmount    { get; set; }
    public Currency  TotalAmount         { get; set; }
    public STATUS    StatusCode          { get; set; }
    public string    ErrorMessage        { get; set; }
    public string    ControlNumber       { get; set; }
    public string    Reference           { get; set; }
    /// <summary>
    /// Unlike the other ids these are nullable, so null means no value was assigned.
    /// </summary>
    public long?     OperationId         { get; set; }
    public long?     MerchantId          { get; set; }
    public string    AuthCode            { get; set; }
    public bool      Collected           { get; set; }
    /// <summary>
    /// Both DateTime properties start at DateTime.MinValue unless assigned.
    /// </summary>
    public DateTime  LastModified        { get; set; }
    public long      Retry               { get; set; }
    public long      PinPadId            { get; set; }
    public string    TerminalName        { get; set; }
  }
}
