using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using Bralavia.Core.Crypto;
using Bralavia.Core.Crypto.Enums;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // E-mail validation links: the link the validation mail carries (Mail.SendMailVerification adds
  // EmailValidation.GenerateUrl(account, mail) to the configured link prefix).
  public class CoreEnumsTests
  {
    // The link is "account#mail#expiry" (expiry: now plus EmailValidation.ExpirationTime hours, UTC,
    // round-trip format), AES-256 encrypted (ECB, PKCS7) with the validation key and written as
    // hexadecimal digits, so that the validation page reads the account and mail back with that key.
    [Fact]
    public void EmailValidationLinkCarriesTheAccountTheMailAndTheExpiry()
    {
      String _link;
      String[] _fields;

      TestGeneralParams.Set(new Dictionary<String, String> { { "EmailValidation.ExpirationTime", "5" } });

      try
      {
        _link = new EmailValidation().GenerateUrl(42, "holder@example.com");
        _fields = new AES("YOUR_AES_KEY_PLACEHOLDER", "YOUR_AES_IV_PLACEHOLDER", AESKeySizeEnum.Bits256, CipherMode.ECB, PaddingMode.PKCS7)
                    .Decrypt(_link, ConversionTypeEnum.Hexadecimal).Split('#');

        Assert.Matches("^[0-9A-F]+$", _link);
        Assert.Equal(3, _fields.Length);
        Assert.Equal("42", _fields[0]);
        Assert.Equal("holder@example.com", _fields[1]);
        Assert.InRange((DateTime.Parse(_fields[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) - DateTime.UtcNow).TotalHours, 4.9, 5.0);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "EmailValidation.ExpirationTime", null } });
      }
    }
  }
}
