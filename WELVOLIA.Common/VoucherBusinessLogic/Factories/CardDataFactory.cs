/*
 * Builds the voucher library's card data from a local CardData by mapping it and then attaching
 * the state list for the configured country code. A failed state lookup is logged and the result
 * then carries no states.
 */
using System;
using System.Data;
using Bralavia.Logger;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class CardDataFactory
    {
        private readonly CardDataMapper _cardDataMapper;

        public CardDataFactory()
        {
            _cardDataMapper = new CardDataMapper();
        }

        public Bralavia.Vouchers.Application.CardData Create(CardData cardData)
        {
            DataTable states = null;
            bool isCountryHasStates = false;

            try
            {
                // GetStates fills states through the out parameter and its return value becomes
                // HasStates, so if it throws they stay null and false.
                isCountryHasStates = States.GetStates(out states, Resource.CountryISOCode2, false);
            }
            catch (Exception ex)
            {
                Bralavia.Logger.Log.Exception(ex);
            }

            Bralavia.Vouchers.Application.CardData vouchersCardData = _cardDataMapper.Map(cardData);
            vouchersCardData.HasStates = isCountryHasStates;
            vouchersCardData.States = states;

            return vouchersCardData;
        }
    }
}
