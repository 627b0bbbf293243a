/*
 * Holds the customer-card price levels of the loyalty program and saves them. The constructor
 * reads the maximum and defined level counts from the loyalty program's general parameters and
 * builds one level object per index. SaveCustomerCardData asks each level up to a given id to save
 * itself. Cloning copies the levels one by one into a freshly constructed instance.
 */
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using static WELVOLIA.Common.Points;
using Bralavia.LoyaltyProgram.Application.Constants.BralaviaGeneralParamsContants;
using WELVOLIA.Common.CustomerCardPrice;
using Bralavia.Logger;

namespace WELVOLIA.Common.CustomerCardPrice
{
    public class CustomerCardPrice : ICustomerCardPrice, IDisposable
    {
        public List<ICustomerCardPriceLevel> CustomerCardLevels { get; set; }

        public int MaxLevels { get; set; }

        public int DefinedLevels { get; set; }

        public CustomerCardPrice()
        {
            ILoyaltyProgramLevelsController _loyalty_program_controller = new LoyaltyProgramLevelsController(Log.GetLogger());
            GetBralaviaGeneralParamsDto _general_params = _loyalty_program_controller.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
            MaxLevels = _general_params.MaxLevels;
            DefinedLevels = _general_params.DefinedLevels;
            CustomerCardLevels = new List<ICustomerCardPriceLevel>();

            // The bound is inclusive, so indices run from 0 through MaxLevels: a MaxLevels of 4
            // yields five levels.
            for (short _i = 0; _i <= MaxLevels; _i++)
            {
                CustomerCardLevels.Add(new CustomerCardPriceLevel((int)_i));
            }
        }

        public bool SaveCustomerCardData(Int32 DefinedLevelsParam)
        {
            List<String[]> _general_params = new List<String[]>();

            try
            {
                bool _saved = true;
                // After one level fails to save, _saved stays false and later levels are skipped
                // rather than attempted. The result is therefore true only if every level with Id
                // up to DefinedLevelsParam saved, and levels above that id are never saved.
                this.CustomerCardLevels.ForEach(_customer_card_info =>
                {
                    if (_saved && _customer_card_info.Id <= DefinedLevelsParam)
                    {
                        _saved = _customer_card_info.SaveCustomerCardDataLevel(_customer_card_info);
                    }
                });
               
                return _saved;
            }
            catch (Exception ex)
            {
                // Any exception, whether from a level save or elsewhere, is logged and reported as
                // false.
                Log.Exception(ex);
                return false;
            }
        }

        public ICustomerCardPrice Clone()
        {
            return CloneInternal();
        }
              
        internal CustomerCardPrice CloneInternal()
        {
            // The new instance runs the full constructor, reloading the general parameters and
            // building default levels that are then replaced by clones of this instance's levels.
            // MaxLevels and DefinedLevels come from that reload, not from this instance.
            CustomerCardPrice _clone = new CustomerCardPrice();

            _clone.CustomerCardLevels = new List<ICustomerCardPriceLevel>();

            foreach (var _item in CustomerCardLevels)
            {
                _clone.CustomerCardLevels.Add(_item.Clone());
            }

            return _clone;
        }

        #region IDisposable Support
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                CustomerCardLevels = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
