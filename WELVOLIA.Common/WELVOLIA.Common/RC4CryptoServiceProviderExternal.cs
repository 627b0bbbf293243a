// RC4CryptoServiceProviderExternal: the RC4 cipher Barcode encrypts and decrypts the external barcode
// numbers with. It is the same RC4 stream cipher as RC4CryptoServiceProvider (card track data).
namespace WELVOLIA.Common
{
  public class RC4CryptoServiceProviderExternal : RC4CryptoServiceProvider
  {
  } // RC4CryptoServiceProviderExternal
}
