/*
 * Turns raw string fields of a request into typed values or rejects them, and checks the order of
 * tags in an XML-like request text. Most checks throw FormatException with a resource message
 * naming the field, while the RFC, CURP and zip code checks return the value unchanged and report
 * through an out flag. ValidateTags checks the top-level tag sequence and hands the Constancia
 * block to ValidateTagsConstancia, which cuts it into parts with ExtractString and checks each
 * part with ValidateTagsConstanciaByNode. The limits and regexes at the end are static state
 * shared by these methods.
 */
using System;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using WELVOLIA.Common.TITA;
using System.Globalization;

namespace WELVOLIA.Common
{
    public static class TypeValidator
    {

        //------------------------------------------------------------------------------
        // PURPOSE: Valid a number with point decimal separator as decimal. 
        //  
        //    - INPUT: 
        //          - Currency
        //          - Field
        //    - OUTPUT: 
        //          - Currency as a decimal    
        //
        //------------------------------------------------------------------------------
        public static Decimal ValidateCurrency(String Currency, String Field)
        {
            Decimal _result;
            System.Globalization.CultureInfo _culture;

            // en-US fixes the decimal separator to '.' whatever the thread culture, so '12.50'
            // parses as 12.5 on any server.
            _culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            // TryParse runs first, so a null input fails there and the short-circuit keeps null
            // away from REGEX_CURRENCY.IsMatch. NumberStyles.Currency alone would accept forms
            // such as '$1,000.00', but the regex then allows only an optional minus, 1 to 12
            // digits and up to two decimals, so '1,000' and '12.345' are rejected.
            if (!Decimal.TryParse(Currency,
                                    System.Globalization.NumberStyles.Currency,
                                    _culture, out _result)
                || !REGEX_CURRENCY.IsMatch(Currency)
                || _result > MAX_CURRENCY_VALUE_DECIMAL
                || _result < MIN_CURRENCY_VALUE_DECIMAL
                || Currency[0] == '.')
            {
                // Every rejection shares one message, filled with the raw input and the field
                // name.
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_FORMAT_DECIMAL", Currency, Field));
            }
            return _result;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a string with a correct length
        //  
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static String ValidateLengthString(String Value, String Field)
        {
            // Only a non-null value is measured: 255 characters pass and 256 throw. Null and empty
            // fall through to ValidateString, which rejects them with its own message.
            int MAX_LENGHT = 255;
            if (Value != null && Value.Length > MAX_LENGHT)
            {
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_STRING_LENGHT", Field));
            }
            return ValidateString(Value, Field);
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a String
        //  
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static String ValidateString(String Value, String Field)
        {
            // Whitespace-only strings pass; only null and empty are rejected.
            if (String.IsNullOrEmpty(Value))
            {
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_STRING_NULL", Field));
            }
            return Value;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a Date and time
        //  
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static DateTime ValidateDateTime(String Value, String Field)
        {
            DateTime _valid_date;
            // Every separator is quoted and the parse is exact, so only a four-digit year,
            // two-digit month and day, 24-hour time and seconds joined by '-', 'T' and ':' are
            // accepted. Fractions of a second, a time zone suffix or surrounding spaces make it
            // fail.
            string _format = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";


            if (!DateTime.TryParseExact(Value, _format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _valid_date))
            {
                // Null is replaced by an empty string only to fill the message; the method still
                // throws.
                if (String.IsNullOrEmpty(Value)) Value = "";
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_DATA_FORMAT", "'yyyy'-'MM'-'dd'T'HH':'mm':'ss'", Value, Field));
            }
            return _valid_date;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a Date
        //  
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static DateTime ValidateDate(String Value, String Field)
        {
            DateTime _valid_date;
            // Same exact, culture-independent parse as ValidateDateTime but date only, so a
            // trailing time part fails. Here a null value goes into the message as it is.
            string _format = "yyyy'-'MM'-'dd";

            if (!DateTime.TryParseExact(Value, _format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _valid_date))
            {
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_DATA_FORMAT", "'yyyy'-'MM'-'dd'", Value, Field));
            }
            return _valid_date;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a Boolean as a number: 0 or 1     
        //    
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static Boolean ValidateBoolean(String Value, String Field)
        {
            // Only the exact strings '1' and '0' are accepted; 'true', ' 1' or '01' reach the
            // default branch. Null and empty share a message that reports 'null'.
            switch (Value)
            {
                case "1":
                    return true;
                case "0":
                    return false;
                case "":
                case null:
                    throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_BOOLEAN_FORMAT", "null", Field));
                default:
                    throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_BOOLEAN_FORMAT", "fuera del rango admitido", Field));
            }
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid Period
        //  
        //    - INPUT: 
        //          - Period
        //          - Field
        //    - OUTPUT: 
        //          - Period validated
        //
        //------------------------------------------------------------------------------
        public static DateTime ValidatePeriod(String Period,String Field)
        {
            try
            {
                // Splits on '-' and uses only the first two parts as year and month, with the day
                // always 1; any third part is ignored. Int16.Parse bounds the year text, and
                // DateTime then requires year 1 to 9999 and month 1 to 12.
                String[] d = Period.Split('-');
                return new DateTime(Int16.Parse(d[0]), Int16.Parse(d[1]), 1);
            }
            catch
            {
                // The bare catch turns every failure, such as null input, a missing part,
                // non-numeric text or month 13, into the same FormatException.
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_PERIODO", Period,Field));
            }
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Valid a numeric Key and pad it to three digits
        //  
        //    - INPUT: 
        //          - Value
        //          - Field
        //    - OUTPUT: 
        //          - Key validated
        //
        //------------------------------------------------------------------------------
        public static String ValidateNumericKey(String Value, String Field)
        {
            // One to three digits are left-padded with zeros to three: '7' gives '007', '42' gives
            // '042', '123' is returned as it is. Anything else falls past the switch to the throw.
            // Null is not tested first, and IsMatch throws ArgumentNullException for it.
            if (REGEX_NUMERICKEY.IsMatch(Value))
            {
                switch (Value.Length)
                {
                    case 1:
                        return "00" + Value;
                    case 2:
                        return "0" + Value;
                    case 3:
                        return Value;
                }
            }
            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_KEY", Value, Field));
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Validate an RFC Number by regular expression
        //  
        //    - INPUT: 
        //          - Value
        //    - OUTPUT: 
        //          - Error: true when the RFC is not valid
        //
        //------------------------------------------------------------------------------
        public static String ValidateRFC(String Value, out bool Error)
        {
            String aux;
            int MIN_LENGHT_RFC = 10;
            int MAX_LENGHT_RFC = 13;

            // Error starts true and is cleared only when every check passes, so any other exit
            // reports the value as invalid.
            Error = true;
            // Length is read without a null test, so null throws NullReferenceException. Lengths
            // 10 to 13 inclusive go on to the regex.
            if (Value.Length <= MAX_LENGHT_RFC && Value.Length >= MIN_LENGHT_RFC)
            {
                if (REGEX_RFC.IsMatch(Value))
                {
                    // REGEX_RFC is not anchored, so IsMatch only shows that a matching run exists
                    // somewhere. Removing every match and finding nothing left shows the whole
                    // value is made of matches; characters the pattern cannot consume, such as
                    // lowercase letters, remain and keep Error true.
                    aux = REGEX_RFC.Replace(Value, "");
                    if (!String.IsNullOrEmpty(aux))
                    {
                        Error = true;
                    }
                    else
                    {
                        Error = false;
                    }
                }
            }
            // The input is returned unchanged in every case; callers must read Error.
            return Value;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Validate an CURP Number by regular expression
        //  
        //    - INPUT: 
        //          - Value
        //    - OUTPUT: 
        //          - Error: true when a non empty CURP is not valid
        //
        //------------------------------------------------------------------------------
        public static String ValidateCURP(String Value, out bool Error)
        {
            Error = false;
            int LENGHT_CURP = 18;

            if (!String.IsNullOrEmpty(Value))
            {
                // The pattern consumes exactly 18 characters, so with the length fixed at 18 any
                // match covers the whole value even though the regex is unanchored. Null or empty
                // skips all checks and leaves Error false.
                if (Value.Length == LENGHT_CURP)
                {
                    if (!REGEX_CURP.IsMatch(Value))
                    {
                        Error = true;
                    }
                }
                else
                {
                    Error = true;
                }
            }

            return Value;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Validate a number transaction
        //  
        //    - INPUT: 
        //          - Value
        //    - OUTPUT: 
        //          - Value validated
        //
        //------------------------------------------------------------------------------
        public static String ValidateNumTransaction(String Value)
        {
            // The null/empty test short-circuits before IsMatch. Up to 30 digits are allowed, more
            // than a long holds, so the value stays a string.
            if (String.IsNullOrEmpty(Value) || !REGEX_NUMTRANSACTION.IsMatch(Value))
            {
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TRANSACCTION_FORMAT", Value));
            }
            return Value;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Validate a zip code number
        //  
        //    - INPUT: 
        //          - Value
        //    - OUTPUT: 
        //          - Error
        //
        //------------------------------------------------------------------------------
        public static String ValidateZipCode(string Value, out bool Error)
        {
            Error = false;
            // Exactly five ASCII digits; there is no null test, so null reaches IsMatch and throws
            // ArgumentNullException.
            if (!REGEX_ZIPCODE.IsMatch(Value))
            {
                Error = true;
            }
            return Value;
        }
        //------------------------------------------------------------------------------
        // PURPOSE: Validate the order of tags and excluding optional fields
        //  
        //    - INPUT: 
        //          - Value
        //          - Fields
        //          - OptionalFields
        //
        //------------------------------------------------------------------------------
        public static void ValidateTags(String Value, Dictionary<Int16, string> Fields, Dictionary<string, bool> OptionalFields)
        {
            string tag_name = string.Empty;
            string tag_value = string.Empty;
            string tmpValue;
            Int16 Cont = 0;
            Boolean contin = false;

            RegexOptions options = RegexOptions.Multiline;
            // The first alternative matches an opening tag whose name is letters only, such as
            // '<Monto>'; closing tags and tags with attributes do not match it. The second matches
            // a self-closing element holding 'xsi' on one line and captures the text between '<'
            // and that 'xsi'. Group 1 is the named group Tag in both.
            Regex r = new Regex(STR_REGEX_TAG, options);

            tmpValue = Value;
            // OptionalFields must hold the keys 'Constancia' and 'TipoCambio', or
            // KeyNotFoundException is thrown; their values say whether each optional block is
            // present.
            if (OptionalFields["Constancia"])
            {
                // LastIndexOf returns -1 for an absent tag, so without MontoPremioNoReclamado any
                // Constancia position passes.
                if (Value.LastIndexOf("<Constancia") < Value.LastIndexOf("<MontoPremioNoReclamado"))
                {
                    throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "Constancia"));
                }

                if (OptionalFields["TipoCambio"])
                {
                    // With both blocks present, TipoCambio must come after '</Constancia' and
                    // before NumTransaccion. Otherwise the error names the first missing
                    // neighbour, MontoPremioNoReclamado then NumTransaccion, and names TipoCambio
                    // only when both exist.
                    if(Value.LastIndexOf("<TipoCambio") < Value.LastIndexOf("</Constancia") || Value.LastIndexOf("<TipoCambio") > Value.LastIndexOf("<NumTransaccion"))
                    {
                        if (!Value.Contains("<MontoPremioNoReclamado"))
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "MontoPremioNoReclamado"));
                        }
                        else if (!Value.Contains("<NumTransaccion"))
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "NumTransaccion"));
                        }
                        else
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "TipoCambio"));
                        }
                    }                
                }
                else
                {
                    // Without TipoCambio, NumTransaccion must come after '</Constancia'.
                    if (!OptionalFields["TipoCambio"] && Value.LastIndexOf("<NumTransaccion") < Value.LastIndexOf("</Constancia"))
                    {
                        throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "Constancia"));
                    }
                }
               
                // The top-level sequence check must not see Constancia's inner tags, so tmpValue
                // keeps the text before '<Constancia' and from '</Constancia' on.
                tmpValue = Value.Substring(0, Value.IndexOf("<Constancia"));
                tmpValue += Value.Substring(Value.IndexOf("</Constancia"));

                // The inner text starts 11 characters after '<Constancia', the length of that
                // string.
                ValidateTagsConstancia(Value.Substring(Value.IndexOf("<Constancia") + 11, Value.IndexOf("</Constancia") - Value.IndexOf("<Constancia")));
            }
            else
            {
                if(OptionalFields["TipoCambio"])
                {
                    // Without Constancia, TipoCambio must lie after MontoPremioNoReclamado and
                    // before NumTransaccion; the error is chosen as in the branch above.
                    if( Value.LastIndexOf("<TipoCambio") < Value.LastIndexOf("<MontoPremioNoReclamado")
                        || Value.LastIndexOf("<TipoCambio") > Value.LastIndexOf("<NumTransaccion"))
                    {
                        if (!Value.Contains("<MontoPremioNoReclamado"))
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "MontoPremioNoReclamado"));
                        }
                        else if (!Value.Contains("<NumTransaccion"))
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "NumTransaccion"));
                        }
                        else
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "TipoCambio"));
                        }
                    }
                }
            }

            // Cont is the position expected next in Fields. A tag listed in Fields must equal
            // Fields[Cont]; a tag found only in OptionalFields and flagged present is accepted,
            // and Cont-- cancels the Cont++ below, so it takes no position. Example: Fields
            // {0:'A',1:'B'} with optional 'X' present accepts A, X, B, as Cont goes 0 to 1, then 1
            // to 0 to 1, then B equals Fields[1].
            foreach (Match m in r.Matches(tmpValue))
            {
                if (m.Success)
                {
                    tag_value = m.Groups[1].Value;
                    if (Fields.ContainsValue(tag_value))
                    {
                        if (Fields[Cont] == tag_value)
                        {
                            contin = true;
                        }
                        else
                        {
                            contin = false;
                        }
                    }
                    else
                    {
                        if (OptionalFields.ContainsKey(tag_value))
                        {
                            if (OptionalFields[tag_value])
                            {
                                contin = true;
                                Cont--;
                            }
                            else
                            {
                                contin = false;
                            }
                        }
                        else
                        {
                            contin = false;
                        }
                    }
                }

                if (!contin)
                {
                    // Fields[Cont] throws KeyNotFoundException when more tags are found than
                    // Fields has positions.
                    tag_name = Fields[Cont];
                    throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG_ORDER", tag_value, tag_name));
                }
                Cont++;
            }
        }

        /// <summary>
        /// Checks three parts in turn: the first General section up to '&lt;Jugador', the General
        /// section inside Jugador, and Domicilio. Each dictionary lists tags in expected order,
        /// with true for required and false for optional.
        /// </summary>
        private static void ValidateTagsConstancia(String Value)
        {
            string tmpConstancia;
            Dictionary<string, bool> ConstanciaFields;

            //General
            tmpConstancia = ExtractString(Value, "<General", "<Jugador");
            ConstanciaFields = new Dictionary<string, bool>
                {
                     { "General", true}
                    , { "MontoPremio", true}
                    , { "ISRretenido", true}
                    , { "NoMaquina", false }
                };

            ValidateTagsConstanciaByNode(tmpConstancia, ConstanciaFields);

            //Jugador.GEneral
            tmpConstancia = ExtractString(ExtractString(Value, "<Jugador", "</Jugador"),"<General","</General");
            ConstanciaFields = new Dictionary<string, bool>
                {
                     { "rfc", true}
                    , { "NombreJugador", true}
                    , { "CURP", false}
                    , { "DocumentoID", false}
                    , { "NoDocumentoID", false }
                };

            ValidateTagsConstanciaByNode(tmpConstancia, ConstanciaFields);

            //Jugador.GEneral.Domicilio
            ConstanciaFields = new Dictionary<string, bool>
                {
                    { "calle", true}
                    , { "municipio", true }
                    , { "estado", true}
                    , { "pais", true }
                    , { "codigoPostal", true }
                    , { "noExterior", false }
                    , { "noInterior", false }
                    , { "colonia", false }
                    , { "localidad", false }
                    , { "referencia", false }
                };

            // Domicilio is optional as a whole, but when it is absent any of its child names found
            // in Value throws. This is a plain substring search of the bare name, so the same word
            // inside other text also triggers it.
            if (Value.Contains("<Domicilio"))
            {
                ValidateTagsConstanciaByNode(ExtractString(Value, "<Domicilio", "</Domicilio"), ConstanciaFields);
            }
            else
            {
                foreach (KeyValuePair<string, bool> pair in ConstanciaFields)
                {
                    if (Value.Contains(pair.Key))
                    {
                        throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "Domicilio"));
                    }
                }
            }

        }

        /// <summary>
        /// Finds each '&lt;name&gt;' in enumeration order, exactly and without attributes, and
        /// treats a tag as misplaced only when its index is below the previous one. A missing
        /// optional tag keeps the previous position; a missing required tag throws, except 'rfc',
        /// whose absence leaves -1 as the previous position. Example: indexes 0, 9, 30 pass; 0, 30,
        /// 9 throws for the third tag.
        /// </summary>
        private static void ValidateTagsConstanciaByNode(string Value, Dictionary<string, bool> ConstanciaFields)
        {
             string key = "";
             long tmpIndex = 0;
            long tmpAnterior = 0;
            foreach (KeyValuePair<string, bool> pair in ConstanciaFields)
            {
                key = pair.Key;
                tmpIndex = Value.IndexOf("<" + key + ">");
                if (tmpIndex < tmpAnterior)
                {
                    if (tmpIndex == -1 && pair.Value)
                    {
                        if (key != "rfc")
                        {
                            throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", key));
                        }
                    }
                    else if (tmpIndex == -1 && !pair.Value)
                    {
                        tmpIndex = tmpAnterior;
                    }
                    else
                    {
                        throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", key));
                    }

                }
                tmpAnterior = tmpIndex;
            }
        }

        /// <summary>
        /// Returns the text from the first Initial up to, not including, the first Finally, both
        /// searched from the start of Value. If either is missing or Finally comes first, the error
        /// names 'General' whatever the tags were.
        /// </summary>
        private static string ExtractString(string Value, string Initial, string Finally)
        {
            string tmpValue;
            int tmpStarts = Value.IndexOf(Initial);
            int tmpFinish = Value.IndexOf(Finally);

            if (tmpStarts == -1 || tmpFinish == -1 || tmpFinish < tmpStarts)
            {
                throw new FormatException(Resource.String("STR_WS_DATA_ERROR_INCORRECT_TAG", "General"));
            }
            tmpValue = Value.Substring(tmpStarts, tmpFinish - tmpStarts);
            return tmpValue;
        }

        #region ATTRIBUTES

        /// <summary>
        /// These bounds equal the regex's 12 integer digits and two decimals.
        /// </summary>
        static readonly Decimal MAX_CURRENCY_VALUE_DECIMAL = 999999999999.99M;
        static readonly Decimal MIN_CURRENCY_VALUE_DECIMAL = -999999999999.99M;

        static Regex REGEX_CURRENCY = new Regex(@"^-?[0-9]{1,12}([.][0-9]{1,2})?$");
        static Regex REGEX_NUMERICKEY = new Regex(@"^[0-9]{1,3}$");
        static Regex REGEX_RFC = new Regex(@"[A-Z,Ñ,&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9]?[A-Z,0-9]?[0-9,A-Z]?");
        static Regex REGEX_CURP = new Regex(@"[A-Z][A,E,I,O,U,X][A-Z]{2}[0-9]{2}[0-1][0-9][0-3][0-9][M,H][A-Z]{2}[B,C,D,F,G,H,J,K,L,M,N,Ñ,P,Q,R,S,T,V,W,X,Y,Z]{3}[0-9,A-Z][0-9]");
        static Regex REGEX_NUMTRANSACTION = new Regex(@"^[0-9]{1,30}$");
        static Regex REGEX_ZIPCODE = new Regex(@"^[0-9]{5}$");
        static Regex REGEX_ONLYNUMBERS = new Regex(@"^\d+$");

        public const string RFC_GENERIC_01 = "XAXX010101000";
        public const string RFC_GENERIC_02 = "XEXX010101000";

        public const string DAY_DATE_FORMAT = "yyyy-MM-dd";
        public const string HOUR_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss";

        static string STR_REGEX_TAG = @"^*<(?<Tag>[a-zA-Z]*)>|<(?<Tag>.*)xsi.*/>";

        #endregion //ATTRIBUTES

    }

}
