/*
 * Defines the XML message shapes for an external payment and sale validation exchange. One request
 * asks for authorization by account. Two responses report an authorization result and a registered
 * transaction. A larger request carries connection settings together with sale and payment
 * details. A plain wrapper holds either an error text or a parsed response. Each class only holds
 * data. XmlSerializer maps the public members to the element names set in the attributes, which
 * often differ from the member names.
 */
using System;
using System.Xml.Serialization;
using WELVOLIA.Common.BusinessLogic.CommonMB;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Holds an error message beside a response object so a caller can look at both outcomes through
  /// one value; it has no XML attributes of its own.
  /// </summary>
  public class ExpedClientWSDataOutput
  {
    public String ErrorMessage;
    public ExpedClientResponse ExpedResponse;
  }

  /// <summary>
  /// The root element is SolicitudAutorizacion and AccountId is written as CuentaWin, so the wire
  /// names depend on these attributes and not on the C# names.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("SolicitudAutorizacion")]
  public class ExpedClientRequestAuthorization
  {
    [XmlElementAttribute("CuentaWin")]
    public Int64 AccountId { get; set; }
  } // ExpedClientRequestAuthorization

  [Serializable]
  [XmlRootAttribute("ExpedClientResponseAuthorization")]
  public class ExpedClientResponseAuthorization
  {
    [XmlElementAttribute("Codigo")]
    public String Codigo { get; set; }

    [XmlElementAttribute("Mensaje")]
    public String Mensaje { get; set; }

    /// <summary>
    /// The enum value is written by its member name, or by an XmlEnum override if the enum declares
    /// one.
    /// </summary>
    [XmlElementAttribute("TipoAutorizacion")]
    public TipoAutorizacion TipoAutorizacion { get; set; }
  } // ExpedClientResponseAuthorization


  [Serializable]
  [XmlRootAttribute("TransaccionRegistrada")]
  public class ExpedClientResponseTransaction
  {
    /// <summary>
    /// Code is written as Codigo, the same element name the authorization response uses.
    /// </summary>
    [XmlElementAttribute("Codigo")]
    public String Code { get; set; }

    [XmlElementAttribute("TransaccionId")]
    public String TransactionId { get; set; }
}

  [Serializable]
  [XmlRootAttribute("ExpedClientRequest")]
  public class ExpedClientRequest
  {
    /// <summary>
    /// This element name is lowercase "type", unlike every other element in this class.
    /// </summary>
    [XmlElementAttribute("type")]
    public String Type { get; set; }

    [XmlElementAttribute("ServerAddress")]
    public String ServerAddress { get; set; }

    [XmlElementAttribute("Domain")]
    public String Domain { get; set; }

    [XmlElementAttribute("User")]
    public String User { get; set; }

    [XmlElementAttribute("Password")]
    public String Password { get; set; }

    [XmlElementAttribute("TimeOutInMilliseconds")]
    public Int32 TimeOutInMilliseconds { get; set; }

    [XmlElementAttribute("OperationId")]
    public Int64 OperationId { get; set; }

    [XmlElementAttribute("AccountId")]
    public Int64 AccountId { get; set; }

    /// <summary>
    /// From here on the members are public fields instead of properties, and XmlSerializer writes
    /// both kinds the same way.
    /// </summary>
    [XmlElementAttribute("NetAmount")]
    public Decimal NetAmount;

    [XmlElementAttribute("OperationType")]
    public TipoOperacion OperationType;

    [XmlElementAttribute("BusinessLineType")]
    public TipoLineaNegocio BusinessLineType;

    [XmlElementAttribute("SiteId")]
    public Int32 SiteId;

    [XmlElementAttribute("AuthorizationCode")]
    public String AuthorizationCode;

    [XmlElementAttribute("OperationDate")]
    public DateTime OperationDate;

    [XmlElementAttribute("AccountName")]
    public String AccountName;

    [XmlElementAttribute("TicketNumber")]
    public Int64 TicketNumber;

    [XmlElementAttribute("HtmlTicket")]
    public String HtmlTicket;

    [XmlElementAttribute("CheckNumber")]
    public String CheckNumber;

    [XmlElementAttribute("CheckAmount")]
    public Decimal? CheckAmount;

    [XmlElementAttribute("TransactionId")]
    public Int64 TransactionId;

    [XmlElementAttribute("PaymentMethodCodeA")]
    public String PaymentMethodCodeA;

    [XmlElementAttribute("PaymentMethodAmountA")]
    public Decimal? PaymentMethodAmountA;

    [XmlElementAttribute("PaymentMethodCodeB")]
    public String PaymentMethodCodeB;

    [XmlElementAttribute("PaymentMethodAmountB")]
    public Decimal? PaymentMethodAmountB;

    [XmlElementAttribute("PaymentMethodAmount")]
    public Decimal? PaymentMethodAmount;

    [XmlElementAttribute("PaymentMethod")]
    public TipoInstrumento PaymentMethod;

    [XmlElementAttribute("PaymentMethodCode")]
    public String PaymentMethodCode;

    /// <summary>
    /// These two amounts are not nullable, so they are always written, as 0 when never set.
    /// </summary>
    [XmlElementAttribute("NetAmountSplitA")]
    public Decimal NetAmountSplitA;

    [XmlElementAttribute("NetAmountSplitB")]
    public Decimal NetAmountSplitB;

  } // ExpedClientRequest

 
} // WELVOLIA.Common.ExternalPaymentAndSaleValidation
