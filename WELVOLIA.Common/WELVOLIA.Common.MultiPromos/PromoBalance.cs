// PromoBalance: an account balance together with the account's points and fun credits.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class PromoBalance
  {
    public AccountBalance Balance;
    public Decimal Points;
    public Decimal FunCredits;

    public PromoBalance()
    {
      // Zero builds a new AccountBalance on each call, so this balance is shared with no other
      // instance. Points and FunCredits start at 0.
      Balance = AccountBalance.Zero;
    } // PromoBalance

    public PromoBalance(AccountBalance Balance, Decimal Points)
    {
      // This copies through AccountBalance's copy constructor, so later changes to the caller's
      // object don't reach this one. A null Balance gives an all-zero copy, not null.
      this.Balance = new AccountBalance(Balance);
      this.Points = Points;
    } // PromoBalance

    public static PromoBalance Zero
    {
      get { return new PromoBalance(); }
    } // Zero

    public static PromoBalance operator +(PromoBalance A, PromoBalance B)
    {
      PromoBalance _sum;

      // AccountBalance + starts from a copy of A, so Reserved, the buckets and the custody
      // provision come from A alone. Only the three parts and Points are added; for example,
      // Points 10 and 4 give 14.
      _sum = new PromoBalance(A.Balance + B.Balance, A.Points + B.Points);
      _sum.FunCredits = A.FunCredits + B.FunCredits;

      return _sum;
    } // operator +

    public static PromoBalance operator -(PromoBalance A, PromoBalance B)
    {
      PromoBalance _difference;

      _difference = new PromoBalance(A.Balance - B.Balance, A.Points - B.Points);
      // The constructor takes no fun credits, so without this line the difference would keep 0.
      _difference.FunCredits = A.FunCredits - B.FunCredits;

      return _difference;
    } // operator -

    public override String ToString()
    {
      return String.Format("{0}, Points={1}, FunCredits={2}", Balance, Points, FunCredits);
    } // ToString
  } // PromoBalance
}
