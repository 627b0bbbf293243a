/*
 * Builds printable cashier documents from embedded template resources: withholding evidence for a
 * prize (PDF or Excel, depending on the evidence type), payment orders, account holder data sheets
 * with pages of scanned documents, and win/loss statements. Each public builder loads a named
 * resource stream and wraps it in a Template of kind PDF or EXCEL. It then sets named fields,
 * either directly or by replacing @-placeholders inside text blocks assembled from resource
 * strings and general parameters, optionally places images, and returns the result as a
 * MemoryStream. The account data sheet is the longest path: CreateDocumentAccountData counts
 * pages, builds its blocks with AccountFieldsBlock1 and AccountFieldsBlock2, and fills the main
 * sheet. It then merges pages produced by CreateDocumentsForDocImages and CreateDocumentImage,
 * passing the page counter along. Two static controllers are shared by all calls, and failures are
 * logged and reported as null or false instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Constants;
using Bralavia.Vouchers.Models.Service.Dtos;
using Bralavia.Operations.Application.Enums;
using Bralavia.Vouchers.Application.VoucherExtensions;
using Bralavia.Permissions.Infrastructure.Services.Services;
using Bralavia.Permissions.Infrastructure.Services;
using Bralavia.Domain.BusinessLayer;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Vouchers.Application.Models;
using Bralavia.Operations.Domain.Models.Enums;
using Bralavia.Vouchers.Domain.BusinessLogic.Enums;
using Bralavia.Vouchers.Common.BusinessLogic.Entities;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Functions to print the different Cashier Documents
  /// </summary>
  public static class CashierDocs
  {
    /// <summary>
    /// Shared by every call and built once, when the class is first used, from the factory with the
    /// process logger. Only the folio path (GetFolio and GetNumeroReciboForFolioFromOperation) uses
    /// it, for the operation-type text and the receipt number. If the factory throws, the static
    /// initializer fails and every member of this class then throws TypeInitializationException.
    /// </summary>
    private static Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());
    /// <summary>
    /// Shared lookup for identification-type names, used by CreateDocumentPaymentOrder to turn a
    /// numeric holder ID type into its display text. CreateDocumentAccountData and
    /// CreateDocumentsForDocImages create their own local instances instead.
    /// </summary>
    private static Bralavia.Accounts.Application.Controllers.Interfaces.IIdentificationTypesController identificationTypesController = new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Log.GetLogger());
    /// <summary>
    /// This function creates the file to print.
    /// </summary>
    /// <param name="EvidenceType">Type of file to create</param>
    /// <param name="OperationId">Operation ID</param>
    /// <param name="SiteId"></param>
    /// <param name="OpCode">Operation Type</param>
    /// <param name="WitholdingTax">Witholding Tax</param>
    /// <param name="PrizeDateTime">PrizeDate</param>
    /// <param name="PlayerId1">Player 1 ID</param>
    /// <param name="PlayerId2">Player 2 ID</param>
    /// <param name="PlayerFullName">Concatenated player Name</param>
    /// <param name="PlayerGivenName">Player Name</param>
    /// <param name="PlayerSourceName1">First Player Last Name</param>
    /// <param name="PlayerSourceName2">Second Player Last Name</param>
    /// <param name="PlayerIsNational">Is</param>
    /// <param name="PlayerZip">Player Postal Code</param>
    /// <param name="PlayerFiscalID">Player Fiscal ID</param>
    /// <param name="Prize">Prize</param>
    /// <param name="BusinessId1">Bussiness ID1 </param>
    /// <param name="BusinessId2">Bussiness ID2 </param>
    /// <param name="BusinessName">Bussiness Name </param>
    /// <param name="RepresentativeId1">Employee ID 1 </param>
    /// <param name="RepresentativeId2">Employee ID 2 </param>
    /// <param name="RepresentativeName">Employee Name</param>
    /// <param name="DocumentId">Identifier of the document to print</param>
    /// <param name="Extension">Extension of the PDF</param>
    /// <returns>Stream of PDF</returns>
    public static System.IO.MemoryStream CreateDocumentEvidence(EVIDENCE_TYPE EvidenceType, Int64 OperationId, OperationCode OpCode, String SiteId, Currency WitholdingTax, DateTime PrizeDateTime, String PlayerId1, String PlayerId2, String PlayerFullName, String PlayerGivenName, String PlayerSourceName1, String PlayerSourceName2, int PlayerIsNational, String PlayerZip, String PlayerFiscalID, Currency Prize, String BusinessId1, String BusinessId2, String BusinessName, String RepresentativeId1, String RepresentativeId2, String RepresentativeName, Byte[] Sign, Int64 DocumentId, out String Extension, SqlTransaction SqlTrx)
    {
      // Convenience overload that forwards to the overload below, which holds all the filling
      // logic. The shared arguments, the out Extension and the transaction are passed through
      // unchanged, so the stream and extension are exactly those of that overload.
      return CreateDocumentEvidence(EvidenceType, OperationId, OpCode, SiteId, WitholdingTax, PrizeDateTime, PlayerId1, PlayerId2, PlayerFullName, PlayerGivenName, PlayerSourceName1, PlayerSourceName2, Prize, BusinessId1, BusinessId2, BusinessName, RepresentativeId1, RepresentativeId2, RepresentativeName, Sign, DocumentId, out Extension, SqlTrx);
    }

    /// <summary>
    /// This function creates the file to print.
    /// </summary>
    /// <param name="EvidenceType">Type of file to create</param>
    /// <param name="OperationId">Operation ID</param>
    /// <param name="SiteId"></param>
    /// <param name="OpCode">Operation Type </param>
    /// <param name="WitholdingTax">Witholding Tax</param>
    /// <param name="PrizeDateTime">PrizeDate</param>
    /// <param name="PlayerId1">Player 1 ID</param>
    /// <param name="PlayerId2">Player 2 ID</param>
    /// <param name="PlayerFullName">Concatenated player Name</param>
    /// <param name="PlayerGivenName">Player Name</param>
    /// <param name="PlayerSourceName1">First Player Last Name</param>
    /// <param name="PlayerSourceName2">Second Player Last Name</param>
    /// <param name="Prize">Prize</param>
    /// <param name="BusinessId1">Bussiness ID1 </param>
    /// <param name="BusinessId2">Bussiness ID2 </param>
    /// <param name="BusinessName">Bussiness Name </param>
    /// <param name="RepresentativeId1">Employee ID 1 </param>
    /// <param name="RepresentativeId2">Employee ID 2 </param>
    /// <param name="RepresentativeName">Employee Name</param>
    /// <param name="DocumentId">Identifier of the document to print</param>
    /// <param name="Extension">Extension of the PDF</param>
    /// <returns>Stream of PDF</returns>
    public static System.IO.MemoryStream CreateDocumentEvidence(EVIDENCE_TYPE EvidenceType, Int64 OperationId, OperationCode OpCode, String SiteId, Currency WitholdingTax, DateTime PrizeDateTime, String PlayerId1, String PlayerId2, String PlayerFullName, String PlayerGivenName, String PlayerSourceName1, String PlayerSourceName2, Currency Prize, String BusinessId1, String BusinessId2, String BusinessName, String RepresentativeId1, String RepresentativeId2, String RepresentativeName, Byte[] Sign, Int64 DocumentId, out String Extension, SqlTransaction SqlTrx)
    {
      Template TemplateTemp = null;
      System.IO.MemoryStream MStream = null;
      // Assigned first because an out parameter must be set on every path. Any early return or
      // exception leaves it empty, so a caller gets an empty extension together with a null
      // stream.
      Extension = string.Empty;

      // Paired with the END message in the finally block, so every call logs both lines, including
      // the early null return when no template is found.
      WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - BEGIN CreateDocumentEvidence OperationId: {0} PlayerFullName: {1}", OperationId, PlayerFullName), Log.Type.Message);

      try
      {
        // GetTemplate chooses the resource and the template kind (PDF or EXCEL) for the evidence
        // type and records the matching file extension on the template. It yields null for an
        // unmapped type or when the resource stream is missing.
        TemplateTemp = GetTemplate(EvidenceType);

        if (TemplateTemp == null)
        {
          // Without a template there is nothing to fill. The finally block still runs; it skips
          // Close because TemplateTemp is null, and it logs END.
          return null;
        }

        // Each case writes largely the same inputs into a different field layout. FEDERAL and
        // STATE use numbered field names, STATE_YU uses descriptive names, and STATE_CA and
        // STATE_CO use cell references.
        switch (EvidenceType)
        {
          case EVIDENCE_TYPE.FEDERAL:
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - CreateDocumentEvidence Switch FEDERAL"), Log.Type.Message);

              // FEDERAL and STATE write the same fields with the same values. The month is written
              // as a plain number without padding, so March gives "3", not "03".
              TemplateTemp.SetField("1", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("2", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("3", PrizeDateTime.Year.ToString());
              TemplateTemp.SetField("4", PlayerId1);
              TemplateTemp.SetField("5", PlayerId2);
              TemplateTemp.SetField("6", PlayerFullName);
              TemplateTemp.SetField("19", Prize.ToString());
              TemplateTemp.SetField("25", WitholdingTax.ToString());
              TemplateTemp.SetField("28", BusinessId1);
              TemplateTemp.SetField("29", BusinessName);
              TemplateTemp.SetField("30", BusinessId2);
              TemplateTemp.SetField("31", RepresentativeName);
              TemplateTemp.SetField("32", RepresentativeId1);
              TemplateTemp.SetField("33", RepresentativeId2);
              // This is the only difference from the STATE layout: field 36 carries the fixed text
              // "F1".
              TemplateTemp.SetField("36", "F1");
            }

            break;

          case EVIDENCE_TYPE.STATE:
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL"), Log.Type.Message);
              // Same mapping as the FEDERAL case, except that field 36 is not set, so the STATE
              // template receives no "F1" marker.
              TemplateTemp.SetField("1", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("2", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("3", PrizeDateTime.Year.ToString());
              TemplateTemp.SetField("4", PlayerId1);
              TemplateTemp.SetField("5", PlayerId2);
              TemplateTemp.SetField("6", PlayerFullName);
              TemplateTemp.SetField("19", Prize.ToString());
              TemplateTemp.SetField("25", WitholdingTax.ToString());
              TemplateTemp.SetField("28", BusinessId1);
              TemplateTemp.SetField("29", BusinessName);
              TemplateTemp.SetField("30", BusinessId2);
              TemplateTemp.SetField("31", RepresentativeName);
              TemplateTemp.SetField("32", RepresentativeId1);
              TemplateTemp.SetField("33", RepresentativeId2);
            }
            break;

          case EVIDENCE_TYPE.STATE_YU:
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_YU"), Log.Type.Message);
              // Unlike FEDERAL and STATE, this layout takes the player name in three parts
              // (PlayerSourceName1, PlayerSourceName2, PlayerGivenName) instead of PlayerFullName.
              // PlayerId2 is written before PlayerId1, each into its own named field.
              TemplateTemp.SetField("MES_26", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("AÑO_26", PrizeDateTime.Year.ToString());
              TemplateTemp.SetField("APELLIDO PATERNO_13", PlayerSourceName1);
              TemplateTemp.SetField("SEGUNDO MATERNO", PlayerSourceName2);
              TemplateTemp.SetField("NOMBRES_13", PlayerGivenName);
              TemplateTemp.SetField("CLAVE ÚNICA DE REGISTRO DE POBLACIÓN_13", PlayerId2);
              TemplateTemp.SetField("REGISTRO FEDERAL DE CONTRIBUYENTES_13", PlayerId1);

              TemplateTemp.SetField("DENOMINACIÓN O RAZÓN SOCIAL_11", BusinessName);
              TemplateTemp.SetField("REGISTRO FEDERAL DE CONTRIBUYENTES_14", BusinessId1);

              TemplateTemp.SetField("NOMBRES_15", RepresentativeName);
              TemplateTemp.SetField("CLAVE ÚNICA DE REGISTRO DE POBLACIÓN_15", RepresentativeId2);
              TemplateTemp.SetField("REGISTRO FEDERAL DE CONTRIBUYENTES_15", RepresentativeId1);

              // ToShortDateString follows the current thread culture, so the date text in this
              // field depends on the machine's regional settings. The extra ToString() returns the
              // same string.
              TemplateTemp.SetField("FECHA DE REALIZACIÓN DEL EVENTO", PrizeDateTime.ToShortDateString().ToString());
              TemplateTemp.SetField("MONTO DEL PREMIO OTORGADO", Prize.ToString());
              TemplateTemp.SetField("VALOR DE LOS SERVICIOS", WitholdingTax.ToString());
            }

            break;

          case EVIDENCE_TYPE.STATE_CA:
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_CA"), Log.Type.Message);
              // STATE_CA targets an EXCEL template, so the field names are cell references. Month
              // and year go to W5 and Z5, and the three name parts to row 11. The two player IDs
              // go to row 13 (Id2 in D13, Id1 in M13), and the prize date, prize and withholding
              // go to row 31.
              TemplateTemp.SetField("W5", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("Z5", PrizeDateTime.Year.ToString());

              TemplateTemp.SetField("D11", PlayerSourceName1);
              TemplateTemp.SetField("M11", PlayerSourceName2);
              TemplateTemp.SetField("U11", PlayerGivenName);

              TemplateTemp.SetField("D13", PlayerId2);
              TemplateTemp.SetField("M13", PlayerId1);

              TemplateTemp.SetField("D17", BusinessName);
              TemplateTemp.SetField("M21", BusinessId1);

              TemplateTemp.SetField("U25", RepresentativeName);
              TemplateTemp.SetField("D27", RepresentativeId2);
              TemplateTemp.SetField("M27", RepresentativeId1);

              TemplateTemp.SetField("D31", PrizeDateTime.ToShortDateString().ToString());
              TemplateTemp.SetField("M31", Prize.ToString());

              TemplateTemp.SetField("U31", WitholdingTax.ToString());
            }

            break;

          case EVIDENCE_TYPE.STATE_CO:
            {
              WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_CO"), Log.Type.Message);
              // STATE_CO writes one row of cells, A3 through U3. A3 gets a folio built from the
              // site, the operation code and the operation's receipt number, which is read inside
              // SqlTrx. If that lookup fails, the folio ends in 0 rather than throwing.
              TemplateTemp.SetField("A3", GetFolio(OperationId, OpCode, SiteId, SqlTrx));
              TemplateTemp.SetField("B3", PrizeDateTime.ToShortDateString().ToString());
              // C3, D3, P3 and U3 receive fixed texts, and S3 receives the constant from
              // GetCodigoImpuesto. Only the remaining cells vary with the inputs.
              TemplateTemp.SetField("C3", "20");
              TemplateTemp.SetField("D3", "Obtención de Premios.");
              TemplateTemp.SetField("E3", BusinessId1);
              TemplateTemp.SetField("F3", BusinessName);
              // G3 is derived from PlayerId1 alone. It is "Extranjero" when PlayerId1 equals the
              // literal in GetTipoReceptor, and "Nacional" otherwise, including when PlayerId1 is
              // null.
              TemplateTemp.SetField("G3", GetTipoReceptor(PlayerId1));
              TemplateTemp.SetField("H3", PlayerId1);
              TemplateTemp.SetField("I3", PlayerId2);
              TemplateTemp.SetField("J3", PlayerFullName);
              TemplateTemp.SetField("K3", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("L3", PrizeDateTime.Month.ToString());
              TemplateTemp.SetField("M3", PrizeDateTime.Year.ToString());
              // Amounts in this layout use ToStringWithoutSymbols rather than the ToString used by
              // the other cases. Prize fills N3, O3 and R3, and WitholdingTax fills Q3 and T3.
              TemplateTemp.SetField("N3", Prize.ToStringWithoutSymbols());
              TemplateTemp.SetField("O3", Prize.ToStringWithoutSymbols());
              TemplateTemp.SetField("P3", "0");
              TemplateTemp.SetField("Q3", WitholdingTax.ToStringWithoutSymbols());
              TemplateTemp.SetField("R3", Prize.ToStringWithoutSymbols());
              TemplateTemp.SetField("S3", GetCodigoImpuesto());
              TemplateTemp.SetField("T3", WitholdingTax.ToStringWithoutSymbols());
              TemplateTemp.SetField("U3", "Pago Provisional");

            }
            break;

          // A type without a case cannot arrive here with a template, because GetTemplate returns
          // null for it and the method has already returned. A new EVIDENCE_TYPE therefore needs a
          // case both there and here.
          default:
            break;
        }

        WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - FillSignature"), Log.Type.Message);
        // Runs after the fields, so the signature image is placed on the filled template. A null
        // Sign adds nothing, and STATE_CO has no signature position.
        FillSignature(EvidenceType, Sign, TemplateTemp);

        // The template is turned into a stream before the finally block closes it. The cast
        // assumes GetStream returns a MemoryStream; any other stream type throws
        // InvalidCastException, which the catch turns into a null result.
        MStream = (MemoryStream)TemplateTemp.GetStream();
        // m_template_ext was set by GetTemplateFromMemoryStream: "pdf" for the PDF layouts and
        // "xlsx" for STATE_CA and STATE_CO.
        Extension = TemplateTemp.m_template_ext;

        WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - Return PDF"), Log.Type.Message);

        return MStream;
      }
      catch (Exception _ex)
      {
        // Any failure in lookup, filling or stream creation is logged with the full exception and
        // reported as a null stream. Extension stays empty, because it is only assigned after
        // GetStream succeeds.
        Log.Exception(_ex);

        return null;
      }
      finally
      {
        // Close runs on success, failure and early return alike. It is skipped only when
        // GetTemplate returned null.
        if (TemplateTemp != null)
        {
          TemplateTemp.Close();
        }

        WELVOLIA.CommonA.Misc.WriteLog(string.Format("CashierDocuments - END CreateDocumentEvidence OperationId: {0} PlayerFullName: {1}", OperationId, PlayerFullName), Log.Type.Message);
      }
    } //CreateDocumentEvidence

    /// <summary>
    /// Reads the receipt number for the operation through the shared operations controller, inside
    /// the caller's transaction. DataOut is only used when Success is set; otherwise the text "0"
    /// is returned. For example, a failed lookup yields "0", and a successful one with 345 yields
    /// "345".
    /// </summary>
    private static string GetNumeroReciboForFolioFromOperation(Int64 OperationId, SqlTransaction SqlTrx)
    {
      ResponseDto<long> numeroRecibo = operationsController.OperationsBusinessLogic.GetNumeroReciboForFolioFromOperation(OperationId, SqlTrx);
      Int64 numeroReciboValue = numeroRecibo.DataOut;
      if (!numeroRecibo.Success)
      {
        numeroReciboValue = 0;
      }
      return numeroReciboValue.ToString();
    }

    /// <summary>
    /// Builds the folio by plain concatenation, with no separators or padding: SiteId, then the
    /// operation-type text for OpCode, then the receipt number. For SiteId "12", a type text "X"
    /// and receipt 345, the folio is "12X345"; a failed receipt lookup gives "12X0". A null SiteId
    /// throws on ToString, which ends in CreateDocumentEvidence's catch.
    /// </summary>
    private static string GetFolio(Int64 OperationId, OperationCode OpCode, String SiteId, SqlTransaction SqlTrx)
    {
      String _folio;
      _folio = SiteId.ToString() + operationsController.OperationsBusinessLogic.GetOperationTypeForFolio(OpCode) + GetNumeroReciboForFolioFromOperation(OperationId, SqlTrx);

      return _folio;
    }

    /// <summary>
    /// Constant written to cell S3 of the STATE_CO layout; changing it changes every document of
    /// that type.
    /// </summary>
    private static string GetCodigoImpuesto()
    {
      return "01";
    }

    /// <summary>
    /// Decides the receiver kind for cell G3 by an exact, case-sensitive comparison of PlayerId1
    /// with one fixed literal. Any other value, an empty string or null yields "Nacional".
    /// </summary>
    private static string GetTipoReceptor(String PlayerId1)
    {
      if (PlayerId1 == "XEXX010101000")
      {
        return "Extranjero";
      }
      else
      {
        return "Nacional";
      }
    }

    /// <summary>
    /// This function prints the electronic signature that could be byte array
    /// </summary>
    /// <param name="EvidenceType">Type of file to print</param>
    /// <param name="Sign">Signature Image</param>
    /// <param name="TemplateTemp">Template to print on</param>
    private static void FillSignature(EVIDENCE_TYPE EvidenceType, Byte[] Sign, Template TemplateTemp)
    {
      // Without a signature image, the template is left as it is, so callers may pass null.
      if (Sign == null)
      {
        return;
      }
      // Each layout has its own fixed rectangle (x, y, width, height) for the image. STATE_CA uses
      // a 150 by 85 box, while the others use 160 by 90. STATE_CO falls to default and never
      // receives a signature.
      switch (EvidenceType)
      {
        case EVIDENCE_TYPE.STATE:
          TemplateTemp.SetImage(Sign, new Rectangle(63, 327, 160, 90));
          break;
        case EVIDENCE_TYPE.STATE_YU:
          TemplateTemp.SetImage(Sign, new Rectangle(40, 240, 160, 90));
          break;
        case EVIDENCE_TYPE.STATE_CA:
          TemplateTemp.SetImage(Sign, new Rectangle(11, 422, 150, 85));
          break;
        case EVIDENCE_TYPE.FEDERAL:
          TemplateTemp.SetImage(Sign, new Rectangle(47, 55, 160, 90));
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Create document PaymentOrder.
    /// </summary>
    /// <param name="PaymentOrder"></param>
    /// <param name="Logo"></param>
    /// <param name="PaymentOrderDoc"></param>
    /// <returns></returns>
    public static Boolean CreateDocumentPaymentOrder(PaymentOrder PaymentOrder, Byte[] Logo, out MemoryStream PaymentOrderDoc)
    {
      // Builds the payment order from two maps. _data_to_replace holds placeholder values
      // (@APO_...), and _fields_names holds the text of each template field, taken from resource
      // strings that contain those placeholders. Every field text has every placeholder replaced
      // before SetField. Returns true with PaymentOrderDoc set, or false when the resource is
      // missing or anything throws, including a key added twice to either dictionary.
      String _value_block;
      String _concatenated_player_name;
      Dictionary<String, String> _data_to_replace = new Dictionary<String, String>();
      Dictionary<String, String> _fields_names = new Dictionary<String, String>();
      String _player_string;

      String _sign;

      // Set up front because an out parameter must be assigned on every path, including the early
      // false returns.
      PaymentOrderDoc = null;
      Template _template;
      String _check_payment_str;

      try
      {
        // beginning loading files
        using (MemoryStream _payment_order = Resource.MemoryStream("PaymentOrder"))
        {
          // A missing PaymentOrder resource is reported as false, without a log entry.
          if (_payment_order == null)
          {
            return false;
          }

          // Document reference and title come from general parameters. The date uses
          // ToLongDateString, which follows the current culture.
          _data_to_replace.Add("@APO_DOC_REFERENCE", Misc.ReadGeneralParams("PaymentOrder", "DocReference"));
          _data_to_replace.Add("@PAYMENT_ORDER_TITLE", Misc.ReadGeneralParams("PaymentOrder", "DocumentTitle"));
          _data_to_replace.Add("@APO_DATETIME", PaymentOrder.OrderDate.ToLongDateString());

          // In TITO mode, an account that IsVirtualAccountById reports as virtual is printed as
          // "---" instead of its numeric ID. In every other case the ID itself is used.
          if (TITO.Utils.IsTitoMode() && WELVOLIA.CommonA.TITO.Utils.IsVirtualAccountById(PaymentOrder.AccountId))
          {
            _data_to_replace.Add("@APO_ACCOUNT_ID", "---");
          }
          else
          {
            _data_to_replace.Add("@APO_ACCOUNT_ID", PaymentOrder.AccountId.ToString());
          }

          // The _SIGN key is added before @APO_PLAYER_NAME because the replace loop does plain
          // substring replacement. If @APO_PLAYER_NAME were applied first, it would also match the
          // start of @APO_PLAYER_NAME_SIGN and leave "_SIGN" after the name. The same holds for
          // @APO_CHECK_PAYMENT_LINE and @APO_CHECK_PAYMENT below; this depends on the dictionary
          // yielding entries in the order they were added.
          _data_to_replace.Add("@APO_PLAYER_NAME_SIGN", PaymentOrder.HolderFullName);
          _data_to_replace.Add("@APO_PLAYER_NAME", PaymentOrder.FormatText(PaymentOrder.HolderFullName));

          // The per-document line template from resources, with spaces and CR/LF removed at both
          // ends, so identifications can be joined with a single line break. It holds the
          // @APO_PLAYER_TYPE_DOC and @APO_PLAYER_DOC_ID placeholders filled below.
          _player_string = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim().Trim(Environment.NewLine.ToCharArray());
          _concatenated_player_name = "";

          // The identification-type lookups below run on this transaction's SqlTransaction. It is
          // disposed when the block ends, before any template work begins.
          using (DB_TRX _trx = new DB_TRX())
          {
            // An ID type that parses as an integer is treated as a type code and looked up for its
            // display name. Any other non-empty text is printed as it is, padded on the right to
            // 20 characters. For example, "5" becomes the looked-up name, while "Passport" becomes
            // "Passport" followed by 12 spaces.
            if (!string.IsNullOrEmpty(PaymentOrder.HolderId1Type))
            {
              int value;
              if (int.TryParse(PaymentOrder.HolderId1Type, out value))
              {
                _concatenated_player_name = _player_string.Replace("@APO_PLAYER_TYPE_DOC", identificationTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, value));
              }
              else
              {
                _concatenated_player_name = _player_string.Replace("@APO_PLAYER_TYPE_DOC", PaymentOrder.HolderId1Type.PadRight(20));
              }

              // Replaced on the whole accumulated text. At this point only the first line exists,
              // so only its placeholder is filled.
              _concatenated_player_name = _concatenated_player_name.Replace("@APO_PLAYER_DOC_ID", PaymentOrder.HolderId1);
            }

            // The second identification is appended on a new line. The Replace after it runs over
            // the whole string, but the first line's @APO_PLAYER_DOC_ID is already gone, so only
            // the second line receives HolderId2. If HolderId1Type is empty, the text starts with
            // that line break.
            if (!string.IsNullOrEmpty(PaymentOrder.HolderId2Type))
            {
              _concatenated_player_name += Environment.NewLine;

              int value;
              if (int.TryParse(PaymentOrder.HolderId2Type, out value))
              {
                _concatenated_player_name += _player_string.Replace("@APO_PLAYER_TYPE_DOC", identificationTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, value));
              }
              else
              {
                _concatenated_player_name += _player_string.Replace("@APO_PLAYER_TYPE_DOC", PaymentOrder.HolderId2Type.PadRight(20));
              }

              _concatenated_player_name = _concatenated_player_name.Replace("@APO_PLAYER_DOC_ID", PaymentOrder.HolderId2);
            }

          }

          // Empty when neither holder ID type is set, so the @APO_DOCS placeholder simply
          // disappears from the text.
          _data_to_replace.Add("@APO_DOCS", _concatenated_player_name);

          // When the country ISO code is MX, the amount is followed, in parentheses, by the text
          // NumberToLetter.PaymentOrderCurrencyString produces for it. Elsewhere only the
          // formatted amount is printed. The result passes through PaymentOrder.FormatText, like
          // the holder name.
          _check_payment_str = PaymentOrder.CheckPayment.ToString();
          if (Resource.CountryISOCode2 == "MX")
          {
            _check_payment_str = _check_payment_str + " (" + NumberToLetter.PaymentOrderCurrencyString(PaymentOrder.CheckPayment) + ")";
          }
          _data_to_replace.Add("@APO_CHECK_PAYMENT_LINE", PaymentOrder.FormatText(_check_payment_str));

          // The bare amount, without the text form. Its key is a prefix of
          // @APO_CHECK_PAYMENT_LINE, which is why that key was added first.
          _data_to_replace.Add("@APO_CHECK_PAYMENT", PaymentOrder.CheckPayment.ToString());
          _data_to_replace.Add("@APO_EFFECTIVE_DAYS", PaymentOrder.EffectiveDays);
          _data_to_replace.Add("@APO_APPLICATION_DATE", PaymentOrder.ApplicationDate.ToLongDateString());
          _data_to_replace.Add("@APO_PAYMENT_TYPE", PaymentOrder.PaymentType);
          _data_to_replace.Add("@APO_BANK_NAME", PaymentOrder.BankName);
          _data_to_replace.Add("@APO_BANK_CUSTOMER_NUMBER", PaymentOrder.BankCustomerNumber);
          _data_to_replace.Add("@APO_BANK_ACCOUNT_NUMBER", PaymentOrder.BankAccountNumber);
          _data_to_replace.Add("@APO_ACCOUNT_BALANCE", PaymentOrder.AccountBalance.ToString());
          _data_to_replace.Add("@APO_TOTAL_DEVOLUTION", PaymentOrder.CashRedeem.TotalDevolution.ToString());

          _data_to_replace.Add("@APO_PRIZE", PaymentOrder.CashRedeem.prize.ToString());

          _data_to_replace.Add("@APO_TAX1", PaymentOrder.CashRedeem.tax1.ToString());
          _data_to_replace.Add("@APO_TAX2", PaymentOrder.CashRedeem.tax2.ToString());
          // The third tax is printed only when its percentage is non-zero. Otherwise its value
          // placeholder becomes empty, and the matching label is blanked below, so that Block3
          // line shows only padding.
          if (PaymentOrder.CashRedeem.tax3_pct != 0)
          {
            _data_to_replace.Add("@APO_TAX3", PaymentOrder.CashRedeem.tax3.ToString());
          }
          else
          {
            _data_to_replace.Add("@APO_TAX3", string.Empty);
          }
          _data_to_replace.Add("@APO_TOTAL_PAYMENT", PaymentOrder.TotalPayment.ToString());
          _data_to_replace.Add("@APO_CASH_PAYMENT", PaymentOrder.CashPayment.ToString());
          _data_to_replace.Add("@APO_AUTHORIZED_BY_TITLE1", PaymentOrder.AuthorizedTitle1);
          _data_to_replace.Add("@APO_AUTHORIZED_BY_NAME1", PaymentOrder.AuthorizedName1);
          _data_to_replace.Add("@APO_AUTHORIZED_BY_TITLE2", PaymentOrder.AuthorizedTitle2);
          _data_to_replace.Add("@APO_AUTHORIZED_BY_NAME2", PaymentOrder.AuthorizedName2);

          // Keys here are template field names. Each value is raw text still containing @APO_
          // placeholders, which the loop further down fills.
          _fields_names.Add("DocReference", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_REFERENCE"));
          _fields_names.Add("DocTitle", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_TITLE"));
          _fields_names.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1_TITLE"));
          _fields_names.Add("Block1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1"));
          _fields_names.Add("TitleBlock2", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK2_TITLE"));
          _fields_names.Add("Block2", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK2"));
          _fields_names.Add("TitleBlock3", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3_TITLE"));
          // The Block3 text depends on how the payment is made: bearer check, nominal check and
          // bank transfer each have their own resource string, and any other CheckType uses the
          // generic one.
          switch (PaymentOrder.CheckType)
          {
            case CurrencyExchangeSubType.BANK_CHECK_NAME_BEARER:
              _value_block = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3_BEARER");
              break;
            case CurrencyExchangeSubType.BANK_CHECK_NAME_NOMINAL:
              _value_block = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3_NOMINAL");
              break;
            case CurrencyExchangeSubType.BANK_TRANSFER:
              _value_block = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3_BT");
              break;
            default:
              _value_block = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3");
              break;
          }

          // Tax labels come from Cashier general parameters with a colon appended. They are padded
          // on the right to 51 characters so the amounts after them start in the same column; a
          // 10-character name becomes 11 characters with the colon, followed by 40 spaces.
          _value_block = _value_block.Replace("@TAX1_NAME", (Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.1.Name") + ":").PadRight(51));
          _value_block = _value_block.Replace("@TAX2_NAME", (Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.2.Name") + ":").PadRight(51));
          // When tax3_pct is zero, the label is an empty string padded to 51 spaces, matching the
          // empty @APO_TAX3 value set earlier.
          _value_block = _value_block.Replace("@TAX3_NAME", ((PaymentOrder.CashRedeem.tax3_pct != 0) ? Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.3.Name") + ":" : string.Empty).PadRight(51));

          _fields_names.Add("Block3", _value_block);

          _fields_names.Add("Sign1", Resource.String("STR_ACCOUNT_PAYMENT_SIGN"));
          // Sign1 is always present. Sign2 and Sign3 get their resource text only when the
          // corresponding authorized name is non-empty; otherwise they stay empty, so no signature
          // line appears for a missing signer.
          _sign = "";
          if (!String.IsNullOrEmpty(PaymentOrder.AuthorizedName1))
          {
            _sign = Resource.String("STR_ACCOUNT_PAYMENT_SIGN1");
          }
          _fields_names.Add("Sign2", _sign);
          _sign = "";
          if (!String.IsNullOrEmpty(PaymentOrder.AuthorizedName2))
          {
            _sign = Resource.String("STR_ACCOUNT_PAYMENT_SIGN2");
          }
          _fields_names.Add("Sign3", _sign);

          // The template is created only after all texts are ready. The resource stream it reads
          // stays open until the using block ends.
          _template = Template.Create(_payment_order, Template.TYPE_TEMPLATE.PDF);

          // Replace payment message.
          foreach (KeyValuePair<string, string> _block in _fields_names)
          {
            // Leading CR/LF characters are removed so a resource string that starts with a line
            // break does not push the field's text down; trailing ones are kept.
            _value_block = _block.Value;
            _value_block = _value_block.TrimStart(Environment.NewLine.ToCharArray());

            foreach (KeyValuePair<String, String> _field in _data_to_replace)
            {
              // Only Block3, the amounts block, pads every substituted value on the left to 17
              // characters, which right-aligns numbers in a fixed column. For example, "1,250.00"
              // (8 characters) gets 9 leading spaces. Values of 17 characters or more are inserted
              // unchanged, and other blocks get the values as they are.
              if (_block.Key == "Block3")
              {
                _value_block = _value_block.Replace(_field.Key, _field.Value.PadLeft(17));
              }
              else
              {
                _value_block = _value_block.Replace(_field.Key, _field.Value);
              }
            }

            _template.SetField(_block.Key, _value_block);
          }

          // The optional logo is drawn in a fixed 100 by 100 box at (83, 655); without a logo, the
          // document has no image.
          if (Logo != null)
          {
            _template.SetImage(Logo, new Rectangle(83, 655, 100, 100));
          }

          // The cast assumes GetStream returns a MemoryStream; any other type would throw and end
          // in the catch with false.
          PaymentOrderDoc = (MemoryStream)_template.GetStream();
        }
      }
      catch (Exception _ex)
      {
        // Failures are logged with the full exception and reported to the caller as false.
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // CreateDocumentPaymentOrder

    /// <summary>
    /// Create document AccountData.
    /// </summary>
    /// <param name="CardData"></param>
    /// <param name="IncludeScannedDocs"></param>
    /// <param name="AccountData"></param>
    /// <returns></returns>
    public static Boolean CreateDocumentAccountData(CardData CardData, bool IncludeScannedDocs, out MemoryStream AccountData)
    {
      // Builds the account data sheet in stages. It counts the final number of pages, then fills
      // the placeholder map from CardData inside one DB transaction. It builds the Block1 and
      // Block2 texts, fills and flattens the main template, then merges pages for each
      // scanned-document type of the holder and, if present, the beneficiary. Returns false,
      // leaving AccountData null, on a missing resource, an unreadable document name or any
      // exception.
      AccountData = null;

      Dictionary<string, string> _account_data_to_replace = new Dictionary<string, string>();
      Dictionary<String, String> _fields_names = new Dictionary<String, String>();
      // Local controllers created per call, used for gender, marital status and
      // identification-type names.
      Bralavia.Accounts.Application.Controllers.Interfaces.ICardDataController _controllerAccounts = new Bralavia.Accounts.Application.Controllers.CardDataController(Bralavia.Logger.Log.GetLogger());
      Bralavia.Accounts.Application.Controllers.Interfaces.IIdentificationTypesController _documentTypesController = new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Bralavia.Logger.Log.GetLogger());

      String _value;

      TemplatePDF _template;
      Dictionary<String, List<Byte[]>> _pdf_imgs, _pdf_imgs_bnf;
      Int32 _constant_length_document;
      Int32 _total_pages;
      Int32 _page_by_block;
      Int32 _current_page;

      String _is_vip_str;
      String _is_winup;

      string _country;

      // The two arguments for the STR_ACCOUNT_PERSONAL_DATA_PAGE resource: the current page and
      // the total page count.
      string[] _total_pages_string = new String[2] { "", "" };

      _pdf_imgs = new Dictionary<string, List<Byte[]>>();
      _pdf_imgs_bnf = new Dictionary<string, List<Byte[]>>();

      // _constant_length_document is the width identification-type names are padded to in the ID
      // lines. _page_by_block is the page number of the main sheet, so scanned-document pages are
      // numbered after it.
      _constant_length_document = 20;
      _page_by_block = 1;

      try
      {
        // begining loading files
        using (MemoryStream _account_data = Resource.MemoryStream("AccountData"))
        {
          if (_account_data == null)
          {
            return false;
          }

          // The main sheet counts as one page; scanned documents add to this below.
          _total_pages = 1;

          if (IncludeScannedDocs)
          {
            // Scanned documents are only grouped and counted when they are requested and
            // LoadAccountDocuments succeeds. If loading fails, the sheet is produced without them
            // and _total_pages stays 1.
            if (CardData.LoadAccountDocuments(null, null))
            {
              // Count the amount of pages removing the same types
              string type_scan_doc_name = "";
              // Groups the holder's scanned documents by the type name GetInfoDocName extracts
              // from each document name, keeping their order within a group. Each group later
              // becomes its own run of pages.
              foreach (IDocument _scan in CardData.PlayerTracking.HolderScannedDocs)
              {
                //Obtaining the type of object
                if (!CardData.GetInfoDocName(_scan.Name, out type_scan_doc_name))
                {
                  // A document whose name yields no type aborts the whole sheet with false.
                  return false;
                }

                if (!_pdf_imgs.ContainsKey(type_scan_doc_name))
                {
                  _pdf_imgs[type_scan_doc_name] = new List<Byte[]>();
                }


                _pdf_imgs[type_scan_doc_name].Add(_scan.Content);
              }

              foreach (KeyValuePair<String, List<Byte[]>> _item in _pdf_imgs)
              {
                // Each type group needs one page per two images, rounded up. Dividing by 2f forces
                // floating-point division, since integer division would drop the odd image. For
                // example, 3 images of one type and 1 of another give 2 + 1 pages, so _total_pages
                // becomes 4.
                _total_pages += (Int32)Math.Ceiling((_item.Value.Count / 2f));
              }

              // Beneficiary documents are grouped and counted the same way, in their own map, and
              // only when the holder has a beneficiary.
              if (CardData.PlayerTracking.HolderHasBeneficiary)
              {
                type_scan_doc_name = "";
                foreach (IDocument _scan in CardData.PlayerTracking.BeneficiaryScannedDocs)
                {
                  //Obtaining the type of object
                  if (!CardData.GetInfoDocName(_scan.Name, out type_scan_doc_name))
                  {
                    return false;
                  }

                  if (!_pdf_imgs_bnf.ContainsKey(type_scan_doc_name))
                  {
                    _pdf_imgs_bnf[type_scan_doc_name] = new List<Byte[]>();
                  }


                  _pdf_imgs_bnf[type_scan_doc_name].Add(_scan.Content);
                }

                foreach (KeyValuePair<String, List<Byte[]>> _item in _pdf_imgs_bnf)
                {
                  _total_pages += (Int32)Math.Ceiling((_item.Value.Count / 2f));
                }
              }
            }
          }

          // Each @APD_ key is a placeholder expected in the texts from AccountFieldsBlock1,
          // AccountFieldsBlock2 or the image-page resources. A key added twice makes
          // Dictionary.Add throw, which ends in the catch with false.
          _account_data_to_replace.Add("@APD_DATETIME", WGDB.Now.ToLongDateString());
          _account_data_to_replace.Add("@APD_ACCOUNT_ID", CardData.AccountId.ToString());
          _account_data_to_replace.Add("@APD_PLAYER_NAME", CardData.PlayerTracking.HolderName);

          String _string_player_name;
          String _identification;

          // The same per-document line resource the payment order uses, trimmed at both ends, so
          // ID lines can be joined with single line breaks.
          _string_player_name = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim();
          _identification = string.Empty;

          using (DB_TRX _trx = new DB_TRX())
          {
            // The primary HolderId is printed only when its type is neither RFC nor CURP. The type
            // name is looked up and padded to 20 characters, so the ID numbers line up across
            // lines.
            if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId) && (CardData.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.RFC && CardData.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.CURP))
            {
              _identification = _string_player_name.Replace("@APO_PLAYER_TYPE_DOC", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, CardData.PlayerTracking.HolderIdType).PadRight(_constant_length_document));
              _identification = _identification.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId);
            }

            // Line breaks are inserted only between lines, never before the first one, so the
            // block has no leading empty line whichever IDs exist.
            if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId1))
            {
              if (!String.IsNullOrEmpty(_identification))
              {
                _identification += Environment.NewLine;
              }

              _identification += _string_player_name.Replace("@APO_PLAYER_TYPE_DOC", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, CardData.PlayerTracking.HolderId1Type).PadRight(_constant_length_document));
              // Replace works on the whole accumulated text, but earlier lines no longer contain
              // the placeholder, so only the line just appended receives HolderId1. The same
              // applies to HolderId2 below.
              _identification = _identification.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId1);
            }
            if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId2))
            {
              if (!String.IsNullOrEmpty(_identification))
              {
                _identification += Environment.NewLine;
              }

              _identification += _string_player_name.Replace("@APO_PLAYER_TYPE_DOC", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, CardData.PlayerTracking.HolderId2Type).PadRight(_constant_length_document));
              _identification = _identification.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId2);
            }

            // The VIP and WinUp flags become the localized yes/no resource texts.
            _is_vip_str = (CardData.PlayerTracking.HolderIsVIP) ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO");

            _account_data_to_replace.Add("@APD_DOCS", _identification);
            _account_data_to_replace.Add("@APD_GENDER", _controllerAccounts.CardDataBusinessLogic.GenderString(CardData.PlayerTracking.HolderGender));
            _account_data_to_replace.Add("@APD_NATIONALITY", CardData.NationalitiesString((Int32)CardData.PlayerTracking.HolderNationality));
            _account_data_to_replace.Add("@APD_BIRTH_DATE", ((CardData.PlayerTracking.HolderBirthDate != DateTime.MinValue) ? CardData.PlayerTracking.HolderBirthDate.ToShortDateString() : String.Empty));
            _account_data_to_replace.Add("@APD_WEDDING_DATE", ((CardData.PlayerTracking.HolderWeddingDate != DateTime.MinValue) ? CardData.PlayerTracking.HolderWeddingDate.ToShortDateString() : String.Empty));
            _account_data_to_replace.Add("@APD_BIRTH_COUNTRY", CardData.CountriesString((Int32)CardData.PlayerTracking.HolderBirthCountry));
            _account_data_to_replace.Add("@APD_CREATION_DATE", CardData.PlayerTracking.CreationDate.ToShortDateString());
            _account_data_to_replace.Add("@APD_MARITAL_STATUS", _controllerAccounts.CardDataBusinessLogic.MaritalStatusString((ACCOUNT_MARITAL_STATUS)CardData.PlayerTracking.HolderMaritalStatus));
            _account_data_to_replace.Add("@APD_OCCUPATION", CardData.OccupationsDescriptionString(CardData.PlayerTracking.HolderOccupationId));
            _account_data_to_replace.Add("@APD_IS_VIP", _is_vip_str);
            // @APD_IS_WINUP is only added under the same IsWinupWalletEnabled check that makes
            // AccountFieldsBlock1 emit the placeholder, so the text and the map stay in step.
            if (WELVOLIA.CommonA.Misc.IsWinupWalletEnabled())
            {
              _is_winup = CardData.PlayerTracking.IsWinUp ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO");
              _account_data_to_replace.Add("@APD_IS_WINUP", _is_winup);
            }

            // The scanned-document list is only needed when AccountFieldsBlock1 prints the
            // @APD_ID3_TYPE_STR line, which happens under this same IncludeScannedDocs condition.
            if (IncludeScannedDocs)
            {
              // Without a stored HolderId3Type, the list is built from the scanned documents
              // themselves. Otherwise DocIdTypeStringList renders the stored value.
              if (String.IsNullOrEmpty(CardData.PlayerTracking.HolderId3Type))
              {
                StringBuilder _id3_type = new StringBuilder();
                foreach (IDocument _scan in CardData.PlayerTracking.HolderScannedDocs)
                {
                  string type_name_doc;
                  if (CardData.GetInfoDocName(_scan.Name, out type_name_doc))
                  {
                    int _doc_type;
                    // A type name that does not parse leaves _doc_type at 0, and zero or negative
                    // values are skipped, so only positive numeric types are listed, separated by
                    // ", ". There is one entry per document, so two scans of the same type appear
                    // twice.
                    int.TryParse(type_name_doc, out _doc_type);
                    if (_doc_type > 0)
                    {
                      if (_id3_type.Length > 0)
                      {
                        _id3_type.Append(", ");
                      }
                      // The reception-agreement type is shown with the text of the Reception
                      // general parameter instead of an identification-type name.
                      if (_doc_type == (Int32)AccountDocuments.DocumentType.RECEPTION_AGREEMENT_CASHIER_TEXT)
                      {
                        _id3_type.Append(GeneralParam.GetString("Reception", "Agreement.CashierTex"));
                      }
                      else
                      {
                        _id3_type.Append(_documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, _doc_type));
                      }
                    }
                  }
                }

                _account_data_to_replace.Add("@APD_ID3_TYPE_STR", _id3_type.ToString());
              }
              else
              {
                _account_data_to_replace.Add("@APD_ID3_TYPE_STR", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeStringList(_trx.SqlTransaction, CardData.PlayerTracking.HolderId3Type, true));
              }

            }
            _account_data_to_replace.Add("@APD_PHONE01", CardData.PlayerTracking.HolderPhone01);
            _account_data_to_replace.Add("@APD_PHONE02", CardData.PlayerTracking.HolderPhone02);
            _account_data_to_replace.Add("@APD_EMAIL01", CardData.PlayerTracking.HolderEmail01);
            _account_data_to_replace.Add("@APD_EMAIL02", CardData.PlayerTracking.HolderEmail02);
            _account_data_to_replace.Add("@APD_TWITTER", CardData.PlayerTracking.HolderTwitter);


            // Collects the label of every authorized contact method in a fixed order (mail, SMS,
            // phone, bulk mail) and joins them with commas and no spaces. With none authorized,
            // the placeholder becomes empty.
            List<String> _contact_methods_list = new List<String>();
            // Contact methods
            if (CardData.IsMethodContactActived(CardData.PlayerTracking.AuthorizedMethodContact, PREFERRED_METHOD_CONTACT.MAIL))
            {
              _contact_methods_list.Add(Resource.String("STR_FRM_PLAYER_EDIT_EMAIL"));
            }
            if (CardData.IsMethodContactActived(CardData.PlayerTracking.AuthorizedMethodContact, PREFERRED_METHOD_CONTACT.SMS))
            {
              _contact_methods_list.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_SMS"));
            }
            if (CardData.IsMethodContactActived(CardData.PlayerTracking.AuthorizedMethodContact, PREFERRED_METHOD_CONTACT.PHONE))
            {
              _contact_methods_list.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_CALL"));
            }
            if (CardData.IsMethodContactActived(CardData.PlayerTracking.AuthorizedMethodContact, PREFERRED_METHOD_CONTACT.BULKMAIL))
            {
              _contact_methods_list.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_MAILING"));
            }
            if (_contact_methods_list.Count > 0)
            {
              _account_data_to_replace.Add("@CONTACT_METHOD", String.Join(",", _contact_methods_list.ToArray()));
            }
            else
            {
              _account_data_to_replace.Add("@CONTACT_METHOD", string.Empty);
            }

            _account_data_to_replace.Add("@PREFFER_CONTACT_METHOD", CardData.PreferredContactString((CONTACT_METHODS)CardData.PlayerTracking.PreferredMethod));

            // With ExtNum visible, the exterior number is appended after a comma when it is not
            // the empty string; for example, street "Main St" and number "12" give "Main St, 12".
            // The same rule is applied to the second and third addresses below.
            if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true))
            {
              _account_data_to_replace.Add("@APD_ADDRESS01",
                                          CardData.PlayerTracking.HolderAddress01 + (CardData.PlayerTracking.HolderExtNumber != string.Empty ? ", " + CardData.PlayerTracking.HolderExtNumber : string.Empty));
            }
            else
            {
              _account_data_to_replace.Add("@APD_ADDRESS01", CardData.PlayerTracking.HolderAddress01);
            }
            _account_data_to_replace.Add("@APD_ADDRESS02", CardData.PlayerTracking.HolderAddress02);
            _account_data_to_replace.Add("@APD_ADDRESS03", CardData.PlayerTracking.HolderAddress03);
            _account_data_to_replace.Add("@APD_CITY", CardData.PlayerTracking.HolderCity);
            _account_data_to_replace.Add("@APD_ZIP", CardData.PlayerTracking.HolderZip);

            
            // The country's two-letter ISO code lets FedEntitiesString resolve the federal entity
            // within that country. The same lookup is repeated for each address.
            _country = CardData.CountriesStringIso2(CardData.PlayerTracking.HolderAddressCountry);
            _account_data_to_replace.Add("@APD_FED_ENTITY", CardData.FedEntitiesString(CardData.PlayerTracking.HolderFedEntity, _country));

            _account_data_to_replace.Add("@APD_COUNTRY", CardData.CountriesString(CardData.PlayerTracking.HolderAddressCountry));

            if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true))
            {
              _account_data_to_replace.Add("@APD_ALT_STREET",
                                          CardData.PlayerTracking.HolderAddress01Alt + (CardData.PlayerTracking.HouseNumberAlt != string.Empty ? ", " + CardData.PlayerTracking.HouseNumberAlt : string.Empty));
            }
            else
            {
              _account_data_to_replace.Add("@APD_ALT_STREET", CardData.PlayerTracking.HolderAddress01Alt);
            }
            _account_data_to_replace.Add("@APD_ALT_ADDRESS02", CardData.PlayerTracking.HolderAddress02Alt);
            _account_data_to_replace.Add("@APD_ALT_ADDRESS03", CardData.PlayerTracking.HolderAddress03Alt);
            _account_data_to_replace.Add("@APD_ALT_CITY", CardData.PlayerTracking.HolderCityAlt);
            _account_data_to_replace.Add("@APD_ALT_ZIP", CardData.PlayerTracking.HolderZipAlt);

            
            _country = CardData.CountriesStringIso2(CardData.PlayerTracking.HolderAddressCountryAlt);
            _account_data_to_replace.Add("@APD_ALT_STATE_NAME", CardData.FedEntitiesString(CardData.PlayerTracking.HolderFedEntityAlt, _country));

            _account_data_to_replace.Add("@APD_ALT_COUNTRY", CardData.CountriesString(CardData.PlayerTracking.HolderAddressCountryAlt));

            if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true))
            {
              _account_data_to_replace.Add("@APD_TER_STREET",
                                            CardData.PlayerTracking.HolderThirdAddress01 + (CardData.PlayerTracking.HolderThirdAddressHouseNumber != string.Empty ? ", " + CardData.PlayerTracking.HolderThirdAddressHouseNumber : string.Empty));
            }
            else
            {
              _account_data_to_replace.Add("@APD_TER_STREET", CardData.PlayerTracking.HolderThirdAddress01);
            }
            _account_data_to_replace.Add("@APD_TER_ADDRESS02", CardData.PlayerTracking.HolderThirdAddress02);
            _account_data_to_replace.Add("@APD_TER_ADDRESS03", CardData.PlayerTracking.HolderThirdAddress03);
            _account_data_to_replace.Add("@APD_TER_CITY", CardData.PlayerTracking.HolderThirdAddressCity);
            _account_data_to_replace.Add("@APD_TER_ZIP", CardData.PlayerTracking.HolderThirdAddressZip);
            
            _country = CardData.CountriesStringIso2(CardData.PlayerTracking.HolderThirdAddressCountry);
            _account_data_to_replace.Add("@APD_TER_STATE_NAME", CardData.FedEntitiesString(CardData.PlayerTracking.HolderThirdAddressFedEntity, _country));
            _account_data_to_replace.Add("@APD_TER_COUNTRY", CardData.CountriesString(CardData.PlayerTracking.HolderThirdAddressCountry));

            // Hotel Address
            if (GeneralParam.GetBoolean("Features", "Hotels", false))
            {
              // Hotel placeholders are added only when the Hotels feature is on, the same
              // condition under which AccountFieldsBlock2 emits them. Null values become empty
              // strings.
              _account_data_to_replace.Add("@APD_HOTEL_STREET", CardData.PlayerTracking.HolderHotelStreet ?? string.Empty);
              _account_data_to_replace.Add("@APD_HOTEL_CITY", CardData.PlayerTracking.HolderHotelCity ?? string.Empty);
              _account_data_to_replace.Add("@APD_HOTEL_ZIP", CardData.PlayerTracking.HolderHotelZip ?? string.Empty);
              _account_data_to_replace.Add("@APD_HOTEL_STATE_NAME", CardData.PlayerTracking.HolderHotelFederalEntityName ?? string.Empty);
              _account_data_to_replace.Add("@APD_HOTEL_COUNTRY", CardData.PlayerTracking.HolderHotelCountryName ?? string.Empty);
            }

            // The beneficiary block is built only when HasBeneficiaryAndNotAMLExternalControl
            // allows it and the holder has a beneficiary. Otherwise @APD_BENEFICIARY is emptied
            // and no beneficiary text appears.
            if (WELVOLIA.CommonA.Misc.HasBeneficiaryAndNotAMLExternalControl() && CardData.PlayerTracking.HolderHasBeneficiary)
            {
              // Unlike the main blocks, the beneficiary block is filled here, directly in a
              // StringBuilder. The finished text becomes the value of @APD_BENEFICIARY, which
              // AccountFieldsBlock2 places at its end.
              StringBuilder _holder_data_block3 = new StringBuilder(Resource.String("STR_ACCOUNT_PERSONAL_DATA_BLOCK3").Trim(Environment.NewLine.ToCharArray()));

              _account_data_to_replace.Add("@APD_BEN_NAME", CardData.PlayerTracking.BeneficiaryName);
              _holder_data_block3.Replace("@APD_BEN_NAME", CardData.PlayerTracking.BeneficiaryName);

              // Same ID line layout as for the holder, reusing _identification for the
              // beneficiary's IDs.
              _string_player_name = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim();
              _identification = string.Empty;

              if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId1))
              {
                _identification = _string_player_name.Replace("@APO_PLAYER_TYPE_DOC", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, CardData.PlayerTracking.BeneficiaryId1Type).PadRight(_constant_length_document));
                _identification = _identification.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.BeneficiaryId1);
              }
              if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId2))
              {
                if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId1))
                {
                  // The separator is a line break padded to six characters in total, for example
                  // CR LF plus four spaces, so the second ID line is indented.
                  _identification += Environment.NewLine.PadRight(6);
                }
                _identification += _string_player_name.Replace("@APO_PLAYER_TYPE_DOC", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(_trx.SqlTransaction, CardData.PlayerTracking.BeneficiaryId2Type).PadRight(_constant_length_document));
                _identification = _identification.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.BeneficiaryId2);
              }

              // When the beneficiary has no IDs, @APD_BEN_DOCS is replaced by an empty string,
              // which can leave a whitespace-only line. The multiline regex removes every such
              // line together with the line breaks after it, and the builder's content is swapped
              // for the result.
              _holder_data_block3.Replace("@APD_BEN_DOCS", _identification);
              if (String.IsNullOrEmpty(_identification))
              {
                _identification = System.Text.RegularExpressions.Regex.Replace(_holder_data_block3.ToString(), @"^\s+$[\r\n]*", "", System.Text.RegularExpressions.RegexOptions.Multiline);
                _holder_data_block3.Remove(0, _holder_data_block3.Length);
                _holder_data_block3.Append(_identification);
              }

              _holder_data_block3.Replace("@APD_BEN_GENDER", _controllerAccounts.CardDataBusinessLogic.GenderString(CardData.PlayerTracking.BeneficiaryGender));
              _holder_data_block3.Replace("@APD_BEN_BIRTH_DATE", (CardData.PlayerTracking.BeneficiaryBirthDate != DateTime.MinValue) ? CardData.PlayerTracking.BeneficiaryBirthDate.ToShortDateString() : String.Empty);
              _holder_data_block3.Replace("@APD_BEN_OCCUPATION", CardData.OccupationsDescriptionString(CardData.PlayerTracking.BeneficiaryOccupationId));

              // A stored BeneficiaryId3Type is rendered as a list of type names; without one, the
              // line shows the "none" resource text.
              if (!string.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId3Type))
              {
                _account_data_to_replace.Add("@APD_BEN_ID3_TYPE_STR", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeStringList(_trx.SqlTransaction, CardData.PlayerTracking.BeneficiaryId3Type, true));
                _holder_data_block3.Replace("@APD_BEN_ID3_TYPE_STR", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeStringList(_trx.SqlTransaction, CardData.PlayerTracking.BeneficiaryId3Type, true));
              }
              else
              {
                _holder_data_block3.Replace("@APD_BEN_ID3_TYPE_STR", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_SCANNED_DOC_NONE"));
              }

              // The finished beneficiary text is stored as the value that replaces
              // @APD_BENEFICIARY in Block2.
              _account_data_to_replace.Add("@APD_BENEFICIARY", _holder_data_block3.ToString());
            }
            else
            {
              _account_data_to_replace.Add("@APD_BENEFICIARY", string.Empty);
            }
          }

          // The main template receives four fields: the title, the two generated blocks and the
          // page label.
          _fields_names.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1_TITLE"));
          _fields_names.Add("Block1", AccountFieldsBlock1(IncludeScannedDocs));
          _fields_names.Add("Block2", AccountFieldsBlock2(CardData));

          // The main sheet is page 1 of _total_pages; with the earlier example, the arguments are
          // "1" and "4".
          _total_pages_string[0] = _page_by_block.ToString();
          _total_pages_string[1] = _total_pages.ToString();
          _fields_names.Add("Page", Resource.String("STR_ACCOUNT_PERSONAL_DATA_PAGE", _total_pages_string));

          // The cast to TemplatePDF gives access to Fill, SetIsChangedOff and Merge, which are
          // used below.
          _template = (TemplatePDF)Template.Create(_account_data, Template.TYPE_TEMPLATE.PDF);

          // Replace holder account data message.
          foreach (KeyValuePair<string, string> _block in _fields_names)
          {
            // Each field text gets every placeholder in the map replaced. Placeholders with no
            // entry in the map stay in the text as written.
            _value = _block.Value;
            _value = _value.TrimStart(Environment.NewLine.ToCharArray());

            foreach (KeyValuePair<String, String> _field in _account_data_to_replace)
            {
              _value = _value.Replace(_field.Key, _field.Value);
            }

            _template.SetField(_block.Key, _value);
          }

          // With we fill all the fields we flatten the document 
          _template.Fill();

          // now it is to Off the flag for prevent the rewriting this document
          _template.SetIsChangedOff();

          // _current_page starts at the main sheet's page and is passed into, and back out of,
          // each CreateDocumentsForDocImages call. Numbering therefore continues across types and
          // then into the beneficiary pages.
          _current_page = _page_by_block;
          if (_pdf_imgs.Count > 0)
          {
            foreach (KeyValuePair<String, List<Byte[]>> _item in _pdf_imgs)
            {
              MemoryStream _mm_pd = null;
              // Every holder type except the reception-agreement text gets image pages built from
              // its scans, two per page.
              if (_item.Key != ((int)AccountDocuments.DocumentType.RECEPTION_AGREEMENT_CASHIER_TEXT).ToString())
              {

                // A failure building any type's pages aborts the whole sheet with false.
                if (!CreateDocumentsForDocImages(_item.Key, _account_data_to_replace, _item.Value, false, _total_pages, _current_page, out _current_page, out _mm_pd))
                {

                  return false;
                }

                _template.Merge(_mm_pd);
              }
              else
              {
                _mm_pd = null;
                // Reception-agreement documents are not rendered as images. Their raw bytes are
                // concatenated in order into one stream, which is merged directly as document
                // content and counted as one page.
                _current_page++;

                using (_mm_pd = new MemoryStream())
                {
                  foreach (Byte[] _text in _item.Value)
                  {
                    foreach (Byte _char in _text)
                    {
                      _mm_pd.WriteByte(_char);
                    }
                  }

                  _template.Merge(_mm_pd);
                }
              }
            }
          }

          // Beneficiary pages come after all holder pages and use the beneficiary titles
          // (IsBeneficiary true). The reception-agreement exception does not apply to them.
          if (_pdf_imgs_bnf.Count > 0)
          {
            foreach (KeyValuePair<String, List<Byte[]>> _item in _pdf_imgs_bnf)
            {
              MemoryStream _mm_pd = null;
              if (!CreateDocumentsForDocImages(_item.Key, _account_data_to_replace, _item.Value, true, _total_pages, _current_page, out _current_page, out _mm_pd))
              {
                  return false;
              }

              _template.Merge(_mm_pd);
            }
          }

          // The merged document, with the main sheet first and then all scanned-document pages, is
          // returned as a single stream.
          AccountData = (MemoryStream)_template.GetStream();
        }
      }
      catch (Exception _ex)
      {
        // Only the exception message is logged here, not the full exception as in the evidence and
        // payment-order methods; the caller gets false.
        Log.Message("Exception in CreateDocumentAccountData: " + _ex.Message);

        return false;
      }

      return true;
    } // CreateDocumentAccountData

    /// <summary>
    /// AccountFieldsBlock1 return a string that contains all the tag necessary to represent the ressult in the document
    /// </summary>
    /// <param name="IncludeScannedDocs">If add the block containing the scanned doc visible by the user profile</param>
    /// <returns></returns>
    private static string AccountFieldsBlock1(bool IncludeScannedDocs)
    {
      // Builds the Block1 template text line by line. Each line is a resource label padded on the
      // right to 21 characters, followed by an @APD_ placeholder, so values start in one column; a
      // 6-character label gets 15 spaces. CreateDocumentAccountData replaces the placeholders
      // later. Lines governed by Account.VisibleField parameters use a default of true.
      StringBuilder _string_block;
      Int32 _padding;
      _padding = 21;

      _string_block = new StringBuilder("");

      // For the block -Holder-
      _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE")).PadRight(_padding, ' ') + "@APD_DATETIME");
      // An empty line separates the date from the holder data.
      _string_block.AppendLine("");

      _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_ACCOUNT_NUMBER")).PadRight(_padding, ' ') + "@APD_ACCOUNT_ID");
      _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_PLAYER_NAME")).PadRight(_padding, ' ') + "@APD_PLAYER_NAME");
      // @APD_DOCS has no label because its value already consists of labeled identification lines,
      // one per ID.
      _string_block.AppendLine("@APD_DOCS");
      _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_GENDER")).PadRight(_padding, ' ') + "@APD_GENDER");
      if (GeneralParam.GetBoolean("Account.VisibleField", "Nationality", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_NACIONALITY")).PadRight(_padding, ' ') + "@APD_NATIONALITY");
      }
      _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE_BIRTH")).PadRight(_padding, ' ') + "@APD_BIRTH_DATE");
      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthCountry", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_BIRTH_COUNTRY")).PadRight(_padding, ' ') + "@APD_BIRTH_COUNTRY");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "CreationDate", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_CREATION_DATE")).PadRight(_padding, ' ') + "@APD_CREATION_DATE");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "WeddingDate", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE_WEDDING")).PadRight(_padding, ' ') + "@APD_WEDDING_DATE");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "MaritalStatus", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_MARITAL_STATUS")).PadRight(_padding, ' ') + "@APD_MARITAL_STATUS");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Occupation", true))
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_OCCUPATION")).PadRight(_padding, ' ') + "@APD_OCCUPATION");
      }
      // The VIP line is always present, unlike most lines here, which depend on visibility
      // parameters.
      _string_block.AppendLine((Resource.String("STR_VIP_VIP")).PadRight(_padding, ' ') + "@APD_IS_VIP");

      if (WELVOLIA.CommonA.Misc.IsWinupWalletEnabled())
      {
        // The WinUp label is a fixed English text rather than a resource string.
        _string_block.AppendLine("Winup Wallet".PadRight(_padding, ' ') + "@APD_IS_WINUP");
      }

      // The scanned-document line appears only when scanned documents are requested.
      // CreateDocumentAccountData adds @APD_ID3_TYPE_STR under the same condition.
      if (IncludeScannedDocs)
      {
        _string_block.AppendLine((Resource.String("STR_ACCOUNT_PERSONAL_DATA_SCANNED_DOC")).PadRight(_padding, ' ') + "@APD_ID3_TYPE_STR");
      }

      return _string_block.ToString();
    } //  AccountFieldsBlock1

    /// <summary>
    /// AccountFieldsBlock2 return a string that contains all the tag necessary to represent the ressult in the document
    /// </summary>
    /// <param name="cardData">The information of the account</param>
    /// <returns>Formatted string block</returns>
    private static string AccountFieldsBlock2(CardData cardData)
    {
      // Builds the Block2 template text: contact data, up to three addresses, the optional hotel
      // address and, last, the beneficiary placeholder. Value lines are indented by four spaces,
      // with labels padded to 21 characters; section headers are not indented. The empty lines
      // between sections are added whatever the visibility settings are.
      StringBuilder _string_block;
      Int32 _padding;
      _padding = 21;

      _string_block = new StringBuilder("");

      // For the block -Holder Contact-
      String _value_padding = new string(' ', 4);
      // The contact header is printed when at least one of the five contact fields is visible.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true) || GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true) || GeneralParam.GetBoolean("Account.VisibleField", "Email1", true) || GeneralParam.GetBoolean("Account.VisibleField", "Email2", true) || GeneralParam.GetBoolean("Account.VisibleField", "TwitterAccount", true))
      {
        _string_block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_CONTACT"));
      }
      // With both phones visible, they get numbered labels. With only one visible, that phone gets
      // the generic label, so a single number is not labeled first or second. Emails follow the
      // same rule.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true) && GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE1")).PadRight(_padding, ' ') + "@APD_PHONE01");
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE2")).PadRight(_padding, ' ') + "@APD_PHONE02");
      }
      else
      {
        if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE")).PadRight(_padding, ' ') + "@APD_PHONE01");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE")).PadRight(_padding, ' ') + "@APD_PHONE02");
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Email1", true) && GeneralParam.GetBoolean("Account.VisibleField", "Email2", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL1")).PadRight(_padding, ' ') + "@APD_EMAIL01");
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL2")).PadRight(_padding, ' ') + "@APD_EMAIL02");
      }
      else
      {
        if (GeneralParam.GetBoolean("Account.VisibleField", "Email1", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL")).PadRight(_padding, ' ') + "@APD_EMAIL01");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Email2", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL")).PadRight(_padding, ' ') + "@APD_EMAIL02");
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "TwitterAccount", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_TWITTER")).PadRight(_padding, ' ') + "@APD_TWITTER");
      }

      // The authorized-methods line depends on Account.Visible/MethodContact. The preferred-method
      // line is nested inside it, so hiding the first also hides the second.
      if (GeneralParam.GetBoolean("Account.Visible", "MethodContact", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_METHOD_CONTACT")).PadRight(_padding, ' ') + "@CONTACT_METHOD");
        if (GeneralParam.GetBoolean("Account.RequestedField", "PreferredContactMethod.Enabled", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_VOUCHER_ACCOUNT_PREFERRED_CONTACT_METHOD")).PadRight(_padding, ' ') + "@PREFFER_CONTACT_METHOD");
        }
      }

      //  -Holder Address1-

      _string_block.AppendLine("");

      // The first address title is printed when any address field is visible. A non-empty
      // Custom.Address1.GroupName replaces the default title.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address02", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address03", true) || GeneralParam.GetBoolean("Account.VisibleField", "City", true) || GeneralParam.GetBoolean("Account.VisibleField", "Zip", true) || GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true) || GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
      {
        if (String.IsNullOrEmpty(GeneralParam.GetString("Account.Fields", "Custom.Address1.GroupName")))
        {
          _string_block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS_TITLE"));
        }
        else
        {
          _string_block.AppendLine(GeneralParam.GetString("Account.Fields", "Custom.Address1.GroupName"));
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS")).PadRight(_padding, ' ') + "@APD_ADDRESS01");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS2")).PadRight(_padding, ' ') + "@APD_ADDRESS02");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS3")).PadRight(_padding, ' ') + "@APD_ADDRESS03");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_CITY")).PadRight(_padding, ' ') + "@APD_CITY");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ZIP")).PadRight(_padding, ' ') + "@APD_ZIP");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_FED_ENTITY")).PadRight(_padding, ' ') + "@APD_FED_ENTITY");
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
      {
        _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_COUNTRY")).PadRight(_padding, ' ') + "@APD_COUNTRY");
      }

      // -Holder Address ALT-   

      _string_block.AppendLine("");

      // The second address title needs both a visible address field and SecondAddress. The default
      // title gets " 2" appended, while a custom group name is used as it is.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address02", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address03", true) || GeneralParam.GetBoolean("Account.VisibleField", "City", true) || GeneralParam.GetBoolean("Account.VisibleField", "Zip", true) || GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true) || GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
      {
        if (GeneralParam.GetBoolean("Account.Visible", "SecondAddress", true))
        {
          if (String.IsNullOrEmpty(GeneralParam.GetString("Account.Fields", "Custom.Address2.GroupName")))
          {
            _string_block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS_TITLE") + " 2");
          }
          else
          {
            _string_block.AppendLine(GeneralParam.GetString("Account.Fields", "Custom.Address2.GroupName"));
          }
        }
      }

      // Second-address lines depend on SecondAddress plus the same per-field parameters as the
      // first address, so hiding a field hides it in all three addresses.
      if (GeneralParam.GetBoolean("Account.Visible", "SecondAddress", true))
      {
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS")).PadRight(_padding, ' ') + "@APD_ALT_STREET");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS2")).PadRight(_padding, ' ') + "@APD_ALT_ADDRESS02");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS3")).PadRight(_padding, ' ') + "@APD_ALT_ADDRESS03");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_CITY")).PadRight(_padding, ' ') + "@APD_ALT_CITY");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ZIP")).PadRight(_padding, ' ') + "@APD_ALT_ZIP");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_FED_ENTITY")).PadRight(_padding, ' ') + "@APD_ALT_STATE_NAME");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_COUNTRY")).PadRight(_padding, ' ') + "@APD_ALT_COUNTRY");
        }
      }

      // -Holder Address TER-     

      _string_block.AppendLine("");

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address02", true) || GeneralParam.GetBoolean("Account.VisibleField", "Address03", true) || GeneralParam.GetBoolean("Account.VisibleField", "City", true) || GeneralParam.GetBoolean("Account.VisibleField", "Zip", true) || GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true) || GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
      {
        // The third address follows the same rules, using ThirdAddress, " 3" and
        // Custom.Address3.GroupName.
        if (GeneralParam.GetBoolean("Account.Visible", "ThirdAddress", true))
        {
          if (String.IsNullOrEmpty(GeneralParam.GetString("Account.Fields", "Custom.Address3.GroupName")))
          {
            _string_block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS_TITLE") + " 3");
          }
          else
          {
            _string_block.AppendLine(GeneralParam.GetString("Account.Fields", "Custom.Address3.GroupName"));
          }
        }
      }

      if (GeneralParam.GetBoolean("Account.Visible", "ThirdAddress", true))
      {
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS")).PadRight(_padding, ' ') + "@APD_TER_STREET");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS2")).PadRight(_padding, ' ') + "@APD_TER_ADDRESS02");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS3")).PadRight(_padding, ' ') + "@APD_TER_ADDRESS03");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_CITY")).PadRight(_padding, ' ') + "@APD_TER_CITY");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ZIP")).PadRight(_padding, ' ') + "@APD_TER_ZIP");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_FED_ENTITY")).PadRight(_padding, ' ') + "@APD_TER_STATE_NAME");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_COUNTRY")).PadRight(_padding, ' ') + "@APD_TER_COUNTRY");
        }
      }

      // -Hotel Address
      if (GeneralParam.GetBoolean("Features", "Hotels", false))
      {
        // The hotel section uses a subset of the address fields (street, city, zip, federal
        // entity, country) and shares their visibility parameters.
        _string_block.AppendLine("");
        _string_block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_HOTEL_ADDRESS_TITLE"));

        if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS")).PadRight(_padding, ' ') + "@APD_HOTEL_STREET");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_CITY")).PadRight(_padding, ' ') + "@APD_HOTEL_CITY");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_ZIP")).PadRight(_padding, ' ') + "@APD_HOTEL_ZIP");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_FED_ENTITY")).PadRight(_padding, ' ') + "@APD_HOTEL_STATE_NAME");
        }
        if (GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true))
        {
          _string_block.AppendLine(_value_padding + (Resource.String("STR_ACCOUNT_PERSONAL_DATA_COUNTRY")).PadRight(_padding, ' ') + "@APD_HOTEL_COUNTRY");
        }
      }

      // -Holder Beneficiary    
      _string_block.AppendLine("");

      // Placeholder for the whole beneficiary block. CreateDocumentAccountData fills it, or
      // empties it when there is no beneficiary.
      _string_block.AppendLine("@APD_BENEFICIARY");

      return _string_block.ToString();
    } // AccountFieldsBlock2

    /// <summary>
    /// This funtion create a byte array that containt the pdf documents with the images content that will be printed over the next pdf
    /// </summary>
    /// <param name="TypeDoc">Type of document that will be printed</param>
    /// <param name="AccData">Document account data</param>
    /// <param name="Imgs">List of images</param>
    /// <param name="IsBeneficiary">Check if the doc is Beneficiary</param>
    /// <param name="TotalPages">Total Pages of the document</param>
    /// <param name="InCurrentPage">Current Page of the document</param>
    /// <param name="OutCurrentPage">Current Page of the document to skip</param>
    /// <param name="MmPdf">The byte array that contain the Doc's images</param>
    /// <returns></returns>
    private static Boolean CreateDocumentsForDocImages(String TypeDoc, Dictionary<string, string> AccData, List<Byte[]> Imgs, bool IsBeneficiary, Int32 TotalPages, Int32 InCurrentPage, out Int32 OutCurrentPage, out MemoryStream MmPdf)
    {
      // Builds the pages for one scanned-document type. Images are taken two at a time, each pair
      // becomes a one-page PDF from CreateDocumentImage, and those pages are merged in order into
      // one template. The page number advances by one per pair, starting after InCurrentPage, and
      // the last number used is returned in OutCurrentPage. Returns false, with MmPdf null and
      // OutCurrentPage 0, when a page fails or anything throws.
      TemplatePDF _template;
      MmPdf = null;
      OutCurrentPage = 0;
      Int32 _current_page;
      Dictionary<String, String> _pdf_fields_before_imgs;
      List<Byte[]> _items;

      try
      {
        // A local identification-types controller, used only for the type-name list below.
        Bralavia.Accounts.Application.Controllers.Interfaces.IIdentificationTypesController _documentTypesController = new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Bralavia.Logger.Log.GetLogger());
        //Begin counting the pages.
        _current_page = InCurrentPage;
        _template = null;
        _pdf_fields_before_imgs = new Dictionary<string, string>();
        _items = new List<Byte[]>();

        // Beneficiary pages use their own title and image-block texts; holder pages use the holder
        // texts.
        if (IsBeneficiary)
        {
          _pdf_fields_before_imgs.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_DOCUMENT_BEN"));
          _pdf_fields_before_imgs.Add("Block1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_IMG_BEN"));
        }
        else
        {
          _pdf_fields_before_imgs.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_DOCUMENT"));
          _pdf_fields_before_imgs.Add("Block1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_IMG"));
        }

        // AccData is the caller's map and is changed in place. @APD_ID_TYPE_STR is removed and
        // re-added so it names the current type, since Add would throw if the entry from a
        // previous type were still there.
        if (AccData.ContainsKey("@APD_ID_TYPE_STR"))
        {
          AccData.Remove("@APD_ID_TYPE_STR");
        }
        using (DB_TRX _trx = new DB_TRX())
        {
          // A short transaction used only for this lookup, in which DocIdTypeStringList renders
          // TypeDoc.
          AccData.Add("@APD_ID_TYPE_STR", _documentTypesController.IdentificationTypesBusinessLogic.DocIdTypeStringList(_trx.SqlTransaction, TypeDoc, true));
        }
        // Create 2 doc images per page
        _items = new List<Byte[]>();
        // The loop index advances twice per pass, once in the body and once in the header, so each
        // pass takes a pair. For example, 3 images with InCurrentPage 1 give page 2 holding images
        // 0 and 1 and page 3 holding image 2, so OutCurrentPage is 3. CreateDocumentAccountData
        // never passes an empty list, since each list is created with its first document; an empty
        // one would leave _template null and end in the catch.
        for (Int16 _item = 0; _item < Imgs.Count; _item++)
        {

          _current_page++;

          String[] _total_pages_img = new String[2] { "", "" };
          _total_pages_img[0] = _current_page.ToString();
          _total_pages_img[1] = TotalPages.ToString();
          String _page;
          _page = Resource.String("STR_ACCOUNT_PERSONAL_DATA_PAGE", _total_pages_img);

          // The page label changes on every page, so the previous entry is removed before Add.
          if (_pdf_fields_before_imgs.ContainsKey("Page"))
          {
            _pdf_fields_before_imgs.Remove("Page");
          }
          _pdf_fields_before_imgs.Add("Page", _page);

          _items.Clear();
          _items.Add(Imgs[_item]);
          _item++;
          if (_item < Imgs.Count)
          {
            _items.Add(Imgs[_item]);
          }

          MemoryStream _my_img;
          // Each page is rendered from the same field texts, with this page's label and its one or
          // two images.
          if (!CreateDocumentImage(_items, _pdf_fields_before_imgs, AccData, out _my_img))
          {
            return false;
          }

          // The first page becomes the base template, filled and marked unchanged like the main
          // sheet; later pages are merged onto it.
          if (_template == null)
          {
            _template = (TemplatePDF)Template.Create(_my_img, Template.TYPE_TEMPLATE.PDF);
            _template.Fill();
            _template.SetIsChangedOff();
          }
          else
          {
            _template.Merge(_my_img);
          }
        }

        // The stream of all pages for this type; the caller merges it into the main sheet.
        MmPdf = (MemoryStream)_template.GetStream();
        OutCurrentPage = _current_page;

        return true;
      }
      catch (Exception _ex)
      {
        // Only the message is logged, and the method falls through to return false.
        Log.Message("Exception in CreateDocumensForDocImages: " + _ex.Message);
      }

      return false;
    }

    /// <summary>
    /// Prepare the template and fill it with the images fields in the selected template
    /// </summary>
    /// <param name="ListImages">List of Doc's images</param>
    /// <param name="DataToReplace">Fields of the template and their text</param>
    /// <param name="AccData">Account data to replace in the fields</param>
    /// <returns></returns>
    private static Boolean CreateDocumentImage(List<Byte[]> ListImages, Dictionary<string, string> DataToReplace, Dictionary<string, string> AccData, out MemoryStream MmPdf)
    {
      // Renders one page from the AccountDataImg resource. It fills each field from DataToReplace
      // after substituting the account placeholders from AccData, places one or two images, fills,
      // calls RotateAllPage and returns the page as a stream. Returns false, with MmPdf null, on
      // any exception, including one from an empty ListImages.
      MmPdf = null;

      try
      {
        // Start loading files
        using (MemoryStream _account_data_img = Resource.MemoryStream("AccountDataImg"))
        {
          TemplatePDF _template = (TemplatePDF)Template.Create(_account_data_img, Template.TYPE_TEMPLATE.PDF);
          // Replace holder account data message.
          foreach (KeyValuePair<string, string> _block in DataToReplace)
          {
            String _value = _block.Value;
            // Leading line breaks are removed, as in the other field loops.
            _value = _value.TrimStart(Environment.NewLine.ToCharArray());
            foreach (KeyValuePair<String, String> _field in AccData)
            {
              _value = _value.Replace(_field.Key, _field.Value);
            }
            _template.SetField(_block.Key, _value);
          }

          // An empty first image means no image is placed at all, even when a second one exists.
          if (ListImages[0].Length > 0)
          {
            if (ListImages.Count == 1)
            {
              // SetScaleImage receives a fixed RectangleF per layout: one box for a single image,
              // and for a pair, two boxes that differ only in their first coordinate.
              _template.SetScaleImage(ListImages[0], new RectangleF(401.5f, 271.5f, 26.5f, 16f));
            }
            else if (ListImages.Count == 2)
            {
              _template.SetScaleImage(ListImages[0], new RectangleF(1.5f, 1.5f, 13f, 16f));
              // A second image with no bytes is left out, and the page keeps only the first.
              if (ListImages[1].Length > 0)
              {
                _template.SetScaleImage(ListImages[1], new RectangleF(13.5f, 1.5f, 13f, 16f));
              }
            }
          }

          // Fill runs before RotateAllPage, and SetIsChangedOff runs last, before the stream is
          // read.
          _template.Fill();
          _template.RotateAllPage();

          // now it is to Off the flag for prevent the rewriting this document
          _template.SetIsChangedOff();

          MmPdf = (MemoryStream)_template.GetStream();
        } //MemoryStream
        return true;

      } //Try

      catch (Exception _ex)
      {
        Log.Message("Exception in CreateDocumentImage: " + _ex.Message);
      }

      return false;
    } //CreateDocumentImage

    /// <summary>
    /// CREATE DOCUMENT STATEMENT
    /// </summary>
    /// <param name="AccountData"></param>
    /// <param name="Title"></param>
    /// <param name="Image"></param>
    /// <param name="Statement"></param>
    /// <returns></returns>
    public static MemoryStream CreateDocumentStatement(String AccountData, String Title, byte[] Image, WinLossStatement.WIN_LOSS_STATEMENT Statement)
    {
      // Fills the win/loss statement from the NewWinLossStatement_v4 resource: title, header,
      // footer, client fields, one or more lines of slot and table figures with their totals, and
      // an optional image. Returns the document stream, or null when the resource is missing or
      // anything throws; the template is closed in every case.
      Template _template = null;
      MemoryStream _account_data = null;

      try
      {
        _account_data = Resource.MemoryStream("NewWinLossStatement_v4");

        if (_account_data == null)
        {
          return null;
        }

        // Load Header
        String _footer = GeneralParam.GetString("WinLossStatement", "Footer");

        _template = Template.Create(_account_data, Template.TYPE_TEMPLATE.PDF);
        _template.SetField("@@TITLE@@", Title);
        _template.SetField("@@CASINO_DATA@@", GeneralParam.GetString("WinLossStatement", "Header"));
        // The Footer parameter may contain the two characters backslash and n; each such pair
        // becomes a space, so the footer prints as one line.
        _template.SetField("@@FOOTER@@", _footer.Replace("\\n", " "));

        _template.SetField("@@CLIENT_NAME@@", Statement.HolderName);
        _template.SetField("@@CLIENT_ADDRESS@@", Statement.Address);
        _template.SetField("@@CLIENT_STATE@@", Statement.State);
        // Zip and city share one field, formatted as "zip - city".
        _template.SetField("@@CLIENT_ZIP@@", String.Format("{0} - {1}", Statement.Zip, Statement.City));

        // Print statement information divided into two line, first one from CashDesk and the second one from Gambling tables
        if (GeneralParam.GetInt32("WinLossStatement", "DocumentInformationFormat", 0) == 0 || Statement.Details == null)
        {
          // Single-line mode applies when DocumentInformationFormat is 0 (its default) or there
          // are no details. All totals go into the LINE1 fields under the site name.
          String _property_name = GeneralParam.GetString("Site", "Name", String.Empty);

          // Slot result = won + jackpot − played, and table result = chips out − (chips in +
          // buy-in); the total is their sum. For example, won 500, jackpot 100 and played 800 give
          // a slot result of −200. Chips in 300, buy-in 200 and chips out 400 give a table result
          // of −100, so the total is −300.
          Currency _slot_won_amount = Statement.WonAmount + Statement.JackpotAmount;
          Currency _slot_win_amount = _slot_won_amount - Statement.PlayedAmount;
          Currency _tg_buyin_amount = Statement.ChipsInAmount + Statement.BuyInAmount;
          Currency _tg_win_amount = Statement.ChipsOutAmount - _tg_buyin_amount;

          Currency _total_win = _slot_win_amount + _tg_win_amount;

          _template.SetField("@@LINE1_PROPERTY_1@@", _property_name);
          _template.SetField("@@LINE1_SLOT_COININ_2@@", Statement.PlayedAmount.ToString());
          _template.SetField("@@LINE1_SLOT_COINOUT_3@@", _slot_won_amount.ToString());
          _template.SetField("@@LINE1_SLOT_WINLOSS_4@@", _slot_win_amount.ToString());
          _template.SetField("@@LINE1_TG_BUYIN_5@@", _tg_buyin_amount.ToString());
          _template.SetField("@@LINE1_TG_PAYOUT_6@@", Statement.ChipsOutAmount.ToString());
          _template.SetField("@@LINE1_TG_WINLOSS_7@@", _tg_win_amount.ToString());
          _template.SetField("@@LINE1_TOTAL_PROPERTY_WINLOSS_8@@", _total_win.ToString());

          _template.SetField("@@TOTAL_WINLOSS@@", _total_win.ToString());
        }
        else
        {
          // In detail mode, each detail fills its own LINE fields using the same formulas, and the
          // grand total is the sum of the line totals.
          Currency _total_win = 0;
          for (int idx = 0; idx < Statement.Details.Count; idx++)
          {
            Currency _slot_won_amount = Statement.Details[idx].WonAmount + Statement.Details[idx].JackpotAmount;
            Currency _slot_win_amount = _slot_won_amount - Statement.Details[idx].PlayedAmount;
            Currency _tg_buyin_amount = Statement.Details[idx].ChipsInAmount + Statement.Details[idx].BuyInAmount;
            Currency _tg_win_amount = Statement.Details[idx].ChipsOutAmount - _tg_buyin_amount;
            Currency _line_total_win = _slot_win_amount + _tg_win_amount;

            // Field names are built from the 1-based index, so detail 0 fills @@LINE1_...@@,
            // detail 1 fills @@LINE2_...@@, and so on.
            _template.SetField(String.Format("@@LINE{0}_PROPERTY_1@@", idx + 1), Statement.Details[idx].SiteName);
            _template.SetField(String.Format("@@LINE{0}_SLOT_COININ_2@@", idx + 1), Statement.Details[idx].PlayedAmount.ToString());
            _template.SetField(String.Format("@@LINE{0}_SLOT_COINOUT_3@@", idx + 1), _slot_won_amount.ToString());
            _template.SetField(String.Format("@@LINE{0}_SLOT_WINLOSS_4@@", idx + 1), _slot_win_amount.ToString());
            _template.SetField(String.Format("@@LINE{0}_TG_BUYIN_5@@", idx + 1), _tg_buyin_amount.ToString());
            _template.SetField(String.Format("@@LINE{0}_TG_PAYOUT_6@@", idx + 1), Statement.Details[idx].ChipsOutAmount.ToString());
            _template.SetField(String.Format("@@LINE{0}_TG_WINLOSS_7@@", idx + 1), _tg_win_amount.ToString());
            _template.SetField(String.Format("@@LINE{0}_TOTAL_PROPERTY_WINLOSS_8@@", idx + 1), _line_total_win.ToString());

            _total_win += _line_total_win;
          }

          _template.SetField("@@TOTAL_WINLOSS@@", _total_win.ToString());
        }

        // Print image
        if (Image != null && Image.Length > 0)
        {
          // The image is scaled into the box at (0, 620), 200 wide and 150 high; a null or empty
          // array prints nothing.
          _template.SetScaleImage(Image, new Rectangle(0, 620, 200, 150));
        }

        // The stream is taken before the finally block closes the template.
        return (MemoryStream)_template.GetStream();
      }
      catch (Exception _ex)
      {
        // Errors are logged in full and reported as null.
        Log.Exception(_ex);

        return null;
      }
      finally
      {
        if (_template != null)
        {
          _template.Close();
        }
      }
    } // CreateDocumentStatement

    /// <summary>
    /// Return all EVIDENCE_TYPE
    /// </summary>
    /// <returns></returns>
    public static EVIDENCE_TYPE[] GetListEvidenceType()
    {
      // Enum.GetValues returns every defined EVIDENCE_TYPE, ordered by underlying value. A type
      // without a case in GetTemplate makes CreateDocumentEvidence return null for it.
      EVIDENCE_TYPE[] _enum_arr = (EVIDENCE_TYPE[])Enum.GetValues(typeof(EVIDENCE_TYPE));

      return _enum_arr;
    }

    /// <summary>
    /// Gets the template for the evidence type
    /// </summary>
    /// <param name="EvidenceType"></param>
    /// <returns></returns>
    private static Template GetTemplate(EVIDENCE_TYPE EvidenceType)
    {
      // Maps an evidence type to a resource name and a template kind. FEDERAL, STATE and STATE_YU
      // load PDF templates, while STATE_CA and STATE_CO load EXCEL ones. The kind also decides the
      // extension CreateDocumentEvidence reports.
      Template _template_temp = null;
      String _template_name = string.Empty;

      switch (EvidenceType)
      {
        case EVIDENCE_TYPE.FEDERAL:
          {
            _template_name = "FederalEvidence";

            _template_temp = GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE.PDF
                                                       , _template_name);
          }
          break;

        case EVIDENCE_TYPE.STATE:
          {
            _template_name = "StateEvidence";

            _template_temp = GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE.PDF
                                                       , _template_name);
          }
          break;

        case EVIDENCE_TYPE.STATE_YU:
          {
            _template_name = "StateEvidenceYucatan";

            _template_temp = GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE.PDF
                                                       , _template_name);
          }
          break;
        case EVIDENCE_TYPE.STATE_CA:
          {
            _template_name = "StateEvidenceCampeche";

            _template_temp = GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE.EXCEL
                                                       , _template_name);
          }
          break;
        case EVIDENCE_TYPE.STATE_CO:
          {
            _template_name = "StateEvidenceJalvofen";

            _template_temp = GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE.EXCEL
                                                       , _template_name);
          }
          break;

        default:
          // An unmapped type yields null, which CreateDocumentEvidence turns into a null stream
          // with an empty extension.
          return null;
      }

      return _template_temp;
    }
    /// <summary>
    /// Loads the named resource and wraps it in a template of the given kind, storing the file
    /// extension on it. A missing resource gives null instead of a template.
    /// </summary>
    private static Template GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE TemplateType,string TemplateResourceName)
    {
      MemoryStream _res;
      Template _template;

      _res = Resource.MemoryStream(TemplateResourceName);
      if (_res == null)
      {
        return null;
      }

      _template = Template.Create(_res, TemplateType);
      _template.m_template_ext = GetExtensionFromTemplateType(TemplateType);

      return _template;
    }
    /// <summary>
    /// Translates the template kind into the file extension returned to callers. Only PDF and EXCEL
    /// are mapped, and GetTemplate passes no other kind.
    /// </summary>
    private static String GetExtensionFromTemplateType( Template.TYPE_TEMPLATE TemplateType)
    {
      switch (TemplateType)
      {
        case Template.TYPE_TEMPLATE.PDF:
          return "pdf";
        case Template.TYPE_TEMPLATE.EXCEL:
          return "xlsx";
        default:
          // Any other kind throws ArgumentException, which CreateDocumentEvidence's catch turns
          // into a null result.
          throw new ArgumentException("GetExtensionFormTemplateType. Invalid Template type value.");
      }
    }

  } // CashierDocs

}
