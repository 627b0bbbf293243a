// ExpedClientWS: SOAP client of the external validation provider (Exped): asks whether an account
// may operate and registers the operations done. Its address, timeout and credentials come from
// the general params ExternalPaymentAndSaleValidation.*.
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Bralavia.Logger;
using WELVOLIA.Common.BusinessLogic.CommonMB;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// The binding name and namespace tie the two web methods below to the service's SOAP
  /// description.
  /// </summary>
  [WebServiceBinding(Name = "ExpedServiceSoap", Namespace = ExpedClientWS.SERVICE_NAMESPACE)]
  public class ExpedClientWS : SoapHttpClientProtocol
  {
    #region Constants

    public const String SERVICE_NAMESPACE = "http://tempuri.org/";

    #endregion

    #region Constructor

    /// <summary>
    /// The settings are read each time an instance is built, so a new instance picks up changed
    /// params. The address comes from ExpedServerAddress1.
    /// </summary>
    public ExpedClientWS()
    {
      this.Url = ExternalPaymentAndSaleValidationCommon.ExpedServerAddress1;
      this.Timeout = ExternalPaymentAndSaleValidationCommon.ExpedTimeOutInMilliseconds;

      // Without a user name no credentials are attached to the calls.
      if (!String.IsNullOrEmpty(ExternalPaymentAndSaleValidationCommon.ExpedUsername))
      {
        this.Credentials = new NetworkCredential(ExternalPaymentAndSaleValidationCommon.ExpedUsername,
                                                 ExternalPaymentAndSaleValidationCommon.ExpedPassword,
                                                 ExternalPaymentAndSaleValidationCommon.ExpedDomain);
      }
    } // ExpedClientWS

    #endregion

    #region Web methods

    /// <summary>
    /// The SOAP action is the namespace followed by the method name. The literal, wrapped style
    /// sends the request object inside the method's element.
    /// </summary>
    [SoapDocumentMethod(SERVICE_NAMESPACE + "SolicitudAutorizacion", RequestNamespace = SERVICE_NAMESPACE, ResponseNamespace = SERVICE_NAMESPACE,
                        Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExpedClientResponseAuthorization SolicitudAutorizacion(ExpedClientRequestAuthorization Solicitud)
    {
      // Invoke returns an array with the return value first, hence index 0 cast to the response
      // type.
      return (ExpedClientResponseAuthorization)this.Invoke("SolicitudAutorizacion", new Object[] { Solicitud })[0];
    } // SolicitudAutorizacion

    [SoapDocumentMethod(SERVICE_NAMESPACE + "RegistrarTransaccion", RequestNamespace = SERVICE_NAMESPACE, ResponseNamespace = SERVICE_NAMESPACE,
                        Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExpedClientResponseTransaction RegistrarTransaccion(ExpedClientRequest Transaccion)
    {
      return (ExpedClientResponseTransaction)this.Invoke("RegistrarTransaccion", new Object[] { Transaccion })[0];
    } // RegistrarTransaccion

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Asks whether the account may operate. True when authorized; Answered tells a
    //          refusal (with its message) from a service that did not answer.
    //
    public Boolean GetAuthorization(Int64 AccountId, out String AuthorizationCode, out String Message, out Boolean Answered)
    {
      ExpedClientResponseAuthorization _response;

      AuthorizationCode = String.Empty;
      Message = String.Empty;
      Answered = false;

      // There are four outcomes. A thrown call gives false, Answered false and the exception text.
      // A null reply gives false, Answered false and an empty message. A refusal gives false,
      // Answered true and the provider's message. An authorization gives true and the code.
      try
      {
        _response = SolicitudAutorizacion(new ExpedClientRequestAuthorization() { AccountId = AccountId });
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Message = _ex.Message;

        return false;
      }

      if (_response == null)
      {
        return false;
      }

      Answered = true;
      Message = _response.Mensaje ?? String.Empty;

      // Any authorization type other than TrxAutorizada counts as a refusal.
      if (_response.TipoAutorizacion != TipoAutorizacion.TrxAutorizada)
      {
        return false;
      }

      AuthorizationCode = _response.Codigo ?? String.Empty;

      return true;
    } // GetAuthorization

    //------------------------------------------------------------------------------
    // PURPOSE: Registers an operation; the provider's answer (transaction id and code) is left in
    //          Output, and its error message when the call failed.
    //
    public Boolean RegisterTransaction(ExternalValidationOperationData OperationData, ref ExpedClientWSDataOutput Output)
    {
      ExpedClientResponseTransaction _response;

      if (Output == null)
      {
        Output = new ExpedClientWSDataOutput();
      }
      // Always replaced, so a reused Output never carries the previous call's answer.
      Output.ExpedResponse = new ExpedClientResponse();

      try
      {
        // ToRequest runs inside the try, so errors in building the request are reported the same
        // way as service errors.
        _response = RegistrarTransaccion(OperationData.ToRequest());
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Output.ErrorMessage = _ex.Message;
        Output.ExpedResponse.OperationResult = EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR;

        return false;
      }

      if (_response == null)
      {
        Output.ErrorMessage = "The Exped Web service has not responded";
        Output.ExpedResponse.OperationResult = EnumExternalPaymentAndSaleValidationOperationResult.OPERATION_RESULT_ERROR;

        return false;
      }

      // On success only the transaction id and the code are set; OperationResult keeps whatever
      // default ExpedClientResponse gives it.
      Output.ExpedResponse.TransactionId = _response.TransactionId;
      Output.ExpedResponse.ErrorCode = _response.Code;

      return true;
    } // RegisterTransaction

    #endregion
  } // ExpedClientWS
}
