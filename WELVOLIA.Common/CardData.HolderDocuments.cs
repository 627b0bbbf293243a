/*
 * Gathers every identity document known for the account holder into a map from document type id to
 * document number. The three holder ID fields on the object are read first, with an earlier field
 * keeping a type that a later one repeats. Stored documents are then read inside one database
 * transaction. Depending on a configuration switch, they come from the scanned documents or from
 * the customer record, and these stored values replace any holder field of the same type. Any
 * failure is logged and whatever was collected so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Bralavia.Constants.Legacy;
using Bralavia.Customers;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Interfaces;
using Bralavia.Customers.Application.Builders;
using Bralavia.Customers.Application.Builders.Customer;
using Bralavia.Customers.Application.Builders.CustomerPinChange;
using Bralavia.Customers.Application.Builders.IdScanner;
using Bralavia.Customers.Application.Dtos;
using Bralavia.Customers.Application.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    public partial class PlayerTrackingData : ICloneable
    {
      /// <summary>
      /// The result is never null. Keys are the integer values of the document type, so holder
      /// fields and stored documents share one key space.
      /// </summary>
      public Dictionary<int, string> GetAllHolderDocuments()
      {
        AccountsReceptionDto customerData = null;
        var result = new Dictionary<int, string>();
        try
        {
          if (this.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.NONE && !string.IsNullOrEmpty(this.HolderId) && !result.ContainsValue(this.HolderId))
          {
            result.Add((int)this.HolderIdType, this.HolderId);
          }

          // A type already filled by an earlier holder field is skipped. For example, HolderIdType
          // X with "A" and HolderId1Type X with "B" leaves X mapped to "A".
          if (this.HolderId1Type != ACCOUNT_HOLDER_ID_TYPE.NONE && !string.IsNullOrEmpty(this.HolderId1) && !result.ContainsKey((int)this.HolderId1Type))
          {
            result.Add((int)this.HolderId1Type, this.HolderId1);
          }

          if (this.HolderId2Type != ACCOUNT_HOLDER_ID_TYPE.NONE && !string.IsNullOrEmpty(this.HolderId2) && !result.ContainsKey((int)this.HolderId2Type))
          {
            result.Add((int)this.HolderId2Type, this.HolderId2);
          }

          // The scanned-document or customer-data lookup gets the transaction's SqlTransaction,
          // and the using block disposes the transaction when the lookup ends.
          using (DB_TRX dbTrx = new DB_TRX())
          {
            // The switch picks one source only: scanned documents when extended support is on,
            // otherwise the customer record's document list.
            if (WELVOLIA.CommonA.Misc.IsDocumentExtendedSupportEnabled())
            {
              ResponseDto<IList<CustomerScannedDocumentDto>> responseDto = _customersController.CustomersBusinessLogic.GetScannedDocuments(this.AccountId, dbTrx.SqlTransaction);
              if (!responseDto.Success)
              {
                // This exception is caught below, so the caller still receives the holder-field
                // entries added before the lookup.
                throw new InvalidOperationException("CardData --> GetAllHolderDocuments() --> GetScannedDocuments operation was not successful.");
              }

              foreach(CustomerScannedDocumentDto customerScannedDocument in responseDto.DataOut)
              {
                if (!result.ContainsKey(customerScannedDocument.DocumentTypeId))
                {
                  result.Add(customerScannedDocument.DocumentTypeId, customerScannedDocument.DocumentNumber);
                }
                else
                {
                  // Stored documents win over holder fields: X mapped to "A" becomes "C" if a
                  // scanned document of type X has number "C".
                  result[customerScannedDocument.DocumentTypeId] = customerScannedDocument.DocumentNumber;
                }
              }
            }
            else
            {
              ResponseDto<AccountsReceptionDto> responseDto = _customersController.CustomersBusinessLogic.GetCustomerData(AccountId, dbTrx.SqlTransaction);
              if (!responseDto.Success)
              {
                throw new InvalidOperationException("CardData --> GetAllHolderDocuments() --> GetCustomerData operation was not successful.");
              }
              customerData = responseDto.DataOut;
              
              // Add list of documents
              if (customerData != null && customerData.DocumentTypes != null)
              {
                // A null customer record or document list adds nothing, leaving only the holder
                // fields.
                foreach (KeyValuePair<int, string> documentType in customerData.DocumentTypes)
                {
                  if (!result.ContainsKey(documentType.Key))
                  {
                    result.Add(documentType.Key, documentType.Value);
                  }
                  else
                  {
                    result[documentType.Key] = documentType.Value;
                  }
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          Bralavia.Logger.Log.Exception(ex);
          // Logs the account and the three holder IDs so the failed lookup can be matched to its
          // input.
          Bralavia.Logger.Log.Message(string.Format("CardData GetAllHolderDocuments()  AccountId[{0}] HolderId[{1}] HolderId1[{2}] HolderId2[{3}]", this.AccountId, this.HolderId, this.HolderId1, this.HolderId2));
        }

        return result;
      }

    } // PlayerTrackingData
  } // CardData
}
