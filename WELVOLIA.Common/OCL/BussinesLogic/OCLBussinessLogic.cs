/*
 * Converts identifiers from one coding scheme into the fixed-width codes of another. A country
 * code string becomes a numeric string of at least three digits, taken from the numeric value of
 * an ENUM_COUNTRIES member. An integer occupation id becomes a two-character code. The occupation
 * path has two steps: GetOCLOcupationEq first folds many ids into one ENUM_OCCUPATIONS category,
 * then hands that category to GetOCLOcupationCode, which holds the only table of literal
 * occupation codes. GetOCLCountryEq calls neither occupation method, and no state is kept between
 * calls, so the methods can be called in any order and each result depends only on its argument.
 */
using System;

namespace WELVOLIA.Common.OCL.BussinesLogic
{
    /// <summary>
    /// Holds only static lookup methods and no fields, so there is no instance to create and
    /// nothing to initialise first. Each conversion is a switch that assigns one local and returns
    /// it.
    /// </summary>
    public static class OCLBussinessLogic
    {
        #region Public Methods

        /// <summary>
        /// Returns the code for a country by choosing one ENUM_COUNTRIES member per input and
        /// formatting that member's numeric value to at least three digits. Input that matches no
        /// case goes to the default branch and yields the same string as "MX". That includes null,
        /// the empty string, lower-case spellings such as "mx" and codes with surrounding spaces.
        /// Recognised codes that have no matching member are routed to NO_APLICA instead, so only
        /// unrecognised input turns into the MEXICO code.
        /// </summary>
        public static String GetOCLCountryEq(String CountryId)
        {
            // Starts empty, but every case and the default overwrite it, so this method never
            // returns the empty string or null.
            String cod = "";
            // String switch matching is ordinal and case-sensitive, so "Mx" or " MX" does not
            // match the MX label. Case labels must be unique or the code does not compile, so an
            // input selects at most one branch before falling back to default.
            switch (CountryId)
            {
                // This explicit MX case produces exactly the same string as the default branch at
                // the end of the switch. A caller therefore cannot tell from the result whether
                // the input was "MX" or an unrecognised value.
                case "MX"://MEXICO
                    // For an enum whose underlying type is int, GetHashCode returns the member's
                    // numeric value, and the custom format "000" pads it with leading zeros to
                    // three digits. A value of 7 gives "007" and 52 gives "052", while 1234 is not
                    // cut and stays "1234". Every branch repeats this conversion, so the width of
                    // each result depends only on the values defined in ENUM_COUNTRIES.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MEXICO.GetHashCode().ToString("000");
                break;

                // The member name ESPAÑA contains a non-ASCII letter. C# accepts Unicode letters
                // in identifiers, but the reference resolves only when the name is spelled with
                // the Ñ exactly as in the enum.
                case "ES"://ESPAÑA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ESPAÑA.GetHashCode().ToString("000");
                break;
                case "US"://ESTADOS_UNIDOS
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ESTADOS_UNIDOS.GetHashCode().ToString("000");
                break;

                // Each branch is one assignment followed by break. C# forbids control falling from
                // one non-empty case into the next, so a dropped break is a compile error rather
                // than a silent merge of two countries.
                case "CA"://CANADA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CANADA.GetHashCode().ToString("000");  
                break;

                case "DO"://REPUBLICA_DOMINICANA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REPUB_DOMINICANA.GetHashCode().ToString("000"); 
                break;

                case "CR"://COSTA_RICA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.COSTA_RICA.GetHashCode().ToString("000"); 
                break;

                case "GT"://GUATEMALA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUATEMALA.GetHashCode().ToString("000"); 
                break;

                case "PA"://PANAMA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PANAMA.GetHashCode().ToString("000"); 
                break;

                case "SV"://EL_SALVADOR
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SALVADOR.GetHashCode().ToString("000"); 
                break;

                case "HN"://HONDURAS
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HONDURAS.GetHashCode().ToString("000"); 
                break;

                 case "NI"://NICARAGUA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NICARAGUA.GetHashCode().ToString("000"); 
                break;

                case "CU"://CUBA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CUBA.GetHashCode().ToString("000"); 
                break;

                case "CO"://COLOMBIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.COLOMBIA.GetHashCode().ToString("000");
                break;

                case "VE"://VENEZUELA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.VENEZUELA.GetHashCode().ToString("000");
                break;

                case "PE"://PERU
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PERU.GetHashCode().ToString("000");
                break;

                case "EC":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ECUADOR.GetHashCode().ToString("000");
                break;

                case "AR":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ARGENTINA.GetHashCode().ToString("000");
                break;

                case "BO":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BOLIVIA.GetHashCode().ToString("000");
                break;

                case "PY":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PARAGUAY.GetHashCode().ToString("000");
                break;

                case "UY":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.URUGUAY.GetHashCode().ToString("000");
                break;

                case "CL":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHILE.GetHashCode().ToString("000");
                break;

                case "BR":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BRAZIL.GetHashCode().ToString("000");
                break;

                // From here on the trailing comments give Spanish country names. The enum member
                // named in each assignment, not the comment, decides the result, so a change to a
                // mapping means changing the member reference.
                case "DE": //ALEMANIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ALEMANIA.GetHashCode().ToString("000");
                break;

                case "AT": //AUSTRIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.AUSTRIA.GetHashCode().ToString("000");
                break;

                case "BE": //BELGICA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BELGICA.GetHashCode().ToString("000");
                break;

                case "BG": //BULGARIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BULGARIA.GetHashCode().ToString("000");
                break;

                case "CY": //CHIPRE_CYPRUS
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHIPRE_CYPRUS.GetHashCode().ToString("000");
                break;

                case "HR": //CROACIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CROACIA.GetHashCode().ToString("000");
                break;

                case "DK": //DINAMARCA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.DINAMARCA.GetHashCode().ToString("000");
                break;

                case "SK": //ESLOVAQUIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ESLOVAQUIA.GetHashCode().ToString("000");
                break;

                case "SI": //ESLOVENIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ESLOVENIA.GetHashCode().ToString("000");
                break;

                case "EE": //ESTONIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ESTONIA.GetHashCode().ToString("000");
                break;

                case "FI": //FINLANDIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FINLANDIA.GetHashCode().ToString("000");
                break;

                case "FR": //FRANCIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FRANCIA.GetHashCode().ToString("000");
                break;

                case "GR": //GRECIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GRECIA.GetHashCode().ToString("000");
                break;

                case "HU": //HUNGRIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HUNGRIA.GetHashCode().ToString("000");
                break;

                case "IE": //IRLANDA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.IRLANDA.GetHashCode().ToString("000");
                break;

                case "IT": //ITALIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ITALIA.GetHashCode().ToString("000");
                break;

                case "LV": //LETONIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LETONIA.GetHashCode().ToString("000");
                break;

                case "LT": //LITUANIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LITUANIA.GetHashCode().ToString("000");
                break;

                case "LU": //LUXEMBURGO
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LUXEMBURGO.GetHashCode().ToString("000");
                break;

                case "MT": //MALTA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MALTA.GetHashCode().ToString("000");
                break;

                case "NL": //HOLANDA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HOLANDA.GetHashCode().ToString("000");
                break;

                case "PL": //POLONIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.POLONIA.GetHashCode().ToString("000");
                break;

                case "PT": //PORTUGAL
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PORTUGAL.GetHashCode().ToString("000");
                break;

                case "GB": //REINO_UNIDO
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REINO_UNIDO.GetHashCode().ToString("000");
                break;

                case "CZ": //CHECOSLOVAQUIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHECOSLOVAQUIA.GetHashCode().ToString("000");
                break;

                case "RO": //RUMANIA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.RUMANIA.GetHashCode().ToString("000");
                break;

                case "SE": //SUECIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SUECIA.GetHashCode().ToString("000");
                break;

                case "IN": //INDIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.INDIA.GetHashCode().ToString("000");
                break;

                case "CN": //CHINA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHINA.GetHashCode().ToString("000");
                break;

                // KP and KR select two separate members, KOREA and REPUBLICA_DE_KOREA, so each of
                // these two codes goes through its own enum value.
                case "KP": //KOREA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KOREA.GetHashCode().ToString("000");
                break;

                case "KR": //REPUBLICA_DE_KOREA
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REPUBLICA_DE_KOREA.GetHashCode().ToString("000");
                break;

                case "JP":
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.JAPON.GetHashCode().ToString("000");
                break;

                // The cases that follow run roughly in alphabetical order of their Spanish names
                // rather than by code. Finding a code therefore means searching for its case
                // label. The compiler rejects a second case with the same label, which stops an
                // entry being added twice.
                case "AF": //AFGANISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.AFGANISTAN.GetHashCode().ToString("000");
                break;

                case "AL": //ALBANIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ALBANIA.GetHashCode().ToString("000");
                break;

                case "AD": //ANDORRA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANDORRA.GetHashCode().ToString("000");
                break;

                case "AO": //ANGOLA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANGOLA.GetHashCode().ToString("000");
                break;

                case "AI": //ANGUILLA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANGUILLA.GetHashCode().ToString("000");
                break;

                case "AQ": //ANTARCTICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANTARCTICA.GetHashCode().ToString("000");
                break;

                case "AG": //ANTIGUA_Y_BARBUDA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANTIGUA_Y_BARBUDA.GetHashCode().ToString("000");
                break;

                case "AN": //ANTILLAS_HOLANDESAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ANTILLAS_HOLANDESAS.GetHashCode().ToString("000");
                break;

                case "SA": //ARABIA_SAUDITA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ARABIA_SAUDITA.GetHashCode().ToString("000");
                break;

                case "DZ": //ARGELIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ARGELIA.GetHashCode().ToString("000");
                break;

                case "AM": //ARMENIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ARMENIA.GetHashCode().ToString("000");
                break;

                case "AW": //ARUBA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ARUBA.GetHashCode().ToString("000");
                break;

                case "AU": //AUSTRALIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.AUSTRALIA.GetHashCode().ToString("000");
                break;

                case "AZ": //AZERBAIYAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.AZERBAIYAN.GetHashCode().ToString("000");
                break;

                case "BS": //BAHAMAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BAHAMAS.GetHashCode().ToString("000");
                break;

                case "BH": //BAHREIN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BAHREIN.GetHashCode().ToString("000");
                break;

                case "BD": //BANGLADESH 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BANGLADESH.GetHashCode().ToString("000");
                break;

                case "BB": //BARBADOS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BARBADOS.GetHashCode().ToString("000");
                break;

                case "BY": //BELARUS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BELARUS.GetHashCode().ToString("000");
                break;

                case "BZ": //BELIZE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BELIZE.GetHashCode().ToString("000");
                break;

                case "BJ": //BENIN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BENIN.GetHashCode().ToString("000");
                break;

                case "BM": //BERMUDA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BERMUDA.GetHashCode().ToString("000");
                break;

                case "BT": //BHUTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BHUTAN.GetHashCode().ToString("000");
                break;

                case "BA": //BOSNIA_HERZEGOVINA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BOSNIA_HERZEGOVINA.GetHashCode().ToString("000");
                break;

                case "BW": //BOTSWANA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BOTSWANA.GetHashCode().ToString("000");
                break;

                case "BN": //BRUNEI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BRUNEI.GetHashCode().ToString("000");
                break;

                case "BF": //BURKINA_FASO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BURKINA_FASO.GetHashCode().ToString("000");
                break;

                case "BI": //BURUNDI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BURUNDI.GetHashCode().ToString("000");
                break;

                case "CV": //CABO_VERDE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CABO_VERDE.GetHashCode().ToString("000");
                break;

                case "KH": //CAMBOYA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CAMBOYA.GetHashCode().ToString("000");
                break;

                case "CM": //CAMERUN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CAMERUN.GetHashCode().ToString("000");
                break;

                case "TD": //CHAD 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHAD.GetHashCode().ToString("000");
                break;

                // CP has no dedicated member and maps to NO_APLICA. Like every other NO_APLICA
                // case, it yields the same string as the rest of that group, and that string
                // differs from the MEXICO fallback used for unrecognised input.
                case "CP": //CLIPPERTON_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "KM": //COMORAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.COMORAS.GetHashCode().ToString("000");
                break;

                case "CG": //CONGO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CONGO.GetHashCode().ToString("000");
                break;

                case "CI": //MARFIL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MARFIL.GetHashCode().ToString("000");
                break;

                case "DM": //DOMINICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.DOMINICA.GetHashCode().ToString("000");
                break;

                case "EG": //EGIPTO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.EGIPTO.GetHashCode().ToString("000");
                break;

                case "AE": //EMIRATOS_ARABES 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.EMIRATOS_ARABES.GetHashCode().ToString("000");
                break;

                case "ER": //ERITREA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ERITREA.GetHashCode().ToString("000");
                break;

                case "ET": //ETIOPIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ETIOPIA.GetHashCode().ToString("000");
                break;

                case "PH": //FILIPINAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FILIPINAS.GetHashCode().ToString("000");
                break;

                case "FJ": //FIJI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FIJI.GetHashCode().ToString("000");
                break;

                case "GA": //GABON 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GABON.GetHashCode().ToString("000");
                break;

                case "GM": //GAMBIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GAMBIA.GetHashCode().ToString("000");
                break;

                case "GE": //GEORGIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GEORGIA.GetHashCode().ToString("000");
                break;

                case "GS": //SOUTH_GEORGIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SOUTH_GEORGIA.GetHashCode().ToString("000");
                break;

                case "GH": //GHANA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GHANA.GetHashCode().ToString("000");
                break;

                case "GI": //GIBRALTAR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GIBRALTAR.GetHashCode().ToString("000");
                break;

                case "GD": //GRANADA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GRANADA.GetHashCode().ToString("000");
                break;

                case "GL": //GROELANDIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GROELANDIA.GetHashCode().ToString("000");
                break;

                case "GP": //GUADALUPE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUADALUPE.GetHashCode().ToString("000");
                break;

                case "GU": //GUAM 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUAM.GetHashCode().ToString("000");
                break;

                case "GF": //GUAYANA_FRANCESA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUYANA.GetHashCode().ToString("000");;
                break;

                case "GG": //GUERNSEY 
                    // GG joins the NO_APLICA group. A caller comparing the result with the MEXICO
                    // code would treat GG as recognised, because it never reaches the default
                    // branch.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "GN": //GUINEA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUINEA.GetHashCode().ToString("000");
                break;

                case "GQ": //GUINEA_ECUATORIAL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.EQUATORIAL_GUINEA.GetHashCode().ToString("000");;
                break;

                case "GW": //GUINEA_BISSAU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUINEA_BISSAU.GetHashCode().ToString("000");
                break;

                case "GY": //GUYANA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.GUYANA.GetHashCode().ToString("000");
                break;

                case "HT": //HAITI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HAITI.GetHashCode().ToString("000");
                break;

                case "HK": //HONG_KONG 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HONG_KONG.GetHashCode().ToString("000");
                break;

                case "ID": //INDONESIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.INDONESIA.GetHashCode().ToString("000");
                break;

                case "IR": //IRAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.IRAN.GetHashCode().ToString("000");
                break;

                case "IQ": //IRAK 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.IRAK.GetHashCode().ToString("000");
                break;

                // BV, CX, NF and several island codes after them each have their own member, while
                // IM, AX, KY and others mixed in among them go to NO_APLICA. Whether a territory
                // gets a dedicated member is fixed by its individual case, not derived from the
                // enum.
                case "BV": //BOUVET_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BOUVET_ISLAND.GetHashCode().ToString("000");;
                break;

                case "CX": //CHRISTMAS_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CHRISTMAS_ISLAND.GetHashCode().ToString("000");
                break;

                case "IM": //ISLE_OF_MAN 
                    // IM is another recognised code without its own member. Its result is the
                    // NO_APLICA value padded to three digits, exactly as for CP and GG.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "NF": //NORFOLK_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NORFOLK_ISLAND.GetHashCode().ToString("000");;
                break;

                case "IS": //ISLANDIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLANDIA.GetHashCode().ToString("000");
                break;

                case "AX": //ISLAS_ALAND 
                    // AX here and KY right after both go to NO_APLICA, so neighbouring cases can
                    // produce identical strings. The mapping from codes to results is many-to-one
                    // and cannot be reversed to recover the input code.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "KY": //CAYMAN_ISLANDS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "CC": //COCOS_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.COCOS_ISLANDS.GetHashCode().ToString("000");;
                break;

                case "CK": //COOK_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.COOK_ISLANDS.GetHashCode().ToString("000");;
                break;

                case "FO": //FAROE_ISLANDS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FAROE_ISLANDS.GetHashCode().ToString("000");;
                break;

                case "HM": //HEARD_AND_MC_DONALD 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HEARD_AND_MC_DONALD.GetHashCode().ToString("000");
                break;

                case "FK": //ISLAS_MALVINAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLAS_MALVINAS.GetHashCode().ToString("000");
                break;

                case "MP": //NORTHERN_MARIANA_ISL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NORTHERN_MARIANA_ISL.GetHashCode().ToString("000");
                break;

                case "MH": //ISLAS_MARSHALL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLAS_MARSHALL.GetHashCode().ToString("000");
                break;

                case "UM": //ISLA_MENORES_OUTLYNG 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLA_MENORES_OUTLYNG.GetHashCode().ToString("000");
                break;

                case "PN": //PITCAIRN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PITCAIRN.GetHashCode().ToString("000");
                break;

                case "SB": //ISLA_SOLOMON 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLA_SOLOMON.GetHashCode().ToString("000");
                break;

                case "TC": //TURKS_CAICOS_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TURKS_CAICOS_ISLAND.GetHashCode().ToString("000");;
                break;

                case "VG": //VIRGIN_ISLANDS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.VIRGIN_ISLANDS.GetHashCode().ToString("000");;
                break;

                // ISLAS_VÍRGENES is spelled with an accented letter, which is valid in a C#
                // identifier. It is a separate member from VIRGIN_ISLANDS, used by VG just above,
                // so VG and VI select different enum members.
                case "VI": //ISLAS_VÍRGENES 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISLAS_VÍRGENES.GetHashCode().ToString("000");;
                break;

                case "IL": //ISRAEL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ISRAEL.GetHashCode().ToString("000");;
                break;

                case "JM": //JAMAICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.JAMAICA.GetHashCode().ToString("000");
                break;

                case "JE": //JERSEY 
                    // JE goes to NO_APLICA and so returns the shared NO_APLICA code, not the
                    // MEXICO default.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "JO": //JORDANIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.JORDANIA.GetHashCode().ToString("000");
                break;

                case "KZ": //KAZAJSTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KAZAJSTAN.GetHashCode().ToString("000");
                break;

                case "KE": //KENIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KENIA.GetHashCode().ToString("000");
                break;

                case "KG": //KIRGUISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KIRGUISTAN.GetHashCode().ToString("000");
                break;

                case "KI": //KIRIBATI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KIRIBATI.GetHashCode().ToString("000");
                break;

                case "KW": //KUWAIT 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.KUWAIT.GetHashCode().ToString("000");
                break;

                // REPÚBLICA_DEMOCR_LAO also carries an accented letter in its identifier. Renaming
                // the member in the enum requires updating this reference with the exact new
                // spelling, or the file stops compiling.
                case "LA": //REPÚBLICA_DEMOCR_LAO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REPÚBLICA_DEMOCR_LAO.GetHashCode().ToString("000");
                break;

                case "LS": //LESOTHO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LESOTHO.GetHashCode().ToString("000");
                break;

                case "LB": //LIBANO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LIBANO.GetHashCode().ToString("000");
                break;

                case "LR": //LIBERIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LIBERIA.GetHashCode().ToString("000");
                break;

                case "LY": //LIBIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LIBIA.GetHashCode().ToString("000");
                break;

                case "LI": //LIECHTENSTEIN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.LIECHTENSTEIN.GetHashCode().ToString("000");
                break;

                case "MO": //MACAU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MACAU.GetHashCode().ToString("000");
                break;

                case "MG": //MADAGASCAR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MADAGASCAR.GetHashCode().ToString("000");
                break;

                case "MY": //MALASIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MALASIA.GetHashCode().ToString("000");
                break;

                case "MW": //MALASIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MALASIA.GetHashCode().ToString("000");
                break;

                case "MV": //MALDIVAS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MALDIVAS.GetHashCode().ToString("000");
                break;

                case "ML": //MALI 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MALI.GetHashCode().ToString("000");
                break;

                case "MA": //MARRUECOS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MARRUECOS.GetHashCode().ToString("000");
                break;

                case "MQ": //MARTINIQUE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MARTINIQUE.GetHashCode().ToString("000");
                break;

                case "MU": //MAURITIUS 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MAURITIUS.GetHashCode().ToString("000");
                break;

                case "MR": //MAURITANIA 
                    // MR goes to NO_APLICA even though nearby codes such as ML and MU have
                    // dedicated members. Each code's branch alone decides whether it gets a
                    // specific value.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "YT": //MAYOTTE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MAYOTTE.GetHashCode().ToString("000");
                break;

                case "FM": //MICRONESIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MICRONESIA.GetHashCode().ToString("000");
                break;

                case "MD": //MOLDOVA 
                    // MD resolves to NO_APLICA, so its output equals that of every other NO_APLICA
                    // code in this switch.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "MC": //MONACO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MONACO.GetHashCode().ToString("000");
                break;

                case "MN": //MONGOLIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MONGOLIA.GetHashCode().ToString("000");
                break;

                case "ME": //MONTENEGRO
                    // ME goes to NO_APLICA as well, and is still a recognised code that does not
                    // fall back to MEXICO.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "MS": //MONTSERRAT 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MONTSERRAT.GetHashCode().ToString("000");
                break;

                case "MZ": //MONZAMBIQUE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MONZAMBIQUE.GetHashCode().ToString("000");
                break;

                case "MM": //MYANMAR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MYANMAR.GetHashCode().ToString("000");
                break;

                case "NA": //NAMIBIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NAMIBIA.GetHashCode().ToString("000");
                break;

                case "NR": //NAURU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NAURU.GetHashCode().ToString("000");
                break;

                case "NP": //NEPAL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NEPAL.GetHashCode().ToString("000");
                break;

                case "NE": //NIGER 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NIGER.GetHashCode().ToString("000");
                break;

                case "NG": //NIGERIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NIGERIA.GetHashCode().ToString("000");
                break;

                case "NU": //NIUE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NIUE.GetHashCode().ToString("000");
                break;

                case "NO": //NORUEGA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NORUEGA.GetHashCode().ToString("000");
                break;

                case "NC": //NEW_CALEDONIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NEW_CALEDONIA.GetHashCode().ToString("000");
                break;

                case "NZ": //NUEVA_ZELANDIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NUEVA_ZELANDIA.GetHashCode().ToString("000");
                break;

                case "OM": //OMAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.OMAN.GetHashCode().ToString("000");
                break;

                case "PK": //PAKISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PAKISTAN.GetHashCode().ToString("000");
                break;

                case "PW": //PALAU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PALAU.GetHashCode().ToString("000");
                break;

                case "PG": //PAPUA_NUEVA_GUINEA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PAPUA_NUEVA_GUINEA.GetHashCode().ToString("000");
                break;

                case "PF": //POLINESIA_FRANCESA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.POLINESIA_FRANCESA.GetHashCode().ToString("000");
                break;

                case "PR": //PUERTO_RICO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.PUERTO_RICO.GetHashCode().ToString("000");
                break;

                case "QA": //QATAR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.QATAR.GetHashCode().ToString("000");
                break;

                case "CF": //REPUBLI_CENTROAFRICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REPUBLI_CENTROAFRICA.GetHashCode().ToString("000");
                break;

                // CONGO_REPÚBL_DEMOCR has an accented letter in its name and is a separate member
                // from CONGO, which the CG case uses, so CD and CG select different members.
                case "CD": //CONGO_REPÚBL_DEMOCR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.CONGO_REPÚBL_DEMOCR.GetHashCode().ToString("000");
                break;

                case "RE": //REUNION 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.REUNION.GetHashCode().ToString("000");
                break;

                case "RW": //RWANDA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.RWANDA.GetHashCode().ToString("000");
                break;

                case "RU": //UNION_SOVIETICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.UNION_SOVIETICA.GetHashCode().ToString("000");
                break;

                case "EH": //SAHARA_OCCIDENTAL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SAHARA_OCCIDENTAL.GetHashCode().ToString("000");
                break;

                case "WS": //SAMOA_OCCIDENTAL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SAMOA_OCCIDENTAL.GetHashCode().ToString("000");
                break;

                case "AS": //SAMOA_AMERICANA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.AMERICAN_SAMOA.GetHashCode().ToString("000");
                break;

                case "KN": //SAN_CRISTOBAL_NIEVES 
                    // KN maps to NO_APLICA, joining the group of recognised codes that share one
                    // padded result.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "SM": //SAN_MARINO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SAN_MARINO.GetHashCode().ToString("000");
                break;

                case "PM": //ST_PIERRE_MIQUELON 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ST_PIERRE_MIQUELON.GetHashCode().ToString("000");
                break;

                case "VC": //SAN_VICENTE_GRANADIN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SAN_VICENTE_GRANADIN.GetHashCode().ToString("000");
                break;

                case "SH": //ST_HELENA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ST_HELENA.GetHashCode().ToString("000");
                break;

                case "LC": //SANTA_LUCIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SANTA_LUCIA.GetHashCode().ToString("000");
                break;

                case "VA": //HOLY_SEE_VATICAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.HOLY_SEE_VATICAN.GetHashCode().ToString("000");
                break;

                case "ST": //SAO_TOME_ANDPRINCIPE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SAO_TOME_ANDPRINCIPE.GetHashCode().ToString("000");
                break;

                case "SN": //SENEGAL 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SENEGAL.GetHashCode().ToString("000");
                break;

                case "RS": //SERBIA 
                    // RS is routed to NO_APLICA, not to a dedicated member.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "SC": //SEYCHELLES 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SEYCHELLES.GetHashCode().ToString("000");
                break;

                case "SL": //SIERRA_LEONA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SIERRA_LEONA.GetHashCode().ToString("000");
                break;

                case "SG": //SINGAPUR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SINGAPUR.GetHashCode().ToString("000");
                break;

                case "SY": //SIRIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SIRIA.GetHashCode().ToString("000");
                break;

                case "SO": //SOMALIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SOMALIA.GetHashCode().ToString("000");
                break;

                case "LK": //SRI_LANKA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SRI_LANKA.GetHashCode().ToString("000");
                break;

                case "SZ": //SWAZILANDIA 
                    // SZ goes to NO_APLICA, so its result cannot be told apart from that of CP,
                    // GG, IM and the others in that group.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "ZA": //SURAFRICA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SURAFRICA.GetHashCode().ToString("000");
                break;

                case "SD": //SUDAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SUDAN.GetHashCode().ToString("000");
                break;

                case "CH": //SUIZA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SUIZA.GetHashCode().ToString("000");
                break;

                case "SR": //SURINAME 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SURINAME.GetHashCode().ToString("000");
                break;

                case "SJ": //SVALBARD_MAYE_ISLAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.SVALBARD_MAYE_ISLAN.GetHashCode().ToString("000");
                break;

                case "TH": //THAILANDIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.THAILANDIA.GetHashCode().ToString("000");
                break;

                case "TW": //TAIWAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TAIWAN.GetHashCode().ToString("000");
                break;

                case "TZ": //TANZANIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TANZANIA.GetHashCode().ToString("000");
                break;

                case "TJ": //TAYIKISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TAYIKISTAN.GetHashCode().ToString("000");
                break;

                case "IO": //BITRISH_INDIAN_OCEAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.BITRISH_INDIAN_OCEAN.GetHashCode().ToString("000");
                break;

                case "TF": //FRENCH_SOUTHERN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.FRENCH_SOUTHERN.GetHashCode().ToString("000");
                break;

                case "PS": //PALESTINA 
                    // PS maps to NO_APLICA, and the padded NO_APLICA value is returned for it.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "TL": //EAST_TIMOR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.EAST_TIMOR.GetHashCode().ToString("000");
                break;

                case "TG": //TOGO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TOGO.GetHashCode().ToString("000");
                break;

                case "TK": //TOKELAU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TOKELAU.GetHashCode().ToString("000");
                break;

                case "TO": //TONGA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TONGA.GetHashCode().ToString("000");
                break;

                case "TT": //TRINIDAD_Y_TOBAGO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TRINIDAD_Y_TOBAGO.GetHashCode().ToString("000");
                break;

                case "TN": //TUNEZ 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TUNEZ.GetHashCode().ToString("000");
                break;

                case "TM": //TURKMENISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TURKMENISTAN.GetHashCode().ToString("000");
                break;

                case "TR": //TURQUIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TURQUIA.GetHashCode().ToString("000");
                break;

                case "TV": //TUVALU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.TUVALU.GetHashCode().ToString("000");
                break;

                case "UA": //UCRANIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.UCRANIA.GetHashCode().ToString("000");
                break;

                case "UG": //UGANDA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.UGANDA.GetHashCode().ToString("000");
                break;

                case "UZ": //UZBEKISTAN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.UZBEKISTAN.GetHashCode().ToString("000");
                break;

                case "VU": //VANUATU 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.VANUATU.GetHashCode().ToString("000");
                break;

                case "VN": //VIETNAM 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.VIETNAM.GetHashCode().ToString("000");
                break;

                case "WF": //WALLIS_FUTUNA_ISLAND 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.WALLIS_FUTUNA_ISLAND.GetHashCode().ToString("000");
                break;

                case "YE": //YEMEN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.YEMEN.GetHashCode().ToString("000");
                break;

                case "DJ": //DJIBUTI 
                    // DJ is handled through NO_APLICA rather than the default, so it does not
                    // become the MEXICO code.
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "ZM": //ZAMBIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ZAMBIA.GetHashCode().ToString("000");
                break;

                case "ZW": //ZIMBABWE 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.ZIMBABWE.GetHashCode().ToString("000");
                break;

                // From BQ to the last case, every code except MK resolves to NO_APLICA.
                case "BQ": //CARIBE_NEERLANDES 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "CW": //CURAZAO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                // MK is the one code in this closing block with its own member, MACEDONIA.
                case "MK": //MACEDONIA 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MACEDONIA.GetHashCode().ToString("000");
                break;

                case "BL": //SAN_BARTOLOME 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "MF": //SAN_MARTIN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "SX": //SINT_MAARTEN 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "SS": //SUDAN_DEL_SUR 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                case "XK": //KOSOVO 
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.NO_APLICA.GetHashCode().ToString("000");
                break;

                // Reached for every value not listed above, including null, empty and wrong-case
                // input. It returns the MEXICO code rather than failing, so this method does not
                // raise an exception for bad input.
                default:
                    cod = OCLCommon.Enum.ENUM_COUNTRIES.MEXICO.GetHashCode().ToString("000");
                    break;
            }
            // With int-backed members whose values lie between 0 and 999, the returned string is
            // exactly three digits long, for example "045" for a value of 45.
            return cod;

        }



        /// <summary>
        /// Folds a numeric occupation id into one ENUM_OCCUPATIONS category and returns that
        /// category's two-character code from GetOCLOcupationCode, so the literal codes are kept in
        /// one place. Ids are grouped only by explicit case labels, with no ranges. An id between
        /// two listed values, such as 283 or 284, falls to the default and becomes "OR". Zero,
        /// negative and very large ids do not throw: they reach the explicit zero case or the
        /// default.
        /// </summary>
        public static String GetOCLOcupationEq(Int32 OccupationId)
        {
            // Starts empty and is assigned on every path. It stays empty only when
            // GetOCLOcupationCode itself returns an empty string for the category passed to it.
            String cod = "";
            // Each id belongs to at most one group, since the compiler rejects a repeated case
            // label. Stacked labels with no statements between them all share the single
            // assignment that follows the last one.
            switch (OccupationId)
            {
                // This is the largest group: every id in it becomes PROFESIONISTA, so 281, 306 and
                // 523, for example, each return "62". The ids are not contiguous. Gaps such as 283
                // and 284 go to the default, and 296 belongs to the PROFESOR group.
                case 281:
                case 282:
                case 285:
                case 286:
                case 287:
                case 288:
                case 289:
                case 290:
                case 291:
                case 292:
                case 293:
                case 294:
                case 295:
                case 306:
                case 323:
                case 326:
                case 334:
                case 336:
                case 337:
                case 338:
                case 341:
                case 342:
                case 343:
                case 344:
                case 345:
                case 346:
                case 347:
                case 369:
                case 371:
                case 372:
                case 373:
                case 406:
                case 410:
                case 411:
                case 412:
                case 415:
                case 416:
                case 417:
                case 418:
                case 419:
                case 421:
                case 423:
                case 424:
                case 425:
                case 426:
                case 427:
                case 481:
                case 523:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.PROFESIONISTA);
                    break;
                // Ids in this group become TECNICO and return "46", with 320 and 422 as two
                // examples. Several of them sit between PROFESIONISTA ids, such as 324 between 323
                // and 326. Because the two lists interleave, neither can be replaced by a numeric
                // range.
                case 320:
                case 321:
                case 322:
                case 324:
                case 325:
                case 328:
                case 330:
                case 331:
                case 335:
                case 339:
                case 340:
                case 348:
                case 349:
                case 370:
                case 374:
                case 375:
                case 376:
                case 396:
                case 397:
                case 398:
                case 399:
                case 402:
                case 420:
                case 422:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.TECNICO);
                    break;
                // Ids 276 to 279 are consecutive and all map to ARTISTA, giving "88". 280 is not
                // listed, so it reaches the default and gives "OR".
                case 276:
                case 277:
                case 278:
                case 279:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.ARTISTA);
                    break;
                // Ids 296, 297 and 298 map to PROFESOR, giving "37". 299 and 300 are not listed
                // and produce "OR".
                case 296:
                case 297:
                case 298:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.PROFESOR);
                    break;
                // 301 is the only id for ESTUDIANTE and returns "49". The next id, 302, is
                // unlisted and returns "OR".
                case 301:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.ESTUDIANTE);
                    break;
                // 303 is the only id for JUBILADO and returns "JL", the one letter code among
                // these single-id cases besides the "OR" fallback.
                case 303:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.JUBILADO);
                    break;
                // 304 maps to AMA_DE_CASA and returns "48". 305 is unlisted and returns "OR",
                // while 306 belongs to the PROFESIONISTA group.
                case 304:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.AMA_DE_CASA);
                    break;
                // 319 is passed on as PESCADOR. GetOCLOcupationCode has no branch for that member,
                // so the value it returns is the empty string it starts with, and this method
                // returns that empty string.
                case 319:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.PESCADOR);
                    break;
                // 368 maps to CHOFER and returns "70". The ids on either side, 369 and 370, go to
                // PROFESIONISTA and TECNICO.
                case 368:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.CHOFER);
                    break;
                // Ids 716 to 724 map to SIN_DEFINIR and return "00". That code differs from the
                // "OR" given to unknown ids, so callers can tell these ids apart from unrecognised
                // ones. 725 is not listed and returns "OR".
                case 716:
                case 717:
                case 718:
                case 719:
                case 720:
                case 721:
                case 722:
                case 723:
                case 724:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.SIN_DEFINIR);
                    break;
                // 442 maps to OTROS and returns "OR", the same result as any unlisted id reaching
                // the default.
                case 442://Empresario
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.OTROS);
                    break;
                // An id of zero also returns "OR", identical to the default branch.
                case 0:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.OTROS);
                    break;
                // Catches every id not listed above, including negative values and ids beyond 724,
                // and always returns the OTROS code "OR".
                default:
                    cod = GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS.OTROS);
                    break;

            }
            // Returns the code chosen by GetOCLOcupationCode, which is two characters for every
            // category this method passes except PESCADOR.
            return cod;
        }
        /// <summary>
        /// Returns the two-character code for a category. EMPLEADO_GOBIERNO and INDEPENDIENTE share
        /// "AK", so a result cannot always be mapped back to a single category. The method is
        /// public, so callers can also pass members that GetOCLOcupationEq never selects, such as
        /// EMPLEADO, EMPRESARIO, TURISTA or NO_TIENE.
        /// </summary>
        public static String GetOCLOcupationCode(OCLCommon.Enum.ENUM_OCCUPATIONS ENUM_OCUP)
        {
            // Returned unchanged when the argument matches none of the cases below. That happens
            // for any member without a case here and for any integer cast to the enum that is not
            // a named member.
            String cod = "";
            // Switching on an enum compares its numeric value, so each case label must be a
            // distinct value. The compiler rejects two labels that resolve to the same number.
            switch (ENUM_OCUP)
            {
                // OTROS gives "OR", the code GetOCLOcupationEq returns for id 0, id 442 and every
                // unlisted id.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.OTROS:
                    cod = "OR";
                break;

                // EMPLEADO gives "EP". No id in GetOCLOcupationEq selects this category, so only a
                // direct call reaches it.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.EMPLEADO:
                    cod = "EP";
                break;

                // Gives "AK", the same code as INDEPENDIENTE below, so the output does not tell
                // these two categories apart.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.EMPLEADO_GOBIERNO:
                    cod = "AK";
                break;

                // Codes mix digits and letters, and all are two characters long. Number-like codes
                // such as "62" are strings, so a leading zero, as in "00", is kept as written.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.PROFESIONISTA:
                    cod = "62";
                break;

                // TECNICO gives "46", returned for ids such as 320, 324 and 422.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.TECNICO:
                    cod = "46";
                break;

                // EMPRESARIO gives "32". No id in GetOCLOcupationEq selects this category, so only
                // a direct call reaches it.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.EMPRESARIO:
                    cod = "32";
                break;

                // INDEPENDIENTE gives "AK", shared with EMPLEADO_GOBIERNO.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.INDEPENDIENTE:
                    cod = "AK";
                break;

                // AMA_DE_CASA gives "48", reached from occupation id 304.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.AMA_DE_CASA:
                    cod = "48";
                break;

                // ESTUDIANTE gives "49", reached from occupation id 301.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.ESTUDIANTE:
                    cod = "49";
                break;

                // TURISTA gives "TU". It is not reached from any id in GetOCLOcupationEq, only by
                // passing the member directly.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.TURISTA:
                    cod = "TU";
                break;

                // ARTISTA gives "88", reached from ids 276 to 279.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.ARTISTA:
                    cod = "88";
                break;

                // PROFESOR gives "37", reached from ids 296 to 298.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.PROFESOR:
                    cod = "37";
                break;

                // JUBILADO gives "JL", reached from occupation id 303.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.JUBILADO:
                    cod = "JL";
                break;

                // CHOFER gives "70", reached from occupation id 368.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.CHOFER://CHOFER-TRANSPORTE
                    cod = "70";
                break;

                // NO_TIENE gives "2F". That is distinct from both SIN_DEFINIR ("00") and OTROS
                // ("OR"), so these three categories stay distinguishable in the output.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.NO_TIENE:
                    cod = "2F";
                break;

                // SIN_DEFINIR gives "00", reached from ids 716 to 724. It is a string, so both
                // zeros survive.
                case OCLCommon.Enum.ENUM_OCCUPATIONS.SIN_DEFINIR://SIN_DEFINIR
                    cod = "00";
                break;

            }
            // Non-empty for every member listed above. An empty result means the category has no
            // entry in this switch.
            return cod;

        }

        #endregion
    }
}
