/*
 * Flat holder record for voucher printing: names, ids, three address blocks (main, Alt and Third),
 * a hotel address, contacts and dates. Each date and each coded value has a separate Text or Name
 * property that the class never derives, so whatever fills it has to set both.
 */
using System;

namespace Bralavia.Vouchers.Application
{
  // Holder data of the account a voucher prints, copied from CardData.PlayerTrackingData by CardDataMapper.
  public class PlayerTrackingData
  {
    public string BeneficiaryName1 { get; set; }
    public string BeneficiaryName2 { get; set; }
    public string BeneficiaryName3 { get; set; }
    public string HolderAddress01 { get; set; }
    public string HolderAddress02 { get; set; }
    public string HolderAddress03 { get; set; }
    public long HolderBirthCountry { get; set; }
    /// <summary>
    /// DateTime.MinValue until set; HolderBirthDateText is set separately, and nothing keeps the
    /// two equal.
    /// </summary>
    public DateTime HolderBirthDate { get; set; }
    public string HolderBirthDateText { get; set; }
    public string HolderCity { get; set; }
    public string HolderExtNumber { get; set; }
    public int HolderFedEntity { get; set; }
    /// <summary>
    /// Not tied to BeneficiaryName1 to 3: the names can be set whatever this flag says.
    /// </summary>
    public bool HolderHasBeneficiary { get; set; }
    public string HolderId { get; set; }
    public string HolderId1 { get; set; }
    public string HolderId2 { get; set; }
    public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE HolderIdType { get; set; }
    public string HolderName1 { get; set; }
    public string HolderName2 { get; set; }
    public string HolderName3 { get; set; }
    public string HolderName4 { get; set; }
    public long HolderNationality { get; set; }
    public int HolderOccupationId { get; set; }
    public string HolderPhone01 { get; set; }
    public string HolderPhone02 { get; set; }
    /// <summary>
    /// Second address block, HolderAddress01Alt to HouseNumberAlt; its country sits apart, in
    /// HolderAddressCountryAlt and HolderAddressCountryAltName.
    /// </summary>
    public string HolderAddress01Alt { get; set; }
    public string HolderAddress02Alt { get; set; }
    public string HolderAddress03Alt { get; set; }
    public string HolderCityAlt { get; set; }
    public string HolderZipAlt { get; set; }
    public int HolderFedEntityAlt { get; set; }
    public string HouseNumberAlt { get; set; }
    /// <summary>
    /// Third address block; its country is in HolderThirdAddressCountry and
    /// HolderThirdAddressCountryName further down.
    /// </summary>
    public string HolderThirdAddress01 { get; set; }
    public string HolderThirdAddress02 { get; set; }
    public string HolderThirdAddress03 { get; set; }
    public string HolderThirdAddressCity { get; set; }
    public string HolderThirdAddressZip { get; set; }
    public int HolderThirdAddressFedEntity { get; set; }
    public string HolderThirdAddressHouseNumber { get; set; }
    public string HolderZip { get; set; }
    public DateTime HolderWeddingDate { get; set; }
    public string HolderWeddingDateText { get; set; }
    /// <summary>
    /// Numeric code paired with HolderGenderText, which is set apart from it;
    /// AuthorizedMethodContact, PreferredMethod and HolderMaritalStatus pair with their Text
    /// properties in the same way.
    /// </summary>
    public int HolderGender { get; set; }
    public string HolderEmail01 { get; set; }
    public string HolderEmail02 { get; set; }
    public string HolderTwitter { get; set; }
    public string HolderFacebook { get; set; }
    public int AuthorizedMethodContact { get; set; }
    public int PreferredMethod { get; set; }
    public DateTime HolderCreationDate { get; set; }
    public string HolderCreationDateText { get; set; }
    public int HolderMaritalStatus { get; set; }
    /// <summary>
    /// Nullable, so it is null until set, which differs from an id of 0; the HolderHotel strings
    /// below are set independently of it.
    /// </summary>
    public int? HolderHotelId { get; set; }
    public string HolderHotelStreet { get; set; }
    public string HolderHotelZip { get; set; }
    public string HolderHotelCity { get; set; }
    public string HolderHotelCountryName { get; set; }
    public string HolderHotelFederalEntityName { get; set; }
    public string HolderHotelColony { get; set; }
    public string HolderHotelDelegation { get; set; }
    public string HolderHotelExtNum { get; set; }
    public string HolderCountryName { get; set; }
    public string HolderAddressCountryAltName { get; set; }
    public string HolderThirdAddressCountryName { get; set; }
    /// <summary>
    /// Numeric country codes of the Alt and Third addresses, beside the country names above.
    /// </summary>
    public long HolderAddressCountryAlt { get; set; }
    public long HolderThirdAddressCountry { get; set; }
    public string HolderGenderText { get; set; }
    public string AuthorizedMethodContactText { get; set; }
    public string PreferredMethodText { get; set; }
    public string HolderMaritalStatusText { get; set; }
  } // PlayerTrackingData
}
