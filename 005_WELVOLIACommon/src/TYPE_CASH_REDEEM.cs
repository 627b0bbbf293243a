/*
 * Gathers the amounts of one cash redemption: cancellations, prize, three taxes, rounding, service
 * charges and card deposit. Chained read-only properties derive the totals, and the struct holds
 * no logic beyond these sums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public struct TYPE_CASH_REDEEM
  {
    public Currency total_cash_in;

    public Currency cancellation;
    public Currency devolution;
    public Currency prize;

    public String tax1_name;
    public String tax2_name;
    public String tax3_name;
    public Currency tax1;
    public Currency tax2;
    public Currency tax3;
    public Percentage tax1_pct;
    public Percentage tax2_pct;
    public Percentage tax3_pct;

    public bool tax_return_enabled;   //ReturningOfferEnabled
    public Currency tax_return;       //Return

    public bool decimal_rounding_enabled;
    public Currency decimal_rounding;

    public Currency service_charge;
    public Currency service_charge_on_refund;
    public Currency service_charge_on_prize;

    public Boolean is_deposit;
    public Currency card_deposit;

    public Currency won_lock_to_cancel;   //Devolution after 10

    public MultiPromos.PromoBalance lost_balance;

    public DataTable lost_promotions;

    public Currency cancelled_promo_redeemable;

    public List<CancellableOperation> cancellable_operations;

    public Currency not_played_recharge;

    public Currency DevolutionCustody;

    public Currency TotalDevolution
    {
      get
      {
        return this.cancellation + this.devolution;
      }
    }

    public Percentage TotalTaxesPct
    {
      get
      {
        return tax1_pct + tax2_pct + tax3_pct;
      }
    }

    public Currency TotalTaxes
    {
      get
      {
        return tax1 + tax2 + tax3;
      }
    }

    public Currency TotalRedeemed
    {
      get
      {
        return TotalDevolution + prize;
      }
    }

    public Currency TotalRedeemAfterTaxes
    {
      get
      {
        // Example: cancellation 100, devolution 0, prize 50, taxes 10 in total, rounding 0.50,
        // service_charge 2 and DevolutionCustody 0 give 150 - 10 + 0.50 - 2 = 138.50. Only
        // service_charge is subtracted here; the on-refund and on-prize charges are not part of
        // this total.
        return TotalRedeemed - TotalTaxes + TotalRounding - ServiceCharge + DevolutionCustody;
      }
    }

    public Currency TotalPaid
    {
      get
      {
        // The card deposit is added only when is_deposit is set; otherwise card_deposit is ignored
        // even when it is non-zero.
        return TotalRedeemAfterTaxes + (is_deposit ? card_deposit : 0);
      }
    }

    public Boolean RoundingEnabled
    {
      get
      {
        // Reports only the two switches; TotalRounding adds the amounts whether or not either
        // switch is on.
        return (this.tax_return_enabled || this.decimal_rounding_enabled);
      }
    }

    public Currency TotalRounding
    {
      get { return tax_return + decimal_rounding; }
    }

    // Service-Charge
    public Currency ServiceCharge
    {
      get { return this.service_charge; }
    }
    public Currency ServiceChargeOnRefund
    {
      get { return this.service_charge_on_refund; }
    }
    public Currency ServiceChargeOnPrize
    {
      get { return this.service_charge_on_prize; }
    }
  }
}
