/*
 * Carries one terminal draw result for its voucher: the account, the amounts bet and won, the
 * numbers played and drawn, winner flags and a list of further vouchers.
 */
using System.Collections;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for terminal draw: what its factory fills in and its voucher reads.
  public class VoucherTerminalDrawDto : VoucherInformation
  {
    public long AccountId { get; set; }
    public string[] AccountInfo { get; set; }
    public Currency AmountBet { get; set; }
    public Currency AmountWon { get; set; }
    public Bralavia.Vouchers.Application.CashdeskDrawResult CashDeskDrawResult { get; set; }
    public string CashierName { get; set; }
    public string Client { get; set; }
    public string ClientCard { get; set; }
    /// <summary>
    /// IsWinner and LoserVoucher are separate flags, and nothing here keeps them exclusive.
    /// </summary>
    public bool IsWinner { get; set; }
    public bool LoserVoucher { get; set; }
    public string NumbersDrawn { get; set; }
    public string NumbersPlayed { get; set; }
    public string Terminal { get; set; }
    /// <summary>
    /// An untyped ArrayList holds object items, so readers must cast each one, and a wrong type
    /// fails only at run time.
    /// </summary>
    public ArrayList VoucherList { get; set; }
  } // VoucherTerminalDrawDto
}
