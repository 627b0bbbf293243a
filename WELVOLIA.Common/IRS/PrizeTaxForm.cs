/*
 * Builds the prize tax form for one account on the IRSFormTax base, using only the account's
 * personal data and the fixed PRIZE_TAX type.
 */
using System;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;
using WELVOLIA.CommonA;
using Bralavia.Database.FinancialSpace;
using Bralavia.Database.GeneralParamSpace;
using Bralavia.Database.SecuritySpace;
using Bralavia.Logger;

namespace WELVOLIA.Common.IRS
{
  public class PrizeTaxForm : IRSFormTax
  {
    private CardData m_Card;
    public CardData CardData { get { return m_Card; } set { m_Card = value; } }


    public PrizeTaxForm(Int64 AccountId)
    {
      CardData _card = new CardData();
      WELVOLIA.Common.CardData.DB_CardGetPersonalData(AccountId, _card);

      this.CardData = _card;
      this.TaxType = Bralavia.Constants.Legacy.ENUM_TAX_TYPE.PRIZE_TAX;
    }

    public DocumentList GeneratePrizeTaxForm(String Income)
    {
      string outputPdf = GetFilePath(); 
      string file_name = GetPDFTemplate(TaxType, true);

      // When the template is missing, the document list is returned untouched and PrintFilePath2
      // is not set. Otherwise the filled file, produced with the Income text passed to SetPDF, is
      // added to the list.
      if (String.IsNullOrEmpty(file_name))
      {
        Log.Error("Prize Tax Form Templates Missing");
        return m_document_list;
      }
      else
      {
        SetPDF(TaxType, false, file_name, outputPdf, true, this.CardData, null, null, Income);
        FilesList.Add(outputPdf);
        FilesList.Add(file_name);
        GenerateDocList(ref m_document_list, outputPdf.ToString());
      }
      PrintFilePath2 = outputPdf;
      return m_document_list;
    }


  }
}
