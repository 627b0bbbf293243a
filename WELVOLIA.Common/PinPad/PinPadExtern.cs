/*
 * Helpers for payments taken on an external pin pad. One saves the card recharge record under the
 * caller's SQL transaction, and one tells whether an exchange should go through the external pin
 * pad. The third swaps the Banorte pin pad DLL in the working directory for the version chosen by
 * PinPadType. All three report success as a Boolean and log failures rather than throwing.
 */
using System;
using System.Data.SqlClient;

using WELVOLIA.Common;
using WELVOLIA.Common.BankCard;
using System.IO;
using WELVOLIA.Common.TPV;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.PinPad
{
  public static class PinPadExtern
  {
    public static Boolean SaveTPVRechargePinPadExtern(CurrencyExchangeResult ExchangeResult, Int64 OperationId, SqlTransaction Trx)
    {
      Boolean _error = false; 

      // A save is attempted only with recharge data, a positive account id and a positive card
      // number ending; otherwise nothing is written and the method still returns true.
      if (ExchangeResult != null && ExchangeResult.TPVRechargeData != null && ExchangeResult.TPVRechargeData.AccountId > 0 && ExchangeResult.TPVRechargeData.CreditCardLastNumber > 0)
      {
        // Stamps the operation id onto the caller's recharge data before saving, so the caller's
        // object is changed too.
        ExchangeResult.TPVRechargeData.OperationId = OperationId;

        _error = !((new TPVRechargesPayment(ExchangeResult.TPVRechargeData)).Save(Trx));
      }

      if (_error)
      {
        Log.Error(String.Format("PinPadExtern.SaveTPVRechargePinPadExtern -> InAmount: {0}, OperationId: {1}, Transaction: {2}",
          ExchangeResult != null ? ExchangeResult.InAmount: 0,
          OperationId,
          Trx));
      }

      return !_error;
    } // SaveTPVRechargePinPadExtern

    public static Boolean checkIfIsPinPadRechargeExtern (CurrencyExchangeResult CurrencyExchangeResult)
    {
      Boolean _is_pin_pad;
      // All four conditions must hold; the two cashier checks run first, and the null check only
      // guards the InType read that follows it.
      _is_pin_pad = Cashier.IsPinPadExtern() && Cashier.ReadPinPadEnabled (0) && CurrencyExchangeResult != null && CurrencyExchangeResult.InType == CurrencyExchangeType.CARD;

      return _is_pin_pad;
    }//checkIfIsPinPadRechargeExtern

    public static Boolean ChangeBanorteDLL(PinPadType typePinPad)
    {
      String _current_path;
      String _current_file;
      String _file_destination;
      String _file_name;

      String _banorte_1421_name;
      String _banorte_2209_name;

      _current_path = "";
      _current_file = "";
      _file_destination = "";

      _file_name = "BanortePinPadSeguro.dll";

      _banorte_1421_name = "BanortePinPadSeguro1812.dll";
      _banorte_2209_name = "BanortePinPadSeguro2209.dll";
      try
      {
        _current_path = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
        _current_file = _current_path + _file_name;
        //Copiamos la versiones que no existan

        if (!File.Exists(_current_path + _banorte_1421_name))
        {
          // The first call keeps a copy of the current DLL under the 1812 name, and later calls
          // leave that copy alone. No such copy is made for the 2209 file, which must already
          // exist or File.Copy throws and the method returns false.
          File.Copy(_current_file, _current_path + _banorte_1421_name, true);
        }

        switch (typePinPad)
        {
          case PinPadType.BANORTE_1812:
            _file_destination = _current_path + _banorte_1421_name;
            break;
          case PinPadType.BANORTE_2209:
            _file_destination = _current_path + _banorte_2209_name;
            break;
        }
        
        // Pin pad types other than the two Banorte ones leave the destination empty, so nothing is
        // copied and the method returns true.
        if (!String.IsNullOrEmpty(_file_destination))
        {
          File.Copy(_file_destination, _current_file, true);
        }                    
      }
      catch(Exception _ex)
      {
        Log.Error("ChangeBanorteDLL: Cant copy DLL. New: " + _file_destination + ", Old: " + _current_file);
        Log.Exception(_ex);
        return false;
      }
      
      return true;
    }//ChangeBanorteDLL
  }
}
