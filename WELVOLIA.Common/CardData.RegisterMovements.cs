/*
 * Records account-profile history rows for customer cards and holds helpers for holder address
 * validation and holder ID slot mapping. The two register methods read the same account-movement
 * configuration and work through its entries in order. Each entry's group description decides
 * where its value comes from: the documents dictionary, combo values, the photo, scanned
 * documents, or a public field of PlayerTracking read by reflection. Rows are added to the
 * caller's AccountMovementsTable and saved in the caller's SqlTransaction, with a header row added
 * after the detail rows. Failures are logged and end the method without an exception reaching the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using Bralavia.CashierTerminal.Application;
using Bralavia.CashierTerminal.Application.Interfaces;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Customers.Application;
using Bralavia.Customers.Application.BusinessLayer.CardValidation.Dtos;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Customers.Application.Controllers;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.Customers.Application.Draw_recharge;
using Bralavia.Customers.Application.LoyaltyProgram;
using Bralavia.Customers.Application.PaymentOrder;
using Bralavia.Customers.Application.PaymentOrder.Dtos;
using Bralavia.Customers.Application.PaymentOrder.Exceptions;
using Bralavia.Database;
using Bralavia.Domain;
using Bralavia.Domain.BusinessLayer;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Domain.Dtos.BusinessLayer.Operations.AccountMovements.Dtos;
using Bralavia.Enums.Constants;
using Bralavia.Enums.Errors;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.AccountMovements.Dtos;
using Bralavia.Operations.Application.Controllers;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.CardExchange;
using Bralavia.Operations.Application.BusinessLayer.CardExchange.Dtos;
using Bralavia.Vouchers.Application.BusinessLayer.VoucherGenerator;
using Bralavia.Vouchers.Application.Dtos;
using Bralavia.Vouchers.Application.Entities;
using Bralavia.Enums.Currencies;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgram.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.LoyaltyProgram.Application.ValueObjects;
using Bralavia.Operations.Application.BusinessLayer.VoucherOperations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.VoucherOperations;
using Bralavia.Promotions.Application.Controllers.Interfaces;
using Bralavia.Security.BusinessLayer;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    #region Private methods


    /// <summary>
    /// Adds one detail row for each configured field that has a non-empty value on a new account,
    /// then a header row, then saves the table in SqlTrx. If any entry fails to read or add, the
    /// method logs and returns before anything is saved, so rows already added stay unsaved in the
    /// table.
    /// </summary>
    private static void RegisterCreateAccountMovement(CardData CardData, AccountMovementsTable AccountMovementsTable, long OperationId, long AccountId, Dictionary<int, string> Documents, Image Photo,
      Dictionary<string, string> SubmittedValues, List<DocumentScanning> SubmittedScannedDocuments, SqlTransaction SqlTrx)
    {

      try
      {
        // A null configuration returns before any row is added, including the header.
        var _am_config_result = _accountMovementsController.AccountMovementsBusinessLogic.GetAccountMovementConfiguration(true, SqlTrx).DataOut;
        if (_am_config_result == null)
        {
          return;
        }

        // Counts the rows added, header included, and decides whether Save is called.
        int _inserted = 0;

        foreach (var _am_config in _am_config_result)
        {
          // _value starts empty for each entry so that a group that finds nothing is skipped at
          // the IsNullOrEmpty check. _type stays null unless the entry is a document.
          string _value = string.Empty;
          int? _type = null;
          try
          {
            switch (_am_config.GroupDescription)
            {
              // When the dictionary is supplied, _type is set even if the document is absent; the
              // empty value still keeps the row from being added. DocumentId.Value throws when
              // DocumentId is null, and the inner catch then ends the whole method.
              case "Documents":
                if (Documents != null)
                {
                  if (Documents.TryGetValue(_am_config.DocumentId.Value, out string _docValue))
                  {

                    _value = _docValue;

                  }
                  else
                  {
                    _value = string.Empty;
                  }
                  _type = _am_config.MovementTypeCreate;
                }
                break;

              case "Combo":
                // TryGetValue sets _value to null for a missing key. The IsNullOrEmpty check below
                // treats that the same as empty.
                if (SubmittedValues != null)
                {
                  SubmittedValues.TryGetValue(_am_config.ParamaterName, out _value);
                }
                break;

              case "Photo":
                // Only the presence of a photo is recorded, as a localized text, never the image
                // itself.
                if (Photo != null)
                {
                  _value = Resource.String("STR_ACCOUNT_MOVEMENTS_PHOTO_UPLOADED");
                }
                break;

              case "ScannedDocs":
                // Both name checks run in turn. If a parameter name contained both "Image" and
                // "Expiration Date", the expiration date would overwrite the image text.
                if (SubmittedScannedDocuments != null)
                {
                  if (_am_config.ParamaterName.Contains("Image"))
                  {
                    var _doc = SubmittedScannedDocuments.Find(x => x.DocumentTypeId == _am_config.DocumentId.Value);

                    if (_doc != null && _doc.Image != null)
                    {
                      _value = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_NEW");
                    }
                  }

                  if (_am_config.ParamaterName.Contains("Expiration Date"))
                  {
                    // The null-conditional gives null when no scanned document of this type was
                    // submitted, so no row is written. ToString on the date uses the current
                    // culture's format.
                    DateTime? _tmpExpirationDate = SubmittedScannedDocuments.Find(x => x.DocumentTypeId == _am_config.DocumentId.Value)?.ExpirationDate;
                    if (_tmpExpirationDate != null)
                    {
                      _value = _tmpExpirationDate.ToString();
                    }
                  }
                }
                break;

              case "Date":
                // GetField without binding flags finds only public fields on the runtime type of
                // PlayerTracking. A property, or a name that is not found, gives null, and the
                // entry is skipped.
                var _field1 = CardData.PlayerTracking.GetType().GetField(_am_config.ParamaterName);
                
                var _objValue = _field1 != null ? _field1.GetValue(CardData.PlayerTracking) : null;
                if (_objValue != null)
                {
                  DateTime _date;
                  // The value is round-tripped through its string form so that any field type that
                  // prints as a date is accepted. DateTime.MinValue counts as an unset date and is
                  // not recorded.
                  if (DateTime.TryParse(_objValue.ToString(), out _date))
                  {
                    if (_date != DateTime.MinValue)
                    {
                      if (_am_config.ParamaterName == "HolderExpirationDate")
                      {
                        // A holder expiration date is logged from the profile only when no scanned
                        // document was submitted; otherwise the scanned document's own expiration
                        // date entry carries it. A null list counts as no scanned document
                        // submitted.
                        if (SubmittedScannedDocuments == null || SubmittedScannedDocuments.Count == 0)
                        {
                          _value = _date.ToString();
                        }
                      }
                      else
                      {
                        _value = _date.ToString();
                      }
                    }
                  }
                }
                break;

              default:

                // Any other group records the field's ToString. A numeric field holding 0 becomes
                // "0", which is non-empty, so it is still written as a row.
                var _field2 = CardData.PlayerTracking.GetType().GetField(_am_config.ParamaterName);
                var _obj2 = _field2 != null ? _field2.GetValue(CardData.PlayerTracking) : null;

                if (_obj2 != null)
                {
                  _value = _obj2.ToString();
                }

                break;
            }

            // Only non-empty values become rows. A new account therefore logs just the fields that
            // were filled in.
            if (!string.IsNullOrEmpty(_value))
            {
              // Document rows use MovementType.PlayerProfile and carry the configured create type
              // in the last argument. Other rows cast MovementTypeCreate itself to MovementType
              // and pass a null type. All four amounts are 0 at creation.
              if (!AccountMovementsTable.Add(OperationId, AccountId, _type.HasValue ? MovementType.PlayerProfile : (MovementType)_am_config.MovementTypeCreate, 0, 0, 0, 0, null,
                string.IsNullOrEmpty(_value) ? null : _value, _type))
              {
                // Returning here skips the header and Save, so none of this account's creation
                // rows reach the database.
                Log.Error("CardData.DB_CreateCard.AccountMovement.Add. Card not created. Please, check if the data returned by the Stored Procedure 'SP_AccountMovementsProperties' is correct. " +
                  "Parameter: " + _am_config.ParamaterName + ". " +
                  "AccountId: " + CardData.AccountId);
                return;
              }
              _inserted++;
            }
          }
          catch (Exception _ex)
          {
            // A bad entry stops the remaining entries too, not just the current one, and nothing
            // is saved.
            Log.Error("CardData.DB_CreateCard. Error while comparing data. Please, check if the data returned by the Stored Procedure 'SP_AccountMovementsProperties' is correct. " +
              "Parameter: " + _am_config.ParamaterName + ". " +
              "AccountId: " + CardData.AccountId + ". Exception: " + _ex.Message);
            return;
          }
        }

        // ACC: Header of list of account creation update data.
        if (!AccountMovementsTable.Add(OperationId, AccountId, MovementType.PlayerProfile, 0, 0, 0, 0, null, null))
        {
          Log.Error("CardData.DB_CreateCard.AccountMovement.Add. Error while adding header row. Card not created. AccountId: " + CardData.AccountId);
          return;
        }
        // Because the header increments the counter, Save is reached whenever the header was
        // added.
        _inserted++;

        if ((_inserted > 0) && !AccountMovementsTable.Save(SqlTrx))
        {
          // A failed save is only logged. The method returns void, so the caller cannot tell it
          // failed.
          Log.Error("CardData.DB_CreateCard.AccountMovement.Save. Card not created. " + "AccountId: " + CardData.AccountId);
        }

      }
      catch (Exception _ex)
      {
        // Catches errors outside the per-entry loop, such as a failure while fetching the
        // configuration.
        Log.Error("CardData.DB_CreateCard - Other error, see details. Card not updated. AccountId: " + CardData.AccountId + ". Exception: " + _ex.Message);
      }

    }// RegisterCreateAccountMovement



    /// <summary>
    /// Compares the previous and submitted account state entry by entry and adds a row for each
    /// entry whose old and new strings differ. It then adds a header and saves, but only if at
    /// least one row was added.
    /// </summary>
    private static void RegisterUpdateAccountMovements(CardData OldAccount, CardData Account, long OperationId, AccountMovementsTable AccountMovementsTable, Dictionary<int, string> Documents, Image OldPhoto, Image NewPhoto, Dictionary<string, string> LoadedValues,
      Dictionary<string, string> SubmittedValues, List<DocumentScanning> LoadedScannedDocuments, List<DocumentScanning> SubmittedScannedDocuments, Currency CurrentBalance, bool IsReception, SqlTransaction Trx)
    {

      try
      {
        // A null configuration ends the method without recording anything.
        var _am_config_result = _accountMovementsController.AccountMovementsBusinessLogic.GetAccountMovementConfiguration(true, Trx).DataOut;
        if (_am_config_result == null)
        {
          return;
        }

        // The comparison runs only when OldAccount has a positive id. Otherwise the method does
        // nothing, since no stored profile exists to compare against.
        if (OldAccount.AccountId > 0)
        {
          // The stored documents are fetched by the new Account's id and give the old values for
          // the Documents group. A failed lookup logs and ends the method before any row is added.
          var _existingDocumentsResponse = _customerAccountsController.CustomerAccountsBusinessLogic.
            GetExistingAccountDocuments(Account.AccountId, IsReception, Trx);

          if (!_existingDocumentsResponse.Success)
          {
            Log.Error("CardData.DB_UpdateDataCard. " + "Unable to get existing documents from table 'CUSTOMER_RECORD_DETAILS'. " + "AccountId: " + Account.AccountId);
            return;
          }

          IList<ExistingAccountDocumentsDto> _currentDocumentos = _existingDocumentsResponse.DataOut;

          // The number of rows added. It decides whether the header and Save happen.
          int _changes_counter = 0;

          foreach (var _am_config in _am_config_result)
          {
            string _old_value = string.Empty;
            string _new_value = string.Empty;
            int? _type = null;
            try
            {
              switch (_am_config.GroupDescription)
              {
                // The old value is the first stored document whose CurdType matches the configured
                // document id. The new value comes from Documents, which must be non-null here, or
                // the inner catch ends the method.
                case "Documents":
                  var _type_doc = _am_config.DocumentId.Value;
                  var _existsCurdId = false;
                  var _curdValue = "";

                  foreach (var _curd in _currentDocumentos)
                  {
                    if (_curd.CurdType == _type_doc)
                    {
                      _existsCurdId = true;
                      _curdValue = _curd.CurdData;
                      break;
                    }
                  }

                  _old_value = _existsCurdId ? _curdValue : string.Empty;
                  // _curdValue is reused as the out target. TryGetValue resets it, so the stored
                  // value cannot leak into the new value.
                  _existsCurdId = Documents.TryGetValue(_type_doc, out _curdValue);
                  _new_value = _existsCurdId ? _curdValue : string.Empty;
                  // The update type is set even when the values match. It only takes effect if a
                  // row is written.
                  _type = _am_config.MovementTypeUpdate;

                  break;

                case "Combo":
                  // A missing key on either side yields null. Both dictionaries must be non-null
                  // for this group.
                  _ = LoadedValues.TryGetValue(_am_config.ParamaterName, out var _combo_q);
                  _old_value = _combo_q;
                  _ = SubmittedValues.TryGetValue(_am_config.ParamaterName, out var _combo_n);
                  _new_value = _combo_n;
                  break;

                case "Photo":
                  // Only the new value is set, so the row reads as a change from nothing to the
                  // localized text. An added photo and a removed photo both produce the same
                  // "uploaded" text.
                  if ((OldPhoto == null && NewPhoto != null) || (OldPhoto != null && NewPhoto == null))
                  {
                    _new_value = Resource.String("STR_ACCOUNT_MOVEMENTS_PHOTO_UPLOADED");
                  }
                  else if (OldPhoto != null && NewPhoto != null)
                  {
                    // ImageConverter turns each image into a byte array, and the two arrays are
                    // compared byte by byte. Identical encodings produce no row.
                    var _converter = new ImageConverter();
                    if (!ByteArraysAreEqual((byte[])_converter.ConvertTo(OldPhoto, typeof(byte[])), (byte[])_converter.ConvertTo(NewPhoto, typeof(byte[]))))
                    {
                      _new_value = Resource.String("STR_ACCOUNT_MOVEMENTS_PHOTO_UPLOADED");
                    }
                  }

                  break;

                case "ScannedDocs":

                  bool _compareImagesInDifferentMethod = true;
                  List<string> _changes = new List<string>();
                  // Both sides start with an empty image. A document type absent from a list
                  // therefore compares as "no document" instead of null.
                  DocumentScanning _oldScannedDocuments = new DocumentScanning
                  {
                    Image = new byte[] { }
                  };
                  DocumentScanning _newScannedDocuments = new DocumentScanning
                  {
                    Image = new byte[] { }
                  };

                  if (LoadedScannedDocuments != null)
                  {
                    var _firstScannedDocument = LoadedScannedDocuments.Find(x => x.DocumentTypeId == _am_config.DocumentId.Value);
                    if (_firstScannedDocument != null)
                    {
                      // A null image is replaced by an empty array, so the Length checks below
                      // cannot throw.
                      _oldScannedDocuments.Image = _firstScannedDocument.Image ?? new byte[] { };
                      _oldScannedDocuments.IssueDate = _firstScannedDocument.IssueDate;
                      _oldScannedDocuments.StateId = _firstScannedDocument.StateId;
                      _oldScannedDocuments.CountryId = _firstScannedDocument.CountryId;
                      _oldScannedDocuments.ExpirationDate = _firstScannedDocument.ExpirationDate;
                      _oldScannedDocuments.VerifiedDate = _firstScannedDocument.VerifiedDate;
                    }
                  }
                  if (SubmittedScannedDocuments != null)
                  {
                    var _secondScannedDocument = SubmittedScannedDocuments.Find(x => x.DocumentTypeId == _am_config.DocumentId.Value);
                    if (_secondScannedDocument != null)
                    {
                      _newScannedDocuments.Image = _secondScannedDocument.Image ?? new byte[] { };
                      _newScannedDocuments.IssueDate = _secondScannedDocument.IssueDate;
                      _newScannedDocuments.StateId = _secondScannedDocument.StateId;
                      _newScannedDocuments.CountryId = _secondScannedDocument.CountryId;
                      _newScannedDocuments.ExpirationDate = _secondScannedDocument.ExpirationDate;
                      _newScannedDocuments.VerifiedDate = _secondScannedDocument.VerifiedDate;
                    }
                  }

                  // An image appearing on one side only is reported as new or deleted, and the
                  // field-by-field comparison is skipped. Example: a stored image and no submitted
                  // image gives the "deleted" text alone.
                  if (_oldScannedDocuments.Image.Length == 0 && _newScannedDocuments.Image.Length != 0)
                  {
                    _compareImagesInDifferentMethod = false;
                    _new_value = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_NEW");
                  }
                  else if (_oldScannedDocuments.Image.Length != 0 && _newScannedDocuments.Image.Length == 0)
                  {
                    _compareImagesInDifferentMethod = false;
                    _new_value = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_DELETED");
                  }
                  else if (!ByteArraysAreEqual(_oldScannedDocuments.Image, _newScannedDocuments.Image))
                  {
                    _changes.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_SCANNED_IMAGE"));
                  }

                  // Besides the image, only country, state, issue date and verified date are
                  // compared. ExpirationDate is copied but not checked here.
                  if (_compareImagesInDifferentMethod)
                  {
                    if (_oldScannedDocuments.CountryId != _newScannedDocuments.CountryId)
                    {
                      _changes.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_COUNTRY"));
                    }

                    if (_oldScannedDocuments.StateId != _newScannedDocuments.StateId)
                    {
                      _changes.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_STATE"));
                    }

                    if (_oldScannedDocuments.IssueDate != _newScannedDocuments.IssueDate)
                    {
                      _changes.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_ISSUE_DATE"));
                    }

                    if (_oldScannedDocuments.VerifiedDate != _newScannedDocuments.VerifiedDate)
                    {
                      _changes.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_VERIFIED_DATE"));
                    }

                    if (_changes.Count > 0)
                    {
                      // Example: same image bytes, with a changed country and issue date, gives
                      // the updated text followed by the country and issue-date texts, joined by
                      // ", ".
                      _new_value = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED") + " " + string.Join(", ", _changes.ToArray());
                    }
                  }

                  break;

                case "Date":
                  // An unset, unparsable or MinValue old date becomes null, so an empty date on
                  // both sides yields null versus null and no row.
                  var _field1 = OldAccount.PlayerTracking.GetType().GetField(_am_config.ParamaterName);
                  var _obj1 = _field1 != null ? _field1.GetValue(OldAccount.PlayerTracking) : null;
                  if (_obj1 != null)
                  {
                    DateTime _date1;
                    if (DateTime.TryParse(OldAccount.PlayerTracking.GetType().GetField(_am_config.ParamaterName)?.GetValue(OldAccount.PlayerTracking)?.ToString(), out _date1))
                    {
                      if (_date1 == DateTime.MinValue)
                      {
                        _old_value = null;
                      }
                      else
                      {
                        _old_value = _date1.ToString();
                      }
                    }
                    else
                    {
                      _old_value = null;
                    }
                  }
                  else
                  {
                    _old_value = null;
                  }

                  // The field is looked up again for each read. The break on MinValue leaves the
                  // switch with _new_value null, the same result as the else branches.
                  if (Account.PlayerTracking.GetType().GetField(_am_config.ParamaterName)?.GetValue(Account.PlayerTracking) != null)
                  {
                    DateTime _date3;
                    if (DateTime.TryParse(Account.PlayerTracking.GetType().GetField(_am_config.ParamaterName)?.GetValue(Account.PlayerTracking)?.ToString(), out _date3))
                    {
                      if (_date3 == DateTime.MinValue)
                      {
                        _new_value = null;
                        break;
                      }
                      _new_value = _date3.ToString();
                    }
                    else
                    {
                      _new_value = null;
                    }
                  }
                  else
                  {
                    _new_value = null;
                  }

                  break;

                default:
                  // Other groups compare the ToString form of the same public field on both
                  // PlayerTracking objects. A missing field leaves the value as an empty string.
                  var _field = OldAccount.PlayerTracking.GetType().GetField(_am_config.ParamaterName);
                  var _obj = _field != null ? _field.GetValue(OldAccount.PlayerTracking) : null;
                  var _obj2 = Account.PlayerTracking.GetType().GetField(_am_config.ParamaterName)?.GetValue(Account.PlayerTracking);
                  if (_obj != null)
                  {
                    _old_value = _obj.ToString();
                  }

                  if (_obj2 != null)
                  {
                    _new_value = _obj2.ToString();
                  }

                  break;
              }
              // This is an ordinal string comparison, and null and "" are unequal. Example: a
              // combo key missing on the old side (null) and empty on the new side ("") counts as
              // a change, and both are then stored as null.
              if (_old_value != _new_value)
              {
                // Type selection mirrors the create path, using PlayerProfileUpdate and
                // MovementTypeUpdate. The balance is passed as both the initial and final amount,
                // with 0 for the other two, so the row changes no balance.
                if (!AccountMovementsTable.Add(OperationId, Account.AccountId, _type.HasValue ? MovementType.PlayerProfileUpdate : (MovementType)_am_config.MovementTypeUpdate, (decimal)CurrentBalance, 0, 0, (decimal)CurrentBalance,
                  string.IsNullOrEmpty(_old_value) ? null : _old_value, string.IsNullOrEmpty(_new_value) ? null : _new_value, _type))
                {
                  Log.Error("CardData.DB_UpdateDataCard.AccountMovement.Add. Card not updated. " +
                    "Parameter: " + _am_config.ParamaterName + ". " +
                    "AccountId: " + Account.AccountId);
                  // An Add failure stops the loop and skips the header and Save, leaving rows
                  // already added unsaved.
                  return;
                }
                _changes_counter++;
              }
            }
            catch (Exception _ex)
            {
              // Any comparison error ends the method, including reflection or missing-key failures
              // on a single entry.
              Log.Error("CardData.DB_UpdateDataCard. Error while comparing data. Please, check if the data returned by the Stored Procedure 'SP_AccountMovementsProperties' is correct. " +
                "Parameter: " + _am_config.ParamaterName + ". " +
                "AccountId: " + Account.AccountId + ". Exception: " + _ex.Message);
              return;
            }
          }

          // With no differences, no header is added and nothing is saved.
          if (_changes_counter > 0)
          {
            // ACC: Header of list of account creation update data.
            if (!AccountMovementsTable.Add(OperationId, Account.AccountId, MovementType.PlayerProfileUpdate, 0, 0, 0, 0, null, null))
            {
              Log.Error("CardData.DB_UpdateDataCard.AccountMovement.Add. Error while adding header row. Card not created. AccountId: " + Account.AccountId);
              return;
            }

            // The save uses the caller's transaction. Committing or rolling it back is left to the
            // caller.
            if (!AccountMovementsTable.Save(Trx))
            {
              Log.Error("CardData.DB_UpdateDataCard.AccountMovement.Save. " + "Card not updated. Please, check if the data returned by the Stored Procedure 'SP_AccountMovementsProperties' is correct. " + "AccountId: " + Account.AccountId);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("CardData.DB_UpdateDataCard - Other error, see details. Card not updated. AccountId: " + Account.AccountId + ". Exception: " + _ex.Message);
      }

    }// RegisterUpdateAccountMovements

    /// <summary>
    /// Two arrays are equal when their lengths match and each byte at the same index matches. Two
    /// empty arrays are equal. A null argument throws when Length is read.
    /// </summary>
    private static bool ByteArraysAreEqual(byte[] array1, byte[] array2)
    {
      if (array1.Length != array2.Length)
      {
        return false;
      }
      else
      {
        for (int _index = 0; _index < array1.Length; _index++)
        {
          if (array1[_index] != array2[_index])
          {
            return false;
          }
        }
        return true;
      }
    } // ByteArraysAreEqual

    /// <summary>
    /// Maps null to DBNull.Value, which ADO.NET parameters need to send SQL NULL. Any other value
    /// is returned unchanged.
    /// </summary>
    private static Object IfNullDBNull(Object o)
    {
      if (o == null)
      {

        return DBNull.Value;
      }

      return o;
    } // IfNullDBNull

    private static Object IfEmptyStringDBNull(string o)
    {
      // Only the exact empty string maps to DBNull.Value. A null string is returned as null.
      if (o == "")
      {

        return DBNull.Value;
      }

      return o;
    } // IfEmptyStringDBNull



    #endregion

    #region Public functions

    /// <summary>
    /// Get the validation value to Holder's Address
    /// </summary>
    ///<param name="AddressOriginal">Original address</param>
    ///<param name="AddressModified">Modified address</param>
    ///<param name="ValidationSkipped">Validation optional skipped</param>
    ///<param name="ValidationOriginal">Original validation</param>
    /// <returns>ACCOUNT_HOLDER_ADDRESS_VALIDATION</returns>
    public static ADDRESS_VALIDATION GetHolderAddressValidationValue(Zip.Address AddressOriginal, Zip.Address AddressModified, Boolean ValidationSkipped, ADDRESS_VALIDATION ValidationOriginal, Int32 AddressCountry)
    {
      // Countries without default validation are always optional. Otherwise: an originally manual
      // address becomes optional if the check was skipped, or automatic if not. An unchanged
      // address keeps its original value when skipped. A changed address becomes optional when
      // skipped, else automatic. Example: original AUTOMATIC, address unchanged, validation
      // skipped, returns AUTOMATIC.
      if (!Zip.ValidationCountryDefault(AddressCountry))
      {
        return ADDRESS_VALIDATION.VALIDATION_OPTIONAL;
      }
      if (ValidationOriginal == ADDRESS_VALIDATION.VALIDATION_MANUAL)
      {
        return ValidationSkipped ? ADDRESS_VALIDATION.VALIDATION_OPTIONAL : ADDRESS_VALIDATION.VALIDATION_AUTOMATIC;
      }

      // Uses the Equals of Zip.Address, so AddressOriginal must not be null.
      if (AddressOriginal.Equals(AddressModified))
      {
        return ValidationSkipped ? ValidationOriginal : ADDRESS_VALIDATION.VALIDATION_AUTOMATIC;
      }

      return ValidationSkipped ? ADDRESS_VALIDATION.VALIDATION_OPTIONAL : ADDRESS_VALIDATION.VALIDATION_AUTOMATIC;
    }


    /// <summary>
    /// Get the string to show in the list of card data
    /// </summary>
    ///<param name="AddressValidation">ACCOUNT_HOLDER_VALIDATION enum</param>
    /// <returns>String Accord with the matching.</returns>
    public static string GetHolderAddressValidationString(ADDRESS_VALIDATION AddressValidation)
    {
      // Any value not listed falls through to the manual-entry text, the same text as
      // VALIDATION_MANUAL.
      switch (AddressValidation)
      {
        case ADDRESS_VALIDATION.VALIDATION_MANUAL:
          return Resource.String("STR_FRM_ACCOUNT_USER_EDIT_MANUAL_ENTRY");
        case ADDRESS_VALIDATION.VALIDATION_AUTOMATIC:
          return Resource.String("STR_FRM_ACCOUNT_USER_EDIT_MANUAL_ENTRY_VALIDATION");
        case ADDRESS_VALIDATION.VALIDATION_OPTIONAL:
          return Resource.String("STR_FRM_ACCOUNT_USER_EDIT_MANUAL_ENTRY_NON_VALIDATION");
      }
      return Resource.String("STR_FRM_ACCOUNT_USER_EDIT_MANUAL_ENTRY");

    }


    /// <summary>
    /// Fill the document fields of a card with the appropiate mapping
    /// </summary>
    ///<param name="PlayerTrackingData">Player tracking data</param>
    public static void FillHolderDocumentFields(PlayerTrackingData PlayerTrackingData)
    {

      // Tracks whether the primary HolderId slot has been filled during this pass. A NIE or driver
      // license fills it only if nothing filled it earlier.
      Boolean mappingCompleted = false;

      // Ids are keyed by type, so when two slots share a type, the earlier slot wins and the later
      // one is dropped. Empty ids are left out.
      var docs = new Dictionary<ACCOUNT_HOLDER_ID_TYPE, string>();
      if (!String.IsNullOrEmpty(PlayerTrackingData.HolderId)) docs.Add(PlayerTrackingData.HolderIdType, PlayerTrackingData.HolderId);
      if (!String.IsNullOrEmpty(PlayerTrackingData.HolderId1) && !docs.ContainsKey(PlayerTrackingData.HolderId1Type)) docs.Add(PlayerTrackingData.HolderId1Type, PlayerTrackingData.HolderId1);
      if (!String.IsNullOrEmpty(PlayerTrackingData.HolderId2) && !docs.ContainsKey(PlayerTrackingData.HolderId2Type)) docs.Add(PlayerTrackingData.HolderId2Type, PlayerTrackingData.HolderId2);

      // Entries are processed in the dictionary's enumeration order. A later entry of another type
      // overwrites the primary slot even after a NIE or driver license filled it.
      foreach (var doc in docs)
      {
        switch (doc.Key)
        {
          case ACCOUNT_HOLDER_ID_TYPE.NIE:
          case ACCOUNT_HOLDER_ID_TYPE.DRIVER_LICENSE:

            if (!mappingCompleted)
            {
              PlayerTrackingData.HolderId = doc.Value;
              PlayerTrackingData.HolderIdType = doc.Key;
              mappingCompleted = true;
            }


            // A NIE is also copied into slot 1 and a driver license into slot 2. Example: HolderId
            // is a driver license "A" and HolderId1 is of some other type "B". Then HolderId2
            // becomes "A", the primary slot ends as "B", and slot 1 keeps "B" with its type.
            if (doc.Key == ACCOUNT_HOLDER_ID_TYPE.NIE)
            {
              PlayerTrackingData.HolderId1 = doc.Value;
              PlayerTrackingData.HolderId1Type = doc.Key;

            }
            else if (doc.Key == ACCOUNT_HOLDER_ID_TYPE.DRIVER_LICENSE)
            {
              PlayerTrackingData.HolderId2 = doc.Value;
              PlayerTrackingData.HolderId2Type = doc.Key;

            }

            break;
          default:
            PlayerTrackingData.HolderId = doc.Value;
            PlayerTrackingData.HolderIdType = doc.Key;
            mappingCompleted = true;
            break;

        }
      }
    }
    #endregion

    #region DataBase Functions

    public static Boolean DB_GetAccountCardDataLight(Int64 accountId, CardData cardInfo, out Boolean accountExists)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Opens its own DB_TRX and delegates to the overload that takes a SqlTransaction. The
        // using block disposes the transaction when the call returns. accountExists is whatever
        // the overload reports.
        return DB_GetAccountCardDataLight(accountId
                                        , cardInfo
                                        , _db_trx.SqlTransaction
                                        , out accountExists);
      }
    } // DB_GetAccountCardDataLight
    #endregion // DataBase Functions
  }
}
