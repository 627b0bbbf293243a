/*
 * Carries one party of the cashier split between SplitBusinessLogic, which fills it from the
 * "Cashier" params, and TypeSplitsDto, which copies it field by field to and from the cashier's
 * TYPE_SPLIT_ELEMENT.
 */
using System;

namespace Bralavia.Taxes.Application.BusinessLayer.Split.Dtos
{
  // One part of the split: its company, percentages, tax and voucher texts.
  public class TypeSplitElementDto
  {
    public String CompanyName { get; set; }
    public String Name { get; set; }
    /// <summary>
    /// These are percentages as read from the params: company A defaults to 100, and company B and
    /// the concept default to 0.
    /// </summary>
    public Decimal CashinPct { get; set; }
    public Decimal CancellationPct { get; set; }
    public Decimal DevolutionPct { get; set; }
    public Decimal ChipsSalePct { get; set; }
    public String TaxName { get; set; }
    public Decimal TaxPct { get; set; }
    public String Header { get; set; }
    public String Footer { get; set; }
    public String FooterCashin { get; set; }
    public String FooterDev { get; set; }
    public String FooterCancel { get; set; }
    public Boolean HideTotal { get; set; }
    public Boolean HideCurrencySymbol { get; set; }
    public Boolean TotalInLetters { get; set; }
    public String CashInVoucherTitle { get; set; }
    public String CashOutVoucherTitle { get; set; }
  } // TypeSplitElementDto
}
