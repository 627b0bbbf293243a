/*
 * Builds a printed voucher for a bucket change from a BucketVoucher. The constructor loads the
 * voucher template, adds general data, and then adds the labels and values. Each label is taken
 * from the resource strings with a colon appended. Each value is added as the BucketVoucher gives
 * it. Account info and details are added as multi-line strings.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;

  /// <summary>
  /// Voucher showing a bucket's initial, increment and final values with account info and details.
  /// </summary>
  public class VoucherBucketChange : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Delegates to the full constructor with operation id 0.
    /// </summary>
    public VoucherBucketChange(BucketVoucher BucketVoucher, 
                               PrintMode Mode, 
                               SqlTransaction SQLTransaction) : this(0, BucketVoucher, Mode, SQLTransaction)
    {
    }

    public VoucherBucketChange(Int64 OperationId,
                               BucketVoucher BucketVoucher, 
                               PrintMode Mode, 
                               SqlTransaction SQLTransaction) : base(OperationId, Mode, SQLTransaction)
    {
      // The template is loaded before any general data or strings are added to the voucher.
      this.LoadVoucher("VoucherBucketChange");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(BucketVoucher);
    }

    private void LoadVoucherResources(BucketVoucher BucketVoucherInstance)
    {
      String _id;
      String _text;

      _id = "STR_VOUCHER_BUCKET_CHANGE_TITLE";
      // Title is the localized title followed by the bucket name.
      _text = Resource.String(_id) + " " + BucketVoucherInstance.BucketName;
      base.AddString(_id, _text);

      base.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", BucketVoucherInstance.AccountInfo);

      // The initial, increment and final labels reuse the bank resource strings rather than
      // bucket-specific ones.
      _id = "STR_BUCKET_INITIAL";
      _text = Resource.String("STR_UC_BANK_INITIAL") + ":";
      base.AddString(_id, _text);

      _id = "STR_BUCKET_INCREMENT";
      _text = Resource.String("STR_UC_BANK_INCREMENT") + ":";
      base.AddString(_id, _text);

      _id = "STR_BUCKET_FINAL";
      _text = Resource.String("STR_UC_BANK_FINAL") + ":";
      base.AddString(_id, _text);

      // The details label reuses the player track comments resource.
      _id = "STR_BUCKET_DETAILS";
      _text = Resource.String("STR_UC_PLAYER_TRACK_COMMENTS") + ":";
      base.AddString(_id, _text);

      base.AddString("VOUCHER_BUCKET_INITIAL", BucketVoucherInstance.Initial);
      base.AddString("VOUCHER_BUCKET_INCREMENT", BucketVoucherInstance.Increment);
      // Details are added before the final value.
      base.AddMultipleLineString("VOUCHER_BUCKET_DETAILS", BucketVoucherInstance.Details);
      base.AddString("VOUCHER_BUCKET_FINAL", BucketVoucherInstance.Final);
    } // LoadVoucherResources

    

  } // VoucherBucketChange
}
