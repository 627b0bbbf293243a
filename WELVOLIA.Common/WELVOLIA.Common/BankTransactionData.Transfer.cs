// BankTransactionData (part): the bank transfer details an account's bank transaction stores
// (@pBankTransferConcept, @pBankTransferPayer, @pBankTransferReference, @pBankTransferValueDate).
using System;

namespace WELVOLIA.Common
{
  public partial class BankTransactionData
  {
    public String BankTransferConcept { get; set; }

    public String BankTransferPayer { get; set; }

    public String BankTransferReference { get; set; }

    // DateTime.MinValue (the default) stores no value date.
    public DateTime BankTransferValueDate { get; set; }

  } // BankTransactionData
}
