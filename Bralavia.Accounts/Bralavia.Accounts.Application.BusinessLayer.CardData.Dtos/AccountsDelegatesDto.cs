// AccountsDelegatesDto: the legacy functions the card data business logic calls back.
using System;
using Bralavia.Domain.BusinessLayer.Dtos;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos
{
  /// <summary>
  /// Holds the callbacks and two strings the caller sets. Every member is a plain settable
  /// property, and nothing in the class checks that any is set before use.
  /// </summary>
  public class AccountsDelegatesDto
  {
    /// <summary>
    /// Takes the holder data of an account and returns a dictionary keyed by Int32.
    /// </summary>
    public System.Func<PlayerTrackingDataDto, Dictionary<Int32, String>> AccountData_GetAllHolderDocuments { get; set; }
    public String AccountFieldsGetName { get; set; }
    public String AccountFieldsGetSurname1 { get; set; }
    public System.Func<Int32, Int32> Accounts_ConvertOldBlockReason { get; set; }
    public System.Func<AccountBlockReason, Int32, Boolean> Accounts_ExistsBlockReasonInMask { get; set; }
    /// <summary>
    /// The last type argument is the result, so this takes a CardDataDto, a Boolean, a String and a
    /// transaction, and returns a Boolean.
    /// </summary>
    public System.Func<CardDataDto, Boolean, String, IDbTransaction, Boolean> BlockUnlockAccount { get; set; }
    public System.Func<List<Int64>, Boolean, String, IDbTransaction, Boolean> BlockUnlockAccounts { get; set; }
    /// <summary>
    /// Eight inputs in this order: Int32, String, String, Boolean, String, String, nullable
    /// DateTime, transaction. The result is a Boolean.
    /// </summary>
    public System.Func<Int32, String, String, Boolean, String, String, DateTime?, IDbTransaction, Boolean> BlockUnnlockAccount { get; set; }
    public System.Func<String, String> Countries_ISO3toISO2 { get; set; }
    public System.Func<Int32, String> IdentificationTypes_DocIdTypeString { get; set; }
    public System.Func<Int64, String> IdentificationTypes_GetIdentificationName { get; set; }
    public System.Func<Boolean, DataTable> IdentificationTypes_GetIdentificationTypes { get; set; }
    /// <summary>
    /// Takes an account id, a CardDataDto and a transaction, and returns the card data wrapped in a
    /// ResponseDto.
    /// </summary>
    public System.Func<Int64, CardDataDto, IDbTransaction, ResponseDto<CardDataDto>> CardData_DB_CardGetPersonalData { get; set; }
  } // AccountsDelegatesDto
}
