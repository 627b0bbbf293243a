/*
 * Builds the Bralavia.Vouchers.Application card data from a card's player tracking record, copying
 * holder, address, contact, hotel and beneficiary fields and adding display texts. The
 * identification type name is read first, through a DB_TRX whose SqlTransaction is passed to the
 * lookup. The gender and marital status texts come from a card data controller held by the mapper.
 * The country, nationality, occupation and contact texts come from static CardData helpers, and
 * the holder summary comes from the card's VoucherAccountInfo.
 */
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CardDataMapper : MapperBase<CardData, Bralavia.Vouchers.Application.CardData>
  {
    /// <summary>
    /// Created together with the mapper and shared by all of its OnMap calls. Only its business
    /// logic's GenderString and MaritalStatusString are used.
    /// </summary>
    private readonly ICardDataController cardDataController = new CardDataController(Log.GetLogger());

    /// <summary>
    /// Reads cardData.PlayerTracking throughout, so the card must carry player tracking data. The
    /// identification lookup runs first, so a failure there stops the mapping before anything is
    /// built.
    /// </summary>
    protected override Bralavia.Vouchers.Application.CardData OnMap(CardData cardData)
    {
      IIdentificationTypesController identificationTypesController; 

      string identificationValue = string.Empty;
      // Unlike cardDataController, this controller is built anew on every call and serves only the
      // identification name lookup.
      identificationTypesController = new IdentificationTypesController(Log.GetLogger());

      // The cast on null selects the DB_TRX constructor that takes a string. The using block
      // disposes the DB_TRX as soon as the name is fetched.
      using (var dB_TRX = new DB_TRX((string)null))
      {
        // Looks up the name for HolderIdType within the DB_TRX's SqlTransaction. The result
        // becomes IdentificationName.
        identificationValue = identificationTypesController.IdentificationTypesBusinessLogic.GetIdentificationName(dB_TRX.SqlTransaction, cardData.PlayerTracking.HolderIdType);
      }

      // Most PlayerTracking members are copied unchanged, with these exceptions. Birth country and
      // nationality are cast to int for their texts, and both alternate address countries are cast
      // to long. PreferredMethod and HolderMaritalStatus are cast to Legacy enums before their
      // texts are built. HolderCreationDateText uses ToShortDateString, which follows the current
      // culture. HolderAddressCountryAltName reads HolderAddressCountryNameAlt. CardHolderInfo
      // calls VoucherAccountInfo with false, a null DrawTicketDto, false and -1, and the cast
      // selects its overload.
      return new Bralavia.Vouchers.Application.CardData
      {
        CountriesString = CardData.CountriesString((int) cardData.PlayerTracking.HolderBirthCountry),
        NationalitiesString = CardData.NationalitiesString((int) cardData.PlayerTracking.HolderNationality),
        OccupationsDescriptionString = CardData.OccupationsDescriptionString(cardData.PlayerTracking.HolderOccupationId),
        PlayerTracking = new PlayerTrackingData
        {
          BeneficiaryName1 = cardData.PlayerTracking.BeneficiaryName1,
          BeneficiaryName2 = cardData.PlayerTracking.BeneficiaryName2,
          BeneficiaryName3 = cardData.PlayerTracking.BeneficiaryName3,
          HolderAddress01 = cardData.PlayerTracking.HolderAddress01,
          HolderAddress02 = cardData.PlayerTracking.HolderAddress02,
          HolderAddress03 = cardData.PlayerTracking.HolderAddress03,
          HolderBirthCountry = cardData.PlayerTracking.HolderBirthCountry,
          HolderBirthDate = cardData.PlayerTracking.HolderBirthDate,
          HolderBirthDateText = cardData.PlayerTracking.HolderBirthDateText,
          HolderCity = cardData.PlayerTracking.HolderCity,
          HolderExtNumber = cardData.PlayerTracking.HolderExtNumber,
          HolderFedEntity = cardData.PlayerTracking.HolderFedEntity,
          HolderHasBeneficiary = cardData.PlayerTracking.HolderHasBeneficiary,
          HolderId = cardData.PlayerTracking.HolderId,
          HolderId1 = cardData.PlayerTracking.HolderId1,
          HolderId2 = cardData.PlayerTracking.HolderId2,
          HolderIdType = cardData.PlayerTracking.HolderIdType,
          HolderName1 = cardData.PlayerTracking.HolderName1,
          HolderName2 = cardData.PlayerTracking.HolderName2,
          HolderName3 = cardData.PlayerTracking.HolderName3,
          HolderName4 = cardData.PlayerTracking.HolderName4,
          HolderNationality = cardData.PlayerTracking.HolderNationality,
          HolderOccupationId = cardData.PlayerTracking.HolderOccupationId,
          HolderPhone01 = cardData.PlayerTracking.HolderPhone01,
          HolderPhone02 = cardData.PlayerTracking.HolderPhone02,
          HolderAddress01Alt = cardData.PlayerTracking.HolderAddress01Alt,
          HolderAddress02Alt = cardData.PlayerTracking.HolderAddress02Alt,
          HolderAddress03Alt = cardData.PlayerTracking.HolderAddress03Alt,
          HolderCityAlt = cardData.PlayerTracking.HolderCityAlt,
          HolderZipAlt = cardData.PlayerTracking.HolderZipAlt,
          HolderFedEntityAlt = cardData.PlayerTracking.HolderFedEntityAlt,
          HolderAddressCountryAlt = (long) cardData.PlayerTracking.HolderAddressCountryAlt,
          HouseNumberAlt = cardData.PlayerTracking.HouseNumberAlt,
          HolderThirdAddress01 = cardData.PlayerTracking.HolderThirdAddress01,
          HolderThirdAddress02 = cardData.PlayerTracking.HolderThirdAddress02,
          HolderThirdAddress03 = cardData.PlayerTracking.HolderThirdAddress03,
          HolderThirdAddressCity = cardData.PlayerTracking.HolderThirdAddressCity,
          HolderThirdAddressZip = cardData.PlayerTracking.HolderThirdAddressZip,
          HolderThirdAddressFedEntity = cardData.PlayerTracking.HolderThirdAddressFedEntity,
          HolderThirdAddressCountry = (long)cardData.PlayerTracking.HolderThirdAddressCountry,
          HolderThirdAddressHouseNumber = cardData.PlayerTracking.HolderThirdAddressHouseNumber,
          HolderZip = cardData.PlayerTracking.HolderZip,
          HolderWeddingDate = cardData.PlayerTracking.HolderWeddingDate,
          HolderWeddingDateText = cardData.PlayerTracking.HolderWeddingDateText,
          HolderGender = cardData.PlayerTracking.HolderGender,
          HolderGenderText = cardDataController.CardDataBusinessLogic.GenderString(cardData.PlayerTracking.HolderGender),
          HolderEmail01 = cardData.PlayerTracking.HolderEmail01,
          HolderEmail02 = cardData.PlayerTracking.HolderEmail02,
          HolderTwitter = cardData.PlayerTracking.HolderTwitter,
          HolderFacebook = cardData.PlayerTracking.HolderFacebook,
          AuthorizedMethodContact = cardData.PlayerTracking.AuthorizedMethodContact,
          AuthorizedMethodContactText = CardData.GetAuthorizedMethodContactsString(cardData.PlayerTracking.AuthorizedMethodContact),
          PreferredMethod = cardData.PlayerTracking.PreferredMethod,
          PreferredMethodText = CardData.PreferredContactString((Legacy.CONTACT_METHODS)cardData.PlayerTracking.PreferredMethod),
          HolderCreationDate = cardData.PlayerTracking.CreationDate,
          HolderCreationDateText = cardData.PlayerTracking.CreationDate.ToShortDateString(),
          HolderMaritalStatus = cardData.PlayerTracking.HolderMaritalStatus,
          HolderMaritalStatusText = cardDataController.CardDataBusinessLogic.MaritalStatusString((Legacy.ACCOUNT_MARITAL_STATUS)cardData.PlayerTracking.HolderMaritalStatus),
          HolderHotelId = cardData.PlayerTracking.HolderHotelId,
          HolderHotelStreet = cardData.PlayerTracking.HolderHotelStreet,
          HolderHotelZip = cardData.PlayerTracking.HolderHotelZip,
          HolderHotelCity = cardData.PlayerTracking.HolderHotelCity,
          HolderHotelCountryName = cardData.PlayerTracking.HolderHotelCountryName,
          HolderHotelFederalEntityName = cardData.PlayerTracking.HolderHotelFederalEntityName,
          HolderHotelColony = cardData.PlayerTracking.HolderHotelColony,
          HolderHotelDelegation = cardData.PlayerTracking.HolderHotelDelegation,
          HolderHotelExtNum = cardData.PlayerTracking.HolderHotelExtNum,
          HolderCountryName = cardData.PlayerTracking.HolderCountryName,
          HolderAddressCountryAltName = cardData.PlayerTracking.HolderAddressCountryNameAlt,
          HolderThirdAddressCountryName = cardData.PlayerTracking.HolderThirdAddressCountryName            
      },
        IdentificationName = identificationValue,
        CardHolderInfo = cardData.VoucherAccountInfo(false, (Bralavia.Drawings.Application.BusinessLayer.Dtos.DrawTicketDto)null, false, -1),
      };    
    }
  }
}
