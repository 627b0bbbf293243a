/*
 * Holds the values for a currency exchange voucher, copied once from a CurrencyExchangeResult
 * together with the account lines and the cashier movement. Several result fields land in
 * properties with other names: EquivalChange takes GrossAmount, TotalAmount takes NetAmount,
 * NRAmount takes NR2Amount, and Amount takes InAmount.
 */
namespace WELVOLIA.Common
{
  using System;
  using Bralavia.Enums;

  public class CurrencyExchangeVoucher
  {
    public CASHIER_MOVEMENT CashierMovement { get; set; }
    public decimal ChangeRate { get; set; }
    public decimal Amount { get; set; }
    public decimal NRAmount { get; set; }
    public decimal NetAmountDevolution { get; set; }
    public decimal EquivalChange { get; set; }
    public decimal Comission { get; set; }
    public decimal TotalAmount { get; set; }
    public String InIsoCode { get; set; }
    public String OutIsoCode { get; set; }
    public String[] AccountInfo { get; set; }

    /// <summary>
    /// The result argument is read field by field, so a null result throws NullReferenceException;
    /// the account array is stored as the same reference.
    /// </summary>
    public CurrencyExchangeVoucher(String[] AccountInfo, CASHIER_MOVEMENT CashierMovement, CurrencyExchangeResult CurrencyExchangeResult)
    {
      this.AccountInfo = AccountInfo;
      this.CashierMovement = CashierMovement; 
      this.ChangeRate = CurrencyExchangeResult.ChangeRate;
      this.Comission = CurrencyExchangeResult.Comission;
      this.Amount = CurrencyExchangeResult.InAmount;
      this.NetAmountDevolution = CurrencyExchangeResult.NetAmountDevolution;
      this.EquivalChange = CurrencyExchangeResult.GrossAmount;
      this.TotalAmount = CurrencyExchangeResult.NetAmount; ;
      this.NRAmount = CurrencyExchangeResult.NR2Amount;
      this.InIsoCode = CurrencyExchangeResult.InCurrencyCode;
      this.OutIsoCode = CurrencyExchangeResult.OutCurrencyCode;
            
    } // Constructor
  } // CurrencyExchangeVoucher
}
