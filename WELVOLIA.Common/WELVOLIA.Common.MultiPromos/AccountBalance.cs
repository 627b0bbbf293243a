// AccountBalance: the credit of an account split in redeemable, promotional redeemable and
// promotional not redeemable parts (AC_RE_BALANCE, AC_PROMO_RE_BALANCE, AC_PROMO_NR_BALANCE),
// with the reserved amount, the bucket credits and the custody provision read with them.
using System;
using System.Data.SqlTypes;

namespace WELVOLIA.Common.MultiPromos
{
  public class AccountBalance : ICloneable
  {
    public Decimal Redeemable;
    public Decimal PromoRedeemable;
    public Decimal PromoNotRedeemable;
    public Decimal Reserved;
    public Boolean ModeReserved;
    public Decimal BucketNRCredit;
    public Decimal BucketRECredit;
    public Decimal CustodyProvision;
    public Decimal ChipsSalesRoundingAmount;
    public Boolean ChipsRoundingEnabled;

    public AccountBalance()
    {
    } // AccountBalance

    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable)
    {
      this.Redeemable = Redeemable;
      this.PromoRedeemable = PromoRedeemable;
      this.PromoNotRedeemable = PromoNotRedeemable;
    } // AccountBalance

    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable,
                          Decimal Reserved, Boolean ModeReserved, Decimal BucketNRCredit, Decimal BucketRECredit,
                          Decimal CustodyProvision, Decimal ChipsSalesRoundingAmount, Boolean ChipsRoundingEnabled)
      : this(Redeemable, PromoRedeemable, PromoNotRedeemable)
    {
      this.Reserved = Reserved;
      this.ModeReserved = ModeReserved;
      this.BucketNRCredit = BucketNRCredit;
      this.BucketRECredit = BucketRECredit;
      this.CustodyProvision = CustodyProvision;
      this.ChipsSalesRoundingAmount = ChipsSalesRoundingAmount;
      this.ChipsRoundingEnabled = ChipsRoundingEnabled;
    } // AccountBalance

    public AccountBalance(AccountBalance Balance)
    {
      if (Balance == null)
      {
        return;
      }
      Redeemable = Balance.Redeemable;
      PromoRedeemable = Balance.PromoRedeemable;
      PromoNotRedeemable = Balance.PromoNotRedeemable;
      Reserved = Balance.Reserved;
      ModeReserved = Balance.ModeReserved;
      BucketNRCredit = Balance.BucketNRCredit;
      BucketRECredit = Balance.BucketRECredit;
      CustodyProvision = Balance.CustodyProvision;
      ChipsSalesRoundingAmount = Balance.ChipsSalesRoundingAmount;
      ChipsRoundingEnabled = Balance.ChipsRoundingEnabled;
    } // AccountBalance

    // A new empty balance each time: callers change the one they get.
    public static AccountBalance Zero
    {
      get { return new AccountBalance(0, 0, 0); }
    } // Zero

    public Decimal TotalRedeemable
    {
      get { return Redeemable + PromoRedeemable; }
    } // TotalRedeemable

    public Decimal TotalNotRedeemable
    {
      get { return PromoNotRedeemable; }
    } // TotalNotRedeemable

    public Decimal TotalBalance
    {
      get { return TotalRedeemable + TotalNotRedeemable; }
    } // TotalBalance

    public SqlMoney SqlMoney
    {
      get { return new SqlMoney(TotalBalance); }
    } // SqlMoney

    public static AccountBalance Negate(AccountBalance Balance)
    {
      return new AccountBalance(-Balance.Redeemable, -Balance.PromoRedeemable, -Balance.PromoNotRedeemable);
    } // Negate

    public static AccountBalance operator +(AccountBalance A, AccountBalance B)
    {
      AccountBalance _sum;

      _sum = new AccountBalance(A);
      _sum.Redeemable += B.Redeemable;
      _sum.PromoRedeemable += B.PromoRedeemable;
      _sum.PromoNotRedeemable += B.PromoNotRedeemable;

      return _sum;
    } // operator +

    public static AccountBalance operator -(AccountBalance A, AccountBalance B)
    {
      AccountBalance _diff;

      _diff = new AccountBalance(A);
      _diff.Redeemable -= B.Redeemable;
      _diff.PromoRedeemable -= B.PromoRedeemable;
      _diff.PromoNotRedeemable -= B.PromoNotRedeemable;

      return _diff;
    } // operator -

    public static AccountBalance operator -(AccountBalance A)
    {
      return Negate(A);
    } // operator -

    public static Boolean operator ==(AccountBalance A, AccountBalance B)
    {
      if (ReferenceEquals(A, B))
      {
        return true;
      }
      if (ReferenceEquals(A, null) || ReferenceEquals(B, null))
      {
        return false;
      }

      return A.Redeemable == B.Redeemable && A.PromoRedeemable == B.PromoRedeemable && A.PromoNotRedeemable == B.PromoNotRedeemable;
    } // operator ==

    public static Boolean operator !=(AccountBalance A, AccountBalance B)
    {
      return !(A == B);
    } // operator !=

    public override Boolean Equals(Object Obj)
    {
      return this == (Obj as AccountBalance);
    } // Equals

    public override Int32 GetHashCode()
    {
      return Redeemable.GetHashCode() ^ PromoRedeemable.GetHashCode() ^ PromoNotRedeemable.GetHashCode();
    } // GetHashCode

    public Object Clone()
    {
      return new AccountBalance(this);
    } // Clone

    public override String ToString()
    {
      return String.Format("Re={0}, PromoRe={1}, PromoNr={2}", Redeemable, PromoRedeemable, PromoNotRedeemable);
    } // ToString
  } // AccountBalance
}
