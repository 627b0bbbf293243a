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
    public Decimal BucketNRCredit;
    public Decimal BucketRECredit;
    public Decimal CustodyProvision;
    private Boolean m_mode_reserved;
    public Decimal Operation_ChipsSalesRemainingAmount;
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

    // A recharge's balance with the custody provision of its cash-in tax (Accounts.DB_Recharge).
    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable, Decimal CustodyProvision)
      : this(Redeemable, PromoRedeemable, PromoNotRedeemable, 0, false, 0, 0, CustodyProvision, 0, false)
    {
    } // AccountBalance

    // The cancellable balance of an account (MultiPromos.Trx_UpdateAccountBalance): no buckets, no provision.
    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable,
                          Decimal Reserved, Boolean ModeReserved)
      : this(Redeemable, PromoRedeemable, PromoNotRedeemable, Reserved, ModeReserved, 0, 0, 0, 0, false)
    {
    } // AccountBalance

    // A balance rounded to the currency (MultiPromos.Trx_GetExchange): no chips sales amount.
    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable,
                          Decimal Reserved, Boolean ModeReserved, Decimal BucketNRCredit, Decimal BucketRECredit,
                          Decimal CustodyProvision)
      : this(Redeemable, PromoRedeemable, PromoNotRedeemable, Reserved, ModeReserved, BucketNRCredit, BucketRECredit, CustodyProvision, 0, false)
    {
    } // AccountBalance

    public AccountBalance(Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNotRedeemable,
                          Decimal Reserved, Boolean ModeReserved, Decimal BucketNRCredit, Decimal BucketRECredit,
                          Decimal CustodyProvision, Decimal Operation_ChipsSalesRemainingAmount, Boolean ChipsRoundingEnabled)
      : this(Redeemable, PromoRedeemable, PromoNotRedeemable)
    {
      this.Reserved = Reserved;
      m_mode_reserved = ModeReserved;
      this.BucketNRCredit = BucketNRCredit;
      this.BucketRECredit = BucketRECredit;
      this.CustodyProvision = CustodyProvision;
      this.Operation_ChipsSalesRemainingAmount = Operation_ChipsSalesRemainingAmount;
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
      m_mode_reserved = Balance.m_mode_reserved;
      ModeReservedChanged = Balance.ModeReservedChanged;
      BucketNRCredit = Balance.BucketNRCredit;
      BucketRECredit = Balance.BucketRECredit;
      CustodyProvision = Balance.CustodyProvision;
      Operation_ChipsSalesRemainingAmount = Balance.Operation_ChipsSalesRemainingAmount;
      ChipsRoundingEnabled = Balance.ChipsRoundingEnabled;
    } // AccountBalance

    // Set when a caller changes the reserved mode after the balance was read: only then does the
    // update write AC_MODE_RESERVED.
    public Boolean ModeReservedChanged { get; private set; }

    public Boolean ModeReserved
    {
      get { return m_mode_reserved; }
      set
      {
        m_mode_reserved = value;
        ModeReservedChanged = true;
      }
    } // ModeReserved

    // The reserved part of the redeemable credit (AC_RE_RESERVED), never more than the redeemable.
    public Decimal GetOnlyReserved
    {
      get { return Math.Max(0, Math.Min(Reserved, TotalRedeemable)); }
    } // GetOnlyReserved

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

    // The negated balance that also releases Reserved from AC_RE_RESERVED.
    public static AccountBalance Negate(AccountBalance Balance, Decimal Reserved)
    {
      AccountBalance _negated;

      _negated = Negate(Balance);
      _negated.Reserved = -Reserved;

      return _negated;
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
