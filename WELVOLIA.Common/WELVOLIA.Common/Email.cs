using System;
using System.IO;
using Bralavia.Logger;

// Email: an HTML report sent by mail, built like a voucher.
namespace WELVOLIA.Common
{
  public class Email : Voucher
  {
    public Email()
    {
    }

    public string GetFileName()
    {
      StreamWriter sw = null;
      string fileName = "Email.html";

      try
      {
        fileName = System.IO.Directory.GetCurrentDirectory() + "\\" + fileName;

        // Overwrites the same file in the current directory on every call.
        sw = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
        sw.BaseStream.Seek(0, SeekOrigin.Begin);
        sw.Write(VoucherHTML);
      }
      catch (Exception ex)
      {
        Log.Error("Email.GetFileName. Error writing html. File: " + fileName.ToString());
        Log.Exception(ex);
      }
      finally
      {
        if (sw != null)
        {
          sw.Close();
        }
        // Set even when writing failed, so the returned path may name a missing or partial file.
        VoucherFileName = fileName;
      }

      return fileName;
    } // GetFileName

    // The report's HTML template, by its resource name (as WELVOLIA.CommonA.Voucher.LoadVoucher loads a voucher's)
    public void LoadVoucher(String VoucherName)
    {
      VoucherHTML = Resource.String(VoucherName);

      if (String.IsNullOrEmpty(VoucherHTML))
      {
        Log.Error("Email.LoadVoucher. Template is empty. Voucher: " + VoucherName);
      }
    } // LoadVoucher

    public string GetHTML()
    {
       return VoucherHTML;
    }
  } // Email
}
