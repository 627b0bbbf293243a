// Accounts (general params): the group and subject of the parameter that lets an account be
// identified by a barcode (AllowAccountBarcode); the group is the "Account" one the other account
// parameters use, the subject the "BarcodeIdentification" one the reception asks for its own group.
using System;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    private const String GP_ACCOUNTS_GROUP = "Account";
    private const String GP_ACCOUNTS_BARCODE_IDENTIFICATION = "BarcodeIdentification";
  } // Accounts
}
