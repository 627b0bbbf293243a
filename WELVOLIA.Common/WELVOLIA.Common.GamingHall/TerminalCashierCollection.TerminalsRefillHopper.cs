// TerminalCashierCollection (gaming hall, part): the refill of the hoppers of terminals given as
// TerminalCollectRefill items (GamingHallRefillBussinessLogic.RefillHoppers), through the cashier.
using System;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.CommonA.GamingHall;

namespace WELVOLIA.Common.GamingHall
{
  public partial class TerminalCashierCollection
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Each terminal refilled with its DenominationsRefill as TerminalsRefillHopperThroughCashier refills
    //          the gaming hall's own items (one cashier operation, one voucher); TerminalsWithError holds the items
    //          not refilled.
    //
    // RETURNS: True: refilled (Result OK). False: none refilled; Result TERMINAL_AMONUT_NOT_POPULATE when a terminal
    //          had no amount to refill, GENERIC_ERROR otherwise.
    //
    public Boolean TerminalsRefillHopper(ref List<TerminalCollectRefill> TerminalsToRefill, out List<TerminalCollectRefill> TerminalsWithError, out VoucherTerminalsRefill Voucher, out GamingHallBusinessLogic.RefillResult Result)
    {
      List<GamingHallTerminalRefill> _refills;
      List<GamingHallTerminalRefill> _refills_with_error;
      GamingHallTerminalRefill _refill;
      Terminal.TerminalInfo _terminal_info;
      ProcessResult _process_result;
      Boolean _refilled;

      Voucher = null;
      TerminalsWithError = new List<TerminalCollectRefill>();
      Result = GamingHallBusinessLogic.RefillResult.GENERIC_ERROR;

      try
      {
        _refills = new List<GamingHallTerminalRefill>();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          foreach (TerminalCollectRefill _terminal in TerminalsToRefill)
          {
            if (!Terminal.Trx_GetTerminalInfo(_terminal.TerminalId, out _terminal_info, _db_trx.SqlTransaction))
            {
              Log.Error(String.Format("TerminalsRefillHopper: terminal {0} not found", _terminal.TerminalId));
              TerminalsWithError.Add(_terminal);

              continue;
            }

            _refill = new GamingHallTerminalRefill(_terminal.TerminalId);
            _refill.TerminalName = _terminal.TerminalName;
            _refill.ProviderName = _terminal.ProviderName;
            _refill.MoneyCollectionId = _terminal.MoneyCollectionId ?? 0;
            _refill.TerminalStatus = _terminal_info.Status;
            // The amount TerminalsRefillHopperThroughCashier refills and prints is DenominationsCollect
            _refill.DenominationsCollect = _terminal.DenominationsRefill;
            _refill.DenominationsRefill = _terminal.DenominationsRefill;
            _refills.Add(_refill);
          }
        }

        if (_refills.Count == 0)
        {
          return false;
        }

        _refilled = TerminalsRefillHopperThroughCashier(ref _refills, out _refills_with_error, out Voucher, out _process_result);

        foreach (TerminalCollectRefill _terminal in TerminalsToRefill)
        {
          if (_refills_with_error.Exists(_r => _r.TerminalId == _terminal.TerminalId) && !TerminalsWithError.Contains(_terminal))
          {
            TerminalsWithError.Add(_terminal);
          }
        }

        if (_refilled)
        {
          Result = GamingHallBusinessLogic.RefillResult.OK;

          return true;
        }

        if (_process_result == ProcessResult.AMOUNT_GREATER_THAT_MAXIMUM_ALLOWED)
        {
          Result = GamingHallBusinessLogic.RefillResult.TERMINAL_AMONUT_NOT_POPULATE;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // TerminalsRefillHopper
  } // TerminalCashierCollection
}
