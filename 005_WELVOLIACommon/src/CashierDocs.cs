/*
 * Builds cashier documents from bundled template resources and returns them as in-memory streams:
 * prize withholding evidence, a payment order, an account personal-data record with optional
 * scanned-image pages, and a win/loss statement. Each builder loads a named resource with
 * Resource.MemoryStream and wraps it with Template.Create as PDF or EXCEL. It then writes values
 * into named fields or cells with SetField and images with SetImage, and reads the result with
 * GetStream. Text fields come from resource strings holding @-prefixed placeholders, which are
 * replaced from per-document dictionaries before being written. The account record is built in two
 * passes: pages are counted first so every page can show its number out of the total, then image
 * pages are rendered two images at a time and merged after the main page. Every public builder
 * catches exceptions and reports failure as a null stream or a false result instead of throwing.
 */
#region using
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using static WELVOLIA.Common.CardData;
using WELVOLIA.Common.TITO;
#endregion

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static helpers with no fields, so nothing carries over between calls; each method depends only
  /// on its arguments, resource data and general parameters.
  /// </summary>
  public static class CashierDocs
  {
    /// <summary>
    /// Evidence form kinds with explicit numbers, so each member keeps its value regardless of
    /// declaration order; FEDERAL is 99 and sits outside the 0 to 5 run. Only FEDERAL, ESTATAL,
    /// ESTATAL_YUCATAN, ESTATAL_CAMPECHE and FEDERAL_JALVOFEN get a template from GetTemplate.
    /// </summary>
    public enum EVIDENCE_TYPE
    {
      NONE = 0,
      FEDERAL = 99,
      ESTATAL = 1,
      ESTATAL_YUCATAN = 2,
      ESTATAL_CAMPECHE = 3,
      FEDERAL_JALVOFEN = 4,
      COUNCIL = 5
    }

    /// <summary>
    /// Fills the evidence template for the given type with prize, player, business and
    /// representative data, adds the signature image, and returns the document stream with its file
    /// extension ("pdf" or "xlsx") in Extension. NONE and COUNCIL get no template, so they produce
    /// null with Extension left empty, as does a missing resource or any exception. SqlTrx is read
    /// only by the FEDERAL_JALVOFEN branch, which looks up the receipt number for the folio.
    /// </summary>
    public static MemoryStream CreateDocumentEvidence (EVIDENCE_TYPE EvidenceType, Int64 OperationId, OperationCode OpCode, String SiteId, Currency WitholdingTax, DateTime PrizeDateTime
      , String PlayerId1, String PlayerId2, String PlayerFullName, String PlayerGivenName, String PlayerSourceName1, String PlayerSourceName2, Currency Prize
      , String BusinessId1, String BusinessId2, String BusinessName
      , String RepresentativeId1, String RepresentativeId2, String RepresentativeName, Byte[] Sign
      , Int64 DocumentId
      , out String Extension
      , SqlTransaction SqlTrx)
    {
      Template TemplateTemp = null;
      MemoryStream MmDoc = null;

      // An out parameter must be assigned on every path, including the early null return and the
      // catch, so it is set before anything else.
      Extension = String.Empty;

      // The begin and end log lines both carry the operation id and player name so one run can be
      // matched in the log.
      Misc.WriteLog(String.Format("CashierDocuments - BEGIN CreateDocumentEvidence OperationId: {0} PlayerFullName: {1}", OperationId, PlayerFullName), Log.Type.Message);
      try
      {
        // The returned template already carries its extension, set in GetTemplateFromMemoryStream.
        TemplateTemp = GetTemplate(EvidenceType);

        if (TemplateTemp == null)
        {
          return null;
        }

        // Only the five types that GetTemplate can return a template for get past the null check,
        // and each has its own case, so the default branch is never reached with a template in
        // hand.
        switch (EvidenceType)
        {
          // Writes one data row into cells A3 to U3 of the spreadsheet template. K3 and L3 both
          // get the prize month, so the period starts and ends in the same month; a prize in March
          // writes "3" into both. Amount cells use ToStringWithoutSymbols, unlike the PDF cases,
          // and P3 is always "0". The folio in A3 needs a database lookup inside SqlTrx.
          case EVIDENCE_TYPE.FEDERAL_JALVOFEN:
            Misc.WriteLog(String.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_CO"), Log.Type.Message);
            //Fecha Comprobante
            //Texto alfanumérico de 20 caracteres, que contiene el folio fiscal asignado por el proveedor de certificación de comprobantes fiscales digitales a través de Internet contratado por el contribuyente, mientras tanto el Sistema usa esta posición para guardar el ticket del crupier.
            TemplateTemp.SetField("A3", GetFolio(OperationId, OpCode, SiteId, SqlTrx));
            //Texto de 20 caracteres que debe corresponder con la fecha de realización del evento.  // Varchar(8)
            TemplateTemp.SetField("B3", PrizeDateTime.ToShortDateString().ToString());
            //Código que contiene el código postal del emisor del comprobante
            TemplateTemp.SetField("C3", "20");
            //Texto de 200 caracteres que contiene los conceptos que componen el comprobante. Obtención de premios.
            TemplateTemp.SetField("D3", "Obtención de Premios.");
            //Texto alfanumérico de 13 caracteres que contiene el RFC del sujeto obligado.
            TemplateTemp.SetField("E3", BusinessId1);
            //Nombre del contribuyente que expide el comprobante sin abreviaturas
            TemplateTemp.SetField("F3", BusinessName);
            //Texto alfanumérico de 30 caracteres que describe el tipo de contribuyente Nacional o Extranjero.
            TemplateTemp.SetField("G3", GetTipoReceptor(PlayerId1));
            //RFC Texto de 13 caracteres que contiene el RFC del contribuyente.
            TemplateTemp.SetField("H3", PlayerId1);
            //CURP Texto de 18 caracteres que contiene la Clave Única de Registro de Población del beneficiario.
            TemplateTemp.SetField("I3", PlayerId2);
            //  Nombre del beneficiario DATOS DEL BENEFICIARIO DE LA CESIÓN:  Se capturará, de conformidad con la documentación oficial que lo identifique, sin importar el tipo de impuesto a pagar, si la persona es: exclusivamente, nombre y apellidos; (letras F a H, suprimir)f) exclusivamente, denominación o razón social;g) Contribuyente Federal, nombre y apellidos; o,h) Contribuyente Federal, denominación o razón social.
            TemplateTemp.SetField("J3", PlayerFullName);
            //Campos numéricos al siguiente día al cierre del Periodo correspondiente al mes y año.// SERA EL MES SELECCIONADO POR EL USUARIO AL REALIZAR LA OBTENCION DE PREMIOS
            TemplateTemp.SetField("K3", PrizeDateTime.Month.ToString());
            //Campos numéricos al siguiente día al cierre del Periodo correspondiente al mes y año.
            TemplateTemp.SetField("L3", PrizeDateTime.Month.ToString());
            //Campos numéricos al siguiente día al cierre del Periodo  CORREPONDIENTE AL AÑO SELECCIONADO POR EL USUARIO AL CAPUTURAR EL DETALLE DE OBTENCION DE PREMIOS
            TemplateTemp.SetField("M3", PrizeDateTime.Year.ToString());
            // Cantidad numérica de 20 caracteres, exceptuando dos decimales y punto decimal, que contiene la Contraprestación de los servicios.
            TemplateTemp.SetField("N3", Prize.ToStringWithoutSymbols());           
            // CADO
            TemplateTemp.SetField("O3", Prize.ToStringWithoutSymbols());
            // CAD
            TemplateTemp.SetField("P3", "0");
            // IR
            TemplateTemp.SetField("Q3", WitholdingTax.ToStringWithoutSymbols());
            // ImporteTotal E...2 13 S Importea31 Total
            TemplateTemp.SetField("R3", Prize.ToStringWithoutSymbols());
            // Código numérico que contiene el impuesto trasladado o retenido. 
            TemplateTemp.SetField("S3", GetCodigoImpuesto());
            // Cantidad numérica de 20 caracteres, exceptuando dos decimales y punto decimal que contiene el valor del impuesto trasladado o retenido.a37 Importei
            TemplateTemp.SetField("T3", WitholdingTax.ToStringWithoutSymbols());
            // Texto alfanumérico de un carácter, que identifica al comprobante fiscal si es un pago provisional o definitivo
            TemplateTemp.SetField("U3", "Pago Provisional");
            break;
          // The federal PDF uses numbered field names; fields 1 and 2 both take the prize month
          // and field 3 its year. Amounts use Currency.ToString, not the symbol-free form written
          // to the FEDERAL_JALVOFEN spreadsheet. Apart from field 36, which gets the constant
          // "F1", it writes the same fields as the ESTATAL case.
          case EVIDENCE_TYPE.FEDERAL:
            Misc.WriteLog(String.Format("CashierDocuments - CreateDocumentEvidence Switch FEDERAL"), Log.Type.Message);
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
            TemplateTemp.SetField("36", "F1");
            break;

          // Same numbered fields as FEDERAL without field 36, written into the StateEvidence PDF.
          case EVIDENCE_TYPE.ESTATAL:
            Misc.WriteLog(String.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL"), Log.Type.Message);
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
            break;

          // This PDF names its fields after their printed labels. The player's name is written in
          // three parts, two source names and the given name, instead of the full name used by the
          // federal forms. The withholding amount goes into the field named for the value of
          // services.
          case EVIDENCE_TYPE.ESTATAL_YUCATAN:
            Misc.WriteLog(String.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_YU"), Log.Type.Message);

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
            TemplateTemp.SetField("FECHA DE REALIZACIÓN DEL EVENTO", PrizeDateTime.ToShortDateString().ToString());
            TemplateTemp.SetField("MONTO DEL PREMIO OTORGADO", Prize.ToString());
            TemplateTemp.SetField("VALOR DE LOS SERVICIOS", WitholdingTax.ToString());
            break;

          // Campeche uses an EXCEL template, so the targets are cell addresses. The values are the
          // same as in the Yucatan case, and amounts still use Currency.ToString here.
          case EVIDENCE_TYPE.ESTATAL_CAMPECHE:
            Misc.WriteLog(String.Format("CashierDocuments - CreateDocumentEvidence Switch ESTATAL_CA"), Log.Type.Message);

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
            break;

          default:
            break;
        }

        Misc.WriteLog(String.Format("CashierDocuments - FillSignature"), Log.Type.Message);
        // FEDERAL_JALVOFEN has no signature box, and a null Sign skips the image for every type.
        FillSignature(EvidenceType, Sign, TemplateTemp);

        // The stream is read while the template is still open; the finally block closes it only
        // afterwards. A result that is not a MemoryStream would throw on the cast and end in the
        // catch, returning null.
        MmDoc = (MemoryStream)TemplateTemp.GetStream();

        // Set only after the stream is obtained, so a failure before this point leaves Extension
        // empty.
        Extension = TemplateTemp.m_template_ext;

        Misc.WriteLog(String.Format("CashierDocuments - Return PDF"), Log.Type.Message);

        return MmDoc;
      }
      catch (Exception Exc)
      {
        // Exceptions are logged and not rethrown; control falls through to the null return after
        // the finally block.
        Log.Exception(Exc);
      }
      finally
      {
        // TemplateTemp is null when GetTemplate found nothing, so there is nothing to close; the
        // END log line below is still written on that early-return path.
        if (TemplateTemp != null)
        {
          TemplateTemp.Close();
        }

        Misc.WriteLog(String.Format("CashierDocuments - END CreateDocumentEvidence OperationId: {0} PlayerFullName: {1}", OperationId, PlayerFullName), Log.Type.Message);
      }

      return null;
    }
    /// <summary>
    /// Reads the receipt number stored for the operation through
    /// Operations.DB_GetNumeroReciboForFolioFromOperation inside the caller's transaction. If that
    /// lookup reports failure the number becomes 0, so the folio still ends in a number.
    /// </summary>
    private static string GetNumeroReciboForFolioFromOperation(Int64 OperationId, SqlTransaction SqlTrx)
    {
      Int64 _numero_recibo;

      if (!Operations.DB_GetNumeroReciboForFolioFromOperation(OperationId, out _numero_recibo, SqlTrx))
      {
        _numero_recibo = 0;
      }

      return _numero_recibo.ToString();
    }
    /// <summary>
    /// Joins, with no separator, the site id, the text Operations.GetOperationTypeForFolio gives
    /// for OpCode, and the receipt number. With SiteId "12", a type text of "P" and receipt 345 the
    /// folio is "12P345"; with a failed receipt lookup it would be "12P0".
    /// </summary>
    private static string GetFolio(Int64 OperationId, OperationCode OpCode, String SiteId, SqlTransaction SqlTrx)
    {
      return SiteId.ToString() + Operations.GetOperationTypeForFolio(OpCode) + GetNumeroReciboForFolioFromOperation(OperationId, SqlTrx);
    }
    /// <summary>
    /// Returns the same tax code on every call; it fills cell S3 of the FEDERAL_JALVOFEN row.
    /// </summary>
    private static string GetCodigoImpuesto()
    {
      //Local 01
      return "01";
    }
    /// <summary>
    /// Exact, case-sensitive comparison with one fixed RFC value. Only that value gives
    /// "Extranjero"; every other input, including null or a lowercase variant, gives "Nacional".
    /// </summary>
    private static string GetTipoReceptor(string PlayerId1)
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
    /// Places the signature at a fixed rectangle per form, passed as x, y, width and height in the
    /// units SetImage uses. These numbers follow each form's layout and have to change with it if a
    /// form resource changes. Campeche's box is 150 by 85, the others 160 by 90. NONE and COUNCIL
    /// match no case, so they get no image.
    /// </summary>
    private static void FillSignature(EVIDENCE_TYPE EvidenceType, Byte[] Sign, Template TemplateTemp)
    {
      if (Sign != null)
      {
        switch (EvidenceType)
        {
          case EVIDENCE_TYPE.FEDERAL_JALVOFEN:
            break;
          case EVIDENCE_TYPE.FEDERAL:
            TemplateTemp.SetImage(Sign, new Rectangle(47, 55, 160, 90));
            break;

          case EVIDENCE_TYPE.ESTATAL:
            TemplateTemp.SetImage(Sign, new Rectangle(63, 327, 160, 90));
            break;

          case EVIDENCE_TYPE.ESTATAL_YUCATAN:
            TemplateTemp.SetImage(Sign, new Rectangle(40, 240, 160, 90));
            break;

          case EVIDENCE_TYPE.ESTATAL_CAMPECHE:
            TemplateTemp.SetImage(Sign, new Rectangle(11, 422, 150, 85));
            break;
        }
      }
    }

    /// <summary>
    /// Builds the payment order PDF from the "PaymentOrder" resource. Values from PaymentOrder are
    /// collected as placeholder/value pairs, and resource text blocks are collected under their
    /// form field names. Each block has every placeholder replaced before it is written to its
    /// field. Returns true with PaymentOrderDoc set, or false with it null when the resource is
    /// missing or an exception occurs, which is logged.
    /// </summary>
    public static Boolean CreateDocumentPaymentOrder(PaymentOrder PaymentOrder, Byte[] Logo, out MemoryStream PaymentOrderDoc)
    {
      PaymentOrderDoc = null;

      Template TemplatePaymentOrder;

      // Holds the holder's full name as given; it fills the signature placeholder as is and the
      // name placeholder after PaymentOrder.FormatText.
      string playerNameWithoutSpaces = PaymentOrder.HolderFullName;
      Dictionary<string, string> orderFieldsBlock1 = new Dictionary<string, string>();
      Dictionary<string, string> blocksToFill = new Dictionary<string, string>();
      string sBlock;
      string buffer = "";

      try
      {
        string aux;
        string Sign2;
        string Sign3;

        // The using block disposes the resource stream whenever the method leaves it, including on
        // the early false return.
        using (MemoryStream MemoryStreamPaymentOrder = Resource.MemoryStream("PaymentOrder"))
        {
          #region PaymentOrderBlocks
          if (MemoryStreamPaymentOrder == null)
          {
            return false;
          }

          //**************
          // Block 1
          //**************

          orderFieldsBlock1.Add("@APO_DOC_REFERENCE", Misc.ReadGeneralParams("PaymentOrder", "DocReference"));
          orderFieldsBlock1.Add("@PAYMENT_ORDER_TITLE", Misc.ReadGeneralParams("PaymentOrder", "DocumentTitle"));
          orderFieldsBlock1.Add("@APO_DATETIME", PaymentOrder.OrderDate.ToLongDateString());

          // This shows the account id unless the system is in TITO mode and the account is
          // virtual; in that one case the placeholder shows "---".
          if (!TITO.Utils.IsTitoMode()|| (TITO.Utils.IsTitoMode() && !TITO.Utils.IsVirtualAccountById(PaymentOrder.AccountId)))
          {
            orderFieldsBlock1.Add("@APO_ACCOUNT_ID", PaymentOrder.AccountId.ToString());
          }
          else
          {
            orderFieldsBlock1.Add("@APO_ACCOUNT_ID", "---");
          }

          // @APO_PLAYER_NAME_SIGN begins with @APO_PLAYER_NAME, and @APO_CHECK_PAYMENT_LINE with
          // @APO_CHECK_PAYMENT. When both of a pair appear in a block, the text produced depends
          // on which key the replace loop applies first. New keys that share a prefix with an
          // existing one need the same care.
          orderFieldsBlock1.Add("@APO_PLAYER_NAME_SIGN", playerNameWithoutSpaces);
          orderFieldsBlock1.Add("@APO_PLAYER_NAME", WELVOLIA.Common.PaymentOrder.FormatText(playerNameWithoutSpaces));

          // Personal identification types of the holder

          string docIdFormat = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim().Trim(Environment.NewLine.ToCharArray());
          // docIdFormat is a resource line holding @APO_PLAYER_TYPE_DOC and @APO_PLAYER_DOC_ID;
          // one filled copy is produced for each identifier type that is present.
          string docIds = "";

          // A numeric type is translated to its display name through
          // IdentificationTypes.DocIdTypeString. Any other non-empty text is used as is, padded to
          // 20 characters, so "PASS" becomes "PASS" followed by 16 spaces.
          if (!String.IsNullOrEmpty(PaymentOrder.HolderId1Type))
          {
            int docType;
            if (Int32.TryParse(PaymentOrder.HolderId1Type, out docType))
            {
              docIds = docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(docType));
            }
            else
            {
              docIds = docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", PaymentOrder.HolderId1Type.PadRight(20));
            }
            docIds = docIds.Replace("@APO_PLAYER_DOC_ID", PaymentOrder.HolderId1);
          }

          // The second identifier is appended on a new line. The first copy's @APO_PLAYER_DOC_ID
          // was already replaced, so the Replace on the whole string fills only the placeholder in
          // the newly appended copy.
          if (!String.IsNullOrEmpty(PaymentOrder.HolderId2Type))
          {
            docIds += Environment.NewLine;
            int docType;
            if (Int32.TryParse(PaymentOrder.HolderId2Type, out docType))
            {
              docIds += docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(docType));
            }
            else
            {
              docIds += docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", PaymentOrder.HolderId2Type.PadRight(20));
            }
            docIds = docIds.Replace("@APO_PLAYER_DOC_ID", PaymentOrder.HolderId2);
          }

          orderFieldsBlock1.Add("@APO_DOCS", docIds);

          // Check Payment Value
          aux = PaymentOrder.CheckPayment.ToString();

          // Only when the resource country code is "MX" is the amount followed by its spelled-out
          // form from NumberToLetter.PaymentOrderCurrencyString, in parentheses.
          // @APO_CHECK_PAYMENT below keeps the bare amount.
          if (Resource.CountryISOCode2 == "MX")
          {
            aux = aux + " (" + NumberToLetter.PaymentOrderCurrencyString((decimal)PaymentOrder.CheckPayment) + ")";
          }

          orderFieldsBlock1.Add("@APO_CHECK_PAYMENT_LINE", WELVOLIA.Common.PaymentOrder.FormatText(aux));
          orderFieldsBlock1.Add("@APO_CHECK_PAYMENT", PaymentOrder.CheckPayment.ToString());
          orderFieldsBlock1.Add("@APO_EFFECTIVE_DAYS", PaymentOrder.EffectiveDays);
          orderFieldsBlock1.Add("@APO_APPLICATION_DATE", PaymentOrder.ApplicationDate.ToLongDateString());
          orderFieldsBlock1.Add("@APO_PAYMENT_TYPE", PaymentOrder.PaymentType);
          orderFieldsBlock1.Add("@APO_BANK_NAME", PaymentOrder.BankName);
          orderFieldsBlock1.Add("@APO_BANK_CUSTOMER_NUMBER", PaymentOrder.BankCustomerNumber);
          orderFieldsBlock1.Add("@APO_BANK_ACCOUNT_NUMBER", PaymentOrder.BankAccountNumber);

          orderFieldsBlock1.Add("@APO_ACCOUNT_BALANCE", PaymentOrder.AccountBalance.ToString());
          orderFieldsBlock1.Add("@APO_TOTAL_DEVOLUTION", PaymentOrder.CashRedeem.TotalDevolution.ToString());
          orderFieldsBlock1.Add("@APO_PRIZE", PaymentOrder.CashRedeem.prize.ToString());
          orderFieldsBlock1.Add("@APO_TAX1", PaymentOrder.CashRedeem.tax1.ToString());
          orderFieldsBlock1.Add("@APO_TAX2", PaymentOrder.CashRedeem.tax2.ToString());

          // With a zero tax3 percentage the third tax amount is blank, and @TAX3_NAME is blanked
          // further down too, so the third tax line prints as spaces only.
          if (PaymentOrder.CashRedeem.tax3_pct != 0)
          {
            orderFieldsBlock1.Add("@APO_TAX3", PaymentOrder.CashRedeem.tax3.ToString());
          }
          else
          {
            orderFieldsBlock1.Add("@APO_TAX3", String.Empty);
          }
          orderFieldsBlock1.Add("@APO_TOTAL_PAYMENT", PaymentOrder.TotalPayment.ToString());
          orderFieldsBlock1.Add("@APO_CASH_PAYMENT", PaymentOrder.CashPayment.ToString());

          orderFieldsBlock1.Add("@APO_AUTHORIZED_BY_TITLE1", PaymentOrder.AuthorizedTitle1);
          orderFieldsBlock1.Add("@APO_AUTHORIZED_BY_NAME1", PaymentOrder.AuthorizedName1);
          orderFieldsBlock1.Add("@APO_AUTHORIZED_BY_TITLE2", PaymentOrder.AuthorizedTitle2);
          orderFieldsBlock1.Add("@APO_AUTHORIZED_BY_NAME2", PaymentOrder.AuthorizedName2);

          //**************
          // Block 2
          //**************
          blocksToFill.Add("DocReference", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_REFERENCE"));
          // The keys of blocksToFill are the field names of the PaymentOrder template, since
          // SetField writes each block under its key.
          blocksToFill.Add("DocTitle", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_TITLE"));
          blocksToFill.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1_TITLE"));
          blocksToFill.Add("Block1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1"));

          //**************
          // Block 3
          //**************
          blocksToFill.Add("TitleBlock2", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK2_TITLE"));
          blocksToFill.Add("Block2", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK2"));

          //**************
          // Block 4
          //**************
          blocksToFill.Add("TitleBlock3", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3_TITLE"));
          // Block3 is laid out in columns. Tax labels are padded here to 51 characters, and in the
          // replace loop every value in this block is padded on the left to 17 characters so the
          // amounts line up at the right. A label of three letters plus the colon takes 4
          // characters and gets 47 spaces.
          buffer = Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK3");

          aux = Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.1.Name") + ":";
          buffer = buffer.Replace("@TAX1_NAME", aux.PadRight(51));

          aux = Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.2.Name") + ":";
          buffer = buffer.Replace("@TAX2_NAME", aux.PadRight(51));

          aux = String.Empty;
          if (PaymentOrder.CashRedeem.tax3_pct != 0)
          {
            aux = Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.3.Name") + ":";
          }
          buffer = buffer.Replace("@TAX3_NAME", aux.PadRight(51));

          blocksToFill.Add("Block3", buffer);

          //**************
          // Block 5
          //**************
          blocksToFill.Add("Sign1", Resource.String("STR_ACCOUNT_PAYMENT_SIGN"));

          // The second and third signature captions appear only when the matching authorizer name
          // is set; otherwise those fields are written as empty strings.
          Sign2 = "";
          if (!String.IsNullOrEmpty(PaymentOrder.AuthorizedName1))
          {
            Sign2 = Resource.String("STR_ACCOUNT_PAYMENT_SIGN1");
          }
          blocksToFill.Add("Sign2", Sign2);

          Sign3 = "";
          if (!String.IsNullOrEmpty(PaymentOrder.AuthorizedName2))
          {
            Sign3 = Resource.String("STR_ACCOUNT_PAYMENT_SIGN2");
          }
          blocksToFill.Add("Sign3", Sign3);


          TemplatePaymentOrder = Template.Create(MemoryStreamPaymentOrder, Template.TYPE_TEMPLATE.PDF);

          // Every placeholder is tried against every block. Only Block3 pads values on the left to
          // 17 characters; the other blocks receive them unpadded.
          foreach (KeyValuePair<string, string> block in blocksToFill)
          {
            sBlock = block.Value;
            // Leading line-break characters in the resource text are removed so the field does not
            // begin with empty lines.
            sBlock = sBlock.TrimStart(Environment.NewLine.ToCharArray());

            foreach (KeyValuePair<string, string> item in orderFieldsBlock1)
            {
              if (block.Key == "Block3")
                sBlock = sBlock.Replace(item.Key, item.Value.PadLeft(17));
              else
                sBlock = sBlock.Replace(item.Key, item.Value);
            }

            TemplatePaymentOrder.SetField(block.Key, sBlock);
          }

          // Logo
          if (Logo != null)
          {
            // The logo is optional; when given, it goes into a fixed 100 by 100 area at x 83, y
            // 655 in the SetImage units.
            TemplatePaymentOrder.SetImage(Logo, new Rectangle(83, 655, 100, 100));
          }

          PaymentOrderDoc = (MemoryStream)TemplatePaymentOrder.GetStream();
        }
        return true;
        #endregion

      }
      catch (Exception Exc)
      {
        Log.Exception(Exc);
      }

      return false;
    }

    /// <summary>
    /// Builds the account personal-data PDF from the "AccountData" resource. When
    /// IncludeScannedDocs is true and CardData.LoadAccountDocuments succeeds, it appends pages
    /// holding the holder's and beneficiary's scanned images. Returns false with AccountData null
    /// when a resource is missing, a document name cannot be classified, an image page fails or an
    /// exception occurs; exceptions are not logged here.
    /// </summary>
    public static bool CreateDocumentAccountData(CardData CardData, bool IncludeScannedDocs, out MemoryStream AccountData)
    {
      TemplatePDF template;
      List<string> contactMethod;
      Dictionary<string, string> dataAccountToReplace = new Dictionary<string, string>();
      Dictionary<string, string> blocksToFill = new Dictionary<string, string>();
      string sBlock;
      string aux;
      // Column width for document-type names, so each identifier number starts 20 characters after
      // the start of its type name.
      int CONST_ID_TYPE = 20;
      // currentPage is the last page number used; the personal-data page is page 1 and each image
      // page moves it on by one.
      int currentPage = 1;
      int totalPages = 0;

      string[] Params = { "", "" };
      AccountData = null;

      // Scanned images grouped by the type key that CardData.GetInfoDocName gives for each
      // document. A list is created only when its first image arrives, so no list in these
      // dictionaries is ever empty.
      Dictionary<string, List<byte[]>> HolderDocs = new Dictionary<string, List<byte[]>>();
      Dictionary<string, List<byte[]>> BeneficiaryDocs = new Dictionary<string, List<byte[]>>();

      CONST_ID_TYPE = 20;
      currentPage = 1;

      string TypeDoc;
      bool Result;
      MemoryStream MmAccountData;
      
      try
      {
        using (MmAccountData = Resource.MemoryStream("AccountData"))
        {
          if (MmAccountData == null)
          {
            return false;
          }

          // The personal-data page itself counts as one page before any image pages are added.
          totalPages = 1;

          // The && keeps LoadAccountDocuments from running when scanned documents are not
          // requested; if loading fails, the document is built without image pages.
          if (IncludeScannedDocs && CardData.LoadAccountDocuments(null, null))
          {
            TypeDoc = "";
            foreach (IDocument item in CardData.PlayerTracking.HolderScannedDocs)
            {
              // One document name that GetInfoDocName cannot resolve aborts the whole document
              // with false; the using block still disposes the resource stream.
              if (!CardData.GetInfoDocName(item.Name, out TypeDoc))
              {
                return false;
              }

              if (!HolderDocs.ContainsKey(TypeDoc))
              {
                HolderDocs[TypeDoc] = new List<byte[]>();
              }

              HolderDocs[TypeDoc].Add(item.Content);
            }
            
            foreach (KeyValuePair<string, List<byte[]>> TypeDocs in HolderDocs)
            {
              // Two images fit on a page, so each type adds its image count divided by two,
              // rounded up: 3 images add 2 pages and 1 image adds 1. With 3 images of one type and
              // 1 of another, totalPages is 1 + 2 + 1 = 4.
              totalPages += (int)Math.Ceiling((float)TypeDocs.Value.Count / 2);
            }

            // Beneficiary images are collected whenever the holder has a beneficiary. This does
            // not depend on Misc.HasBeneficiaryAndNotAMLExternalControl, which decides only
            // whether the beneficiary text block is printed.
            if (CardData.PlayerTracking.HolderHasBeneficiary)
            {
              TypeDoc = "";
              foreach (IDocument item in CardData.PlayerTracking.BeneficiaryScannedDocs)
              {
                if (!CardData.GetInfoDocName(item.Name, out TypeDoc))
                {
                  return false;
                }

                if (!BeneficiaryDocs.ContainsKey(TypeDoc))
                {
                  BeneficiaryDocs[TypeDoc] = new List<byte[]>();
                }

                BeneficiaryDocs[TypeDoc].Add(item.Content);
              }

              foreach (KeyValuePair<string, List<byte[]>> TypeDocs in BeneficiaryDocs)
              {
                totalPages += (int)Math.Ceiling((float)TypeDocs.Value.Count / 2);
              }
            }


          }

          //**************
          // Fill Datas
          //**************
          dataAccountToReplace.Add("@APD_DATETIME", WGDB.Now.ToLongDateString());
          dataAccountToReplace.Add("@APD_ACCOUNT_ID", CardData.AccountId.ToString());
          dataAccountToReplace.Add("@APD_PLAYER_NAME", CardData.PlayerTracking.HolderName);

          // Personal Identification Type and number Ordered by: ID, RFC, Other personal ID
          string docIdFormat = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim();
          string docIds = string.Empty;
          // Identifier lines come in the order HolderId, HolderId1, HolderId2, and HolderId is
          // skipped when its type is RFC or CURP. A line break is added before a line only when
          // text precedes it, so the list never starts with an empty line.
          if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId) && !(CardData.PlayerTracking.HolderIdType == ACCOUNT_HOLDER_ID_TYPE.RFC || CardData.PlayerTracking.HolderIdType == ACCOUNT_HOLDER_ID_TYPE.CURP))
          {
            docIds = docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(CardData.PlayerTracking.HolderIdType).PadRight(CONST_ID_TYPE));
            docIds = docIds.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId);
            
          }

          if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId1))
          {
            if (!String.IsNullOrEmpty(docIds))
              docIds += Environment.NewLine;
            docIds += docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(CardData.PlayerTracking.HolderId1Type).PadRight(CONST_ID_TYPE));
            // Replacing on the whole string touches only the newly appended copy, because earlier
            // copies already had @APO_PLAYER_DOC_ID filled.
            docIds = docIds.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId1);
            
          }

          if (!String.IsNullOrEmpty(CardData.PlayerTracking.HolderId2))
          {
            if (!String.IsNullOrEmpty(docIds))
              docIds += Environment.NewLine;
            docIds += docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(CardData.PlayerTracking.HolderId2Type).PadRight(CONST_ID_TYPE));
            docIds = docIds.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.HolderId2);
            
          }
          

          dataAccountToReplace.Add("@APD_DOCS", docIds);

          // GenderString, NationalitiesString and the other lookups used here are members of
          // CardData, reached through the static using at the top.
          dataAccountToReplace.Add("@APD_GENDER", GenderString(CardData.PlayerTracking.HolderGender));
          dataAccountToReplace.Add("@APD_NATIONALITY", NationalitiesString((int)CardData.PlayerTracking.HolderNationality));
          // DateTime.MinValue marks an unknown date, which prints as empty instead of as the
          // minimum date.
          dataAccountToReplace.Add("@APD_BIRTH_DATE", CardData.PlayerTracking.HolderBirthDate != DateTime.MinValue ? CardData.PlayerTracking.HolderBirthDate.ToShortDateString() : string.Empty);
          dataAccountToReplace.Add("@APD_WEDDING_DATE", CardData.PlayerTracking.HolderWeddingDate != DateTime.MinValue ? CardData.PlayerTracking.HolderWeddingDate.ToShortDateString() : string.Empty);
          dataAccountToReplace.Add("@APD_BIRTH_COUNTRY", CountriesString((int)CardData.PlayerTracking.HolderBirthCountry));
          dataAccountToReplace.Add("@APD_MARITAL_STATUS", MaritalStatusString((ACCOUNT_MARITAL_STATUS)CardData.PlayerTracking.HolderMaritalStatus - 1));
          dataAccountToReplace.Add("@APD_OCCUPATION", OccupationsDescriptionString(CardData.PlayerTracking.HolderOccupationId));

          // With no third identification type, the resource text for "none" is shown; otherwise
          // IdentificationTypes.DocIdTypeStringList turns the stored type list into display text.
          if (String.IsNullOrEmpty(CardData.PlayerTracking.HolderId3Type))
            dataAccountToReplace.Add("@APD_ID3_TYPE_STR", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_SCANNED_DOC_NONE"));
          else
            dataAccountToReplace.Add("@APD_ID3_TYPE_STR", IdentificationTypes.DocIdTypeStringList(CardData.PlayerTracking.HolderId3Type, true));

          dataAccountToReplace.Add("@APD_PHONE01", CardData.PlayerTracking.HolderPhone01);
          dataAccountToReplace.Add("@APD_PHONE02", CardData.PlayerTracking.HolderPhone02);
          dataAccountToReplace.Add("@APD_EMAIL01", CardData.PlayerTracking.HolderEmail01);
          dataAccountToReplace.Add("@APD_EMAIL02", CardData.PlayerTracking.HolderEmail02);
          dataAccountToReplace.Add("@APD_TWITTER", CardData.PlayerTracking.HolderTwitter);

          // Each contact method flagged in PreferredMethodContact adds its label. The labels are
          // joined with a comma and no space, so two active methods print as the first label, ",",
          // then the second.
          contactMethod = new List<string>();
          if (CardData.IsMethodContactActived(CardData.PlayerTracking.PreferredMethodContact, PREFERRED_METHOD_CONTACT.EMAIL))
          {
            contactMethod.Add(Resource.String("STR_FRM_PLAYER_EDIT_EMAIL"));
          }

          if (CardData.IsMethodContactActived(CardData.PlayerTracking.PreferredMethodContact, PREFERRED_METHOD_CONTACT.SMS))
          {
            contactMethod.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_SMS"));
          }

          if (CardData.IsMethodContactActived(CardData.PlayerTracking.PreferredMethodContact, PREFERRED_METHOD_CONTACT.MAILING))
          {
            contactMethod.Add(Resource.String("STR_PREFERRED_METHOD_CONTACT_MAILING"));
          }

          if (contactMethod.Count > 0)
          {
            dataAccountToReplace.Add("@CONTACT_METHOD", string.Join(",", contactMethod.ToArray()));
          }

          // The exterior number is appended after ", " only when it differs from the empty string.
          dataAccountToReplace.Add("@APD_ADDRESS01", CardData.PlayerTracking.HolderAddress01 + (CardData.PlayerTracking.HolderExtNumber != string.Empty ? ", " + CardData.PlayerTracking.HolderExtNumber : string.Empty));
          dataAccountToReplace.Add("@APD_ADDRESS02", CardData.PlayerTracking.HolderAddress02);
          dataAccountToReplace.Add("@APD_ADDRESS03", CardData.PlayerTracking.HolderAddress03);
          dataAccountToReplace.Add("@APD_CITY", CardData.PlayerTracking.HolderCity);
          dataAccountToReplace.Add("@APD_ZIP", CardData.PlayerTracking.HolderZip);
          dataAccountToReplace.Add("@APD_FED_ENTITY", FedEntitiesString(CardData.PlayerTracking.HolderFedEntity));

          //Beneficiary data
          if (Misc.HasBeneficiaryAndNotAMLExternalControl() && CardData.PlayerTracking.HolderHasBeneficiary)
          {
            // The beneficiary section is one resource block filled in a StringBuilder and then
            // inserted as the single @APD_BENEFICIARY value. When the surrounding condition fails,
            // that value is empty and the placeholder in block 2 disappears. Outer line breaks are
            // trimmed so the block sits in the placeholder's place without extra blank lines.
            var beneficiaryBlock = new StringBuilder(Resource.String("STR_ACCOUNT_PERSONAL_DATA_BLOCK3").Trim(Environment.NewLine.ToCharArray()));

            dataAccountToReplace.Add("@APD_BEN_NAME", CardData.PlayerTracking.BeneficiaryName); //Beneficiary info
            beneficiaryBlock.Replace("@APD_BEN_NAME", CardData.PlayerTracking.BeneficiaryName);

            // Personal Identification Type and number Ordered by: ID, RFC, Other personal ID
            docIdFormat = Resource.String("STR_ACCOUNT_PAYMENT_DOC").Trim();
            docIds = string.Empty;
            if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId1))
            {
              docIds = docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(CardData.PlayerTracking.BeneficiaryId1Type).PadRight(CONST_ID_TYPE));
              docIds = docIds.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.BeneficiaryId1);
            }

            if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId2))
            {
              if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId1))
                docIds += Environment.NewLine.PadRight(6);
              docIds += docIdFormat.Replace("@APO_PLAYER_TYPE_DOC", IdentificationTypes.DocIdTypeString(CardData.PlayerTracking.BeneficiaryId2Type).PadRight(CONST_ID_TYPE));
              docIds = docIds.Replace("@APO_PLAYER_DOC_ID", CardData.PlayerTracking.BeneficiaryId2);
            }

            beneficiaryBlock.Replace("@APD_BEN_DOCS", docIds);

            // Delete Balck Line if no documents
            if (String.IsNullOrEmpty(docIds))
            {
              // With no identifiers, the @APD_BEN_DOCS line is left holding only whitespace. This
              // multiline pattern drops lines made only of whitespace together with their line
              // breaks, and the builder's content is then replaced by the result.
              aux = Regex.Replace(beneficiaryBlock.ToString(), @"^\s+$[\r\n]*", "", RegexOptions.Multiline);
              beneficiaryBlock.Remove(0, beneficiaryBlock.Length);
              beneficiaryBlock.Append(aux);
            }


            beneficiaryBlock.Replace("@APD_BEN_GENDER", GenderString(CardData.PlayerTracking.BeneficiaryGender));
            beneficiaryBlock.Replace("@APD_BEN_BIRTH_DATE", CardData.PlayerTracking.BeneficiaryBirthDate != DateTime.MinValue ? CardData.PlayerTracking.BeneficiaryBirthDate.ToShortDateString() : string.Empty);
            beneficiaryBlock.Replace("@APD_BEN_OCCUPATION", OccupationsDescriptionString(CardData.PlayerTracking.BeneficiaryOccupationId));

            // Only when a third type is present is @APD_BEN_ID3_TYPE_STR also added to the shared
            // dictionary; otherwise just the block text gets the "none" label.
            if (!String.IsNullOrEmpty(CardData.PlayerTracking.BeneficiaryId3Type))
            {
              dataAccountToReplace.Add("@APD_BEN_ID3_TYPE_STR", IdentificationTypes.DocIdTypeStringList(CardData.PlayerTracking.BeneficiaryId3Type, true));
              beneficiaryBlock.Replace("@APD_BEN_ID3_TYPE_STR", IdentificationTypes.DocIdTypeStringList(CardData.PlayerTracking.BeneficiaryId3Type, true));
            }
            else
            {
              beneficiaryBlock.Replace("@APD_BEN_ID3_TYPE_STR", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_SCANNED_DOC_NONE"));
            }

            dataAccountToReplace.Add("@APD_BENEFICIARY", beneficiaryBlock.ToString());
          }
          else
          {
            dataAccountToReplace.Add("@APD_BENEFICIARY", String.Empty);
          }

          // Block1 and Block2 are layouts built in code with placeholders, filled by the same
          // replace loop as the resource texts.
          blocksToFill.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PAYMENT_ORDER_DOC_BLOCK1_TITLE"));
          blocksToFill.Add("Block1", AccountFieldsBlock1());
          blocksToFill.Add("Block2", AccountFieldsBlock2());

          // The main page is always page 1 of totalPages, which already counts the image pages to
          // come.
          Params[0] = currentPage.ToString();
          Params[1] = totalPages.ToString();
          blocksToFill.Add("Page", Resource.String("STR_ACCOUNT_PERSONAL_DATA_PAGE", Params));

          template = Template.Create(MmAccountData, Template.TYPE_TEMPLATE.PDF) as TemplatePDF;

          foreach (KeyValuePair<string, string> block in blocksToFill)
          {
            sBlock = block.Value;
            sBlock = sBlock.TrimStart(Environment.NewLine.ToCharArray());

            foreach (KeyValuePair<string, string> item in dataAccountToReplace)
            {
              sBlock = sBlock.Replace(item.Key, item.Value);
            }

            template.SetField(block.Key, sBlock);
          }

          // All fields of the main page are set and filled before any image document is merged
          // onto it; the image documents go through the same Fill and SetIsChangedOff sequence
          // before their own merge.
          template.Fill();
          template.SetIsChangedOff();

          //Imágens de los documentos del titular
          if (HolderDocs.Count > 0)
          {
            MemoryStream MmImg;
            foreach (KeyValuePair<string, List<byte[]>> typeDocs in HolderDocs)
            {
              MmImg = null;
              // currentPage goes in as the last page used and comes back as the new last page, so
              // numbering continues across document types and from holder to beneficiary. The call
              // also changes the shared dataAccountToReplace dictionary.
              Result = CreateDocumentsForDocImages(typeDocs.Key, dataAccountToReplace, typeDocs.Value, false
                                                  , totalPages, currentPage, out currentPage, out MmImg);
              if (Result)
              {
                // Image pages follow in the order the dictionary enumerates document types, holder
                // types before beneficiary types.
                template.Merge(MmImg);
              }
              else
              {
                // A failed image page abandons the whole document.
                return false;
              }
            }
          }

          //Imágens de los documentos del beneficiario
          if (BeneficiaryDocs.Count > 0)
          {
            MemoryStream MmImg;
            foreach (KeyValuePair<string, List<byte[]>> typeDocs in BeneficiaryDocs)
            {
              MmImg = null;
              Result = CreateDocumentsForDocImages(typeDocs.Key, dataAccountToReplace, typeDocs.Value, true
                                                  , totalPages, currentPage, out currentPage, out MmImg);
              if (Result)
              {
                template.Merge(MmImg);
              }
              else
              {
                return false;
              }
            }
          }

          // Taken after every image document has been merged into the main page.
          AccountData = (MemoryStream)template.GetStream();
        }
        return true;
      }
#pragma warning disable 168
      catch (Exception Exc)
#pragma warning restore 168
      {
        // Any exception yields false and nothing is logged.
        return false;
      }
    }

    

    private static string AccountFieldsBlock1()
    {
      StringBuilder block;
      int onCol = 21;

      block = new StringBuilder("");
      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE").PadRight(onCol, ' ') + "@APD_DATETIME");
      block.AppendLine("");
      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_ACCOUNT_NUMBER").PadRight(onCol, ' ') + "@APD_ACCOUNT_ID");
      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_PLAYER_NAME").PadRight(onCol, ' ') + "@APD_PLAYER_NAME");
      block.AppendLine("@APD_DOCS");
      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_GENDER").PadRight(onCol, ' ') + "@APD_GENDER");

      // There is a General Params: Show/Hide
      if (GeneralParam.GetBoolean("Account.VisibleField", "Nationality", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_NACIONALITY").PadRight(onCol, ' ') + "@APD_NATIONALITY");
      }

      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE_BIRTH").PadRight(onCol, ' ') + "@APD_BIRTH_DATE");

      // There is a General Params: Show/Hide
      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthCountry", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_BIRTH_COUNTRY").PadRight(onCol, ' ') + "@APD_BIRTH_COUNTRY");
      }

      // There is a General Params: Show/Hide
      if (GeneralParam.GetBoolean("Account.VisibleField", "WeddingDate", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_DATE_WEDDING").PadRight(onCol, ' ') + "@APD_WEDDING_DATE");
      }

      // There is a General Params: Show/Hide
      if (GeneralParam.GetBoolean("Account.VisibleField", "MaritalStatus", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_MARITAL_STATUS").PadRight(onCol, ' ') + "@APD_MARITAL_STATUS");
      }

      // There is a General Params: Show/Hide
      if (GeneralParam.GetBoolean("Account.VisibleField", "Occupation", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_OCCUPATION").PadRight(onCol, ' ') + "@APD_OCCUPATION");
      }

      block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_SCANNED_DOC").PadRight(onCol, ' ') + "@APD_ID3_TYPE_STR");

      return block.ToString();
    }
    private static string AccountFieldsBlock2()
    {
      StringBuilder block;
      int onCol = 21;

      block = new StringBuilder("");
      string padding = new string(' ', 4);

      if ( 
         GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true) ||
         GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true) ||
         GeneralParam.GetBoolean("Account.VisibleField", "Email1", true) ||
         GeneralParam.GetBoolean("Account.VisibleField", "Email2", true) ||
         GeneralParam.GetBoolean("Account.VisibleField", "TwitterAccount", true) 
        )
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_CONTACT"));
      }
      

      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true) && GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE1").PadRight(onCol, ' ') + "@APD_PHONE01");
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE2").PadRight(onCol, ' ') + "@APD_PHONE02");
      }
      else
      {
        if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true))
        {
          block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE").PadRight(onCol, ' ') + "@APD_PHONE01");
        }

        if (GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true))
        {
          block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_PHONE").PadRight(onCol, ' ') + "@APD_PHONE02");
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Email1", true) && GeneralParam.GetBoolean("Account.VisibleField", "Email2", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL1").PadRight(onCol, ' ') + "@APD_EMAIL01");
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL2").PadRight(onCol, ' ') + "@APD_EMAIL02");
      }
      else
      {

        if (GeneralParam.GetBoolean("Account.VisibleField", "Email1", true))
        {
          block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL").PadRight(onCol, ' ') + "@APD_EMAIL01");
        }

        if (GeneralParam.GetBoolean("Account.VisibleField", "Email2", true))
        {
          block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_EMAIL").PadRight(onCol, ' ') + "@APD_EMAIL02");
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "TwitterAccount", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_TWITTER").PadRight(onCol, ' ') + "@APD_TWITTER");
      }     

      block.AppendLine(padding + Resource.String("STR_METHOD_CONTACT").PadRight(onCol, ' ') + "@CONTACT_METHOD");
      

      block.AppendLine("");

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true) || 
          GeneralParam.GetBoolean("Account.VisibleField", "Address02", true) || 
          GeneralParam.GetBoolean("Account.VisibleField", "Address03", true) || 
          GeneralParam.GetBoolean("Account.VisibleField", "City", true) || 
          GeneralParam.GetBoolean("Account.VisibleField", "Zip", true) || 
          GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
      {
        block.AppendLine(Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS_TITLE"));
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS").PadRight(onCol, ' ') + "@APD_ADDRESS01");
      }
      
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS2").PadRight(onCol, ' ') + "@APD_ADDRESS02");
      }
      
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_ADDRESS3").PadRight(onCol, ' ') + "@APD_ADDRESS03");
      }
      
      if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_CITY").PadRight(onCol, ' ') + "@APD_CITY");
      }
      
      if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_DATA_ZIP").PadRight(onCol, ' ') + "@APD_ZIP");
      }
      
      if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
      {
        block.AppendLine(padding + Resource.String("STR_ACCOUNT_PERSONAL_FED_ENTITY").PadRight(onCol, ' ') + "@APD_FED_ENTITY");
      }
      

      block.AppendLine("");
      block.AppendLine("@APD_BENEFICIARY");

      return block.ToString();
    }

    /// <summary>
    /// Renders the images of one document type as pages of up to two images, numbered from
    /// InCurrentPage + 1 out of TotalPages. The first page becomes the base document and later
    /// pages are merged into it. MmPdf is that combined stream and OutCurrentPage the last page
    /// number used. On an exception it logs the message and returns false with OutCurrentPage 0.
    /// </summary>
    private static bool CreateDocumentsForDocImages(string TypeDoc, Dictionary<string, string> AccData, List<byte[]> Imgs, bool IsBeneficiary
                                                    , int TotalPages, int InCurrentPage, out int OutCurrentPage, out MemoryStream MmPdf)
    {
      TemplatePDF template;
      Dictionary<string, string> blocksToFill;
      List<byte[]> ListImages;
      int currentPage;

      MmPdf = null;
      OutCurrentPage = 0;

      try
      {
        currentPage = InCurrentPage;
        template = null;
        blocksToFill = new Dictionary<string, string>();
        ListImages = new List<byte[]>();

        if (IsBeneficiary)
        {
          blocksToFill.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_DOCUMENT_BEN"));
          blocksToFill.Add("Block1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_IMG_BEN"));
        }
        else
        {
          blocksToFill.Add("TitleBlock1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_DOCUMENT"));
          blocksToFill.Add("Block1", Resource.String("STR_ACCOUNT_PERSONAL_DATA_IMG"));
        }

        // AccData is the caller's dictionary and already holds this key from the previous document
        // type, where Add would throw; after this it holds the current type's label.
        if (AccData.ContainsKey("@APD_ID_TYPE_STR")) AccData.Remove("@APD_ID_TYPE_STR");
        AccData.Add("@APD_ID_TYPE_STR", IdentificationTypes.DocIdTypeStringList(TypeDoc, true));

        ListImages = new List<byte[]>();
        {
          MemoryStream MmImg;
          string pageNumber;


          object[] Params = { "", "" };

          // The index also moves inside the body, so each pass takes two images. For 3 images the
          // first pass puts images 0 and 1 on page InCurrentPage + 1, the second puts image 2
          // alone on the next page, and the loop then exits.
          for (short i = 0; i < Imgs.Count; i++)
          {
            currentPage += 1;
            Params[0] = currentPage.ToString();
            Params[1] = TotalPages.ToString();
            pageNumber = Resource.String("STR_ACCOUNT_PERSONAL_DATA_PAGE", Params);

            // The Page entry is swapped on each pass because Dictionary.Add rejects a duplicate
            // key.
            if (blocksToFill.ContainsKey("Page")) blocksToFill.Remove("Page");
            blocksToFill.Add("Page", pageNumber);

            ListImages.Clear();
            ListImages.Add(Imgs[i]);

            i += 1;
            if (i < Imgs.Count) ListImages.Add(Imgs[i]);


            if (!CreateDocumentImage(ListImages, blocksToFill, AccData, out MmImg))
            {
              return false;
            }

            // The first rendered page is opened as a template and filled so later pages can be
            // merged into it.
            if (template == null)
            {
              template = Template.Create(MmImg, Template.TYPE_TEMPLATE.PDF) as TemplatePDF;
              template.Fill();
              template.SetIsChangedOff();
            }
            else
            {
              template.Merge(MmImg);
            }
          }
        }

        // Callers pass only non-empty lists, so the loop has run at least once and template is set
        // when this runs.
        MmPdf = (MemoryStream)template.GetStream();
        OutCurrentPage = currentPage;

        return true;
      }
      catch (Exception Ex)
      {
        Log.Message("Exception in CreateDocumensForDocImages: " + Ex.Message);
      }

      return false;
    }
    /// <summary>
    /// Creates one page from the "AccountDataImg" resource. Every text block gets all AccData
    /// placeholders replaced and is written to the field named by its key; then one or two images
    /// are scaled into fixed rectangles. Fill, RotateAllPage and SetIsChangedOff run in that order
    /// before the stream is taken. A list of any other size gives a page with text only.
    /// </summary>
    private static bool CreateDocumentImage(List<byte[]> ListImages, Dictionary<string, string> DataToReplace, Dictionary<string, string> AccData, out MemoryStream MmPdf)
    {
      TemplatePDF template;
      string sBlock;

      MmPdf = null;

      try
      {
        using (MemoryStream MmAccountData = Resource.MemoryStream("AccountDataImg"))
        {
          template = Template.Create(MmAccountData, Template.TYPE_TEMPLATE.PDF) as TemplatePDF;

          foreach (KeyValuePair<string, string> block in DataToReplace)
          {
            sBlock = block.Value;
            sBlock = sBlock.TrimStart(Environment.NewLine.ToCharArray());

            foreach (KeyValuePair<string, string> item in AccData)
            {
              sBlock = sBlock.Replace(item.Key, item.Value);
            }

            template.SetField(block.Key, sBlock);
          }

          // One image takes the whole 26.5 by 16.0 area; two share it side by side, each 13.0
          // wide, the second starting at x 13.5.
          if (ListImages.Count == 1)
          {
            //8.5 X 11
            template.SetScaleImage(ListImages[0], new RectangleF(1.5f, 1.5f, 26.5f, 16.0f));
          }
          else if (ListImages.Count == 2)
          {
            //8.5 X 11
            template.SetScaleImage(ListImages[0], new RectangleF(1.5f, 1.5f, 13.0f, 16.0f));
            template.SetScaleImage(ListImages[1], new RectangleF(13.5f, 1.5f, 13.0f, 16.0f));
          }

          template.Fill();
          template.RotateAllPage();
          template.SetIsChangedOff();

          MmPdf = (MemoryStream)template.GetStream();
        }

        return true;
      }
      catch (Exception Ex)
      {
        Log.Message("Exception in CreateDocumentImage: " + Ex.Message);
      }

      return false;
    }
    
    /// <summary>
    /// Fills the "WinLossStatement" PDF with a header and footer from general parameters, the
    /// caller's title and account text, three labelled amounts and an optional image. Returns the
    /// stream, or null when the resource is missing or an exception is logged. Once a template is
    /// created, the finally block closes it on every path.
    /// </summary>
    public static MemoryStream CreateDocumentStatement(String AccountData, String Title, byte[] Image
                                                       , Currency Played, Currency Win, Currency Netwin)
    {
      Template TemplateTemp = null;
      MemoryStream MmDoc = null;

      try
      {
        // The resource stream is handed to Template.Create and is not disposed in this method;
        // cleanup goes through TemplateTemp.Close.
        MmDoc = Resource.MemoryStream("WinLossStatement");

        if (MmDoc == null)
        {
          return null;
        }

        TemplateTemp = Template.Create(MmDoc, Template.TYPE_TEMPLATE.PDF);

        TemplateTemp.SetField("Header", GeneralParam.GetString("WinLossStatement", "Header"));
        TemplateTemp.SetField("Footer", GeneralParam.GetString("WinLossStatement", "Footer"));

        TemplateTemp.SetField("Title", Title);
        TemplateTemp.SetField("AccountData", AccountData);

        TemplateTemp.SetField("CoinOutTitle", Resource.String("STR_WIN_LOSS_STATEMENT_PDF_COIN_IN"));
        TemplateTemp.SetField("CoinOutValue", Played.ToString());

        TemplateTemp.SetField("CoinInTitle", Resource.String("STR_WIN_LOSS_STATEMENT_PDF_COIN_OUT"));
        TemplateTemp.SetField("CoinInValue", Win.ToString());

        TemplateTemp.SetField("NetWinTitle", Resource.String("STR_WIN_LOSS_STATEMENT_PDF_NETWIN"));
        TemplateTemp.SetField("NetWinValue", Netwin.ToString());

        // An empty array is treated like null; the image goes into a fixed 500 by 100 area at x
        // 40, y 700.
        if (Image != null && Image.Length > 0)
        {
          TemplateTemp.SetImage(Image, new Rectangle(40, 700, 500, 100));
        }

        // The stream is taken before the finally block closes the template.
        return (MemoryStream)TemplateTemp.GetStream();
      }
      catch (Exception Exc)
      {
        Log.Exception(Exc);
      }
      finally
      {
        if (TemplateTemp != null)
        {
          TemplateTemp.Close();
        }
      }

      return null;
    }

    // PURPOSE: Return an array with all possible EVIDENCE_TYPE
    //
    //  PARAMS:
    //      - OUTPUT: EVIDENCE_TYPE[]
    //
    // RETURNS:
    //      - EVIDENCE_TYPE[]
    //
    public static EVIDENCE_TYPE[] GetListEvidenceType()
    {
      // The result includes NONE and COUNCIL, for which GetTemplate has no template.
      // Enum.GetValues orders members by value, so FEDERAL (99) comes last: NONE, ESTATAL,
      // ESTATAL_YUCATAN, ESTATAL_CAMPECHE, FEDERAL_JALVOFEN, COUNCIL, FEDERAL.
      return (EVIDENCE_TYPE[])Enum.GetValues(typeof(EVIDENCE_TYPE));
    }

    // PURPOSE: Get a template related to the given evidence type
    //
    //  PARAMS:
    //      - INPUT: EvidenceType
    //
    // RETURNS:
    //      - Template
    //
    private static Template GetTemplate(EVIDENCE_TYPE EvidenceType)
    {
      Template template = null;
      String resourceName = String.Empty;

      // NONE, COUNCIL and any undefined value fall to default and return null. FEDERAL, ESTATAL
      // and ESTATAL_YUCATAN use PDF templates; the other two use EXCEL.
      switch (EvidenceType)
      {
        case EVIDENCE_TYPE.FEDERAL:
          {
            Template.TYPE_TEMPLATE templateType = Template.TYPE_TEMPLATE.PDF;
            resourceName = "FederalEvidence";

            template = GetTemplateFromMemoryStream(templateType, resourceName);
          }
          break;

        case EVIDENCE_TYPE.ESTATAL:
          {
            Template.TYPE_TEMPLATE templateType = Template.TYPE_TEMPLATE.PDF;
            resourceName = "StateEvidence";

            template = GetTemplateFromMemoryStream(templateType, resourceName);
          }
          break;

        case EVIDENCE_TYPE.ESTATAL_YUCATAN:
          {
            Template.TYPE_TEMPLATE templateType = Template.TYPE_TEMPLATE.PDF;
            resourceName = "StateEvidenceYucatan";

            template = GetTemplateFromMemoryStream(templateType, resourceName);
          }
          break;

        case EVIDENCE_TYPE.ESTATAL_CAMPECHE:
          {
            // Campeche and FEDERAL_JALVOFEN use spreadsheet templates, so their output extension
            // is xlsx.
            Template.TYPE_TEMPLATE templateType = Template.TYPE_TEMPLATE.EXCEL;
            resourceName = "StateEvidenceCampeche";

            template = GetTemplateFromMemoryStream(templateType, resourceName);
          }
          break;

        case EVIDENCE_TYPE.FEDERAL_JALVOFEN:
          {
            Template.TYPE_TEMPLATE templateType = Template.TYPE_TEMPLATE.EXCEL;
            resourceName = "StateEvidenceJalvofen";

            template = GetTemplateFromMemoryStream(templateType, resourceName);
          }
          break;

        default:
          return null;
      }

      return template;
    }

    // PURPOSE: Get template from MemoryStream (Resource)
    //
    //  PARAMS:
    //      - INPUT: TemplateType 
    //      - INPUT: TemplateResourceName 
    //
    // RETURNS:
    //      - Template
    //
    private static Template GetTemplateFromMemoryStream(Template.TYPE_TEMPLATE TemplateType, String TemplateResourceName)
    {
      // A missing resource gives null, which CreateDocumentEvidence turns into a null document.
      MemoryStream mmTemplate = Resource.MemoryStream(TemplateResourceName);

      if (mmTemplate == null)
      {
        return null;
      }

      Template template = Template.Create(mmTemplate, TemplateType);
      // The extension is stored on the template so CreateDocumentEvidence can hand it back through
      // Extension after filling.
      template.m_template_ext = GetExtensionFromTemplateType(TemplateType); 

      return template;
    }
    /// <summary>
    /// Maps the template type to a file extension. Any type other than PDF or EXCEL throws
    /// ArgumentException, which CreateDocumentEvidence catches and logs.
    /// </summary>
    private static String GetExtensionFromTemplateType(Template.TYPE_TEMPLATE TemplateType)
    {
      switch (TemplateType)
      {
        case Template.TYPE_TEMPLATE.PDF:
          return "pdf";
        case Template.TYPE_TEMPLATE.EXCEL:
          return "xlsx";
        default:
          throw new ArgumentException("GetExtensionFormTemplateType. Invalid Template type value.");
      }
    }

  } // CashierDocuments
}
