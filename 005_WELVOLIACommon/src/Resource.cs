using System;
using System.Text;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.IO;
using WELVOLIA.Common;
using System.Threading;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Culture-aware access to the embedded strings, images and byte resources. Init must run before
  /// any lookup, because m_resource_manager is null until then.
  /// </summary>
  public static partial class Resource
  {
    static CultureInfo m_culture_info_en = new CultureInfo("en");
    private static ResourceManager m_resource_manager;
    private static CultureInfo m_short_culture_info;
    private static CultureInfo m_culture_info;
    private static CompareInfo m_compare_info;
    static bool m_folders_created = false;


    public static string CountryISOCode2
    {
      get { return Common.GeneralParam.GetString("RegionalOptions", "CountryISOCode2", "MX"); }
    }
    public static bool WGDBInitialized { get; set; }
    /// <summary>
    /// Keeps its previous value when Init is called with a negative id.
    /// </summary>
    public static int LanguageId { get; internal set; }
    public static string LanguageDB { get; internal set; }

    public static void Init(string cultureName)
    {
      Init(-1, cultureName, false);
    }
    
    /// <summary>
    /// Copies each "&lt;culture&gt;_WELVOLIA.Common.resources.dll" in the working directory into a
    /// "&lt;culture&gt;" subfolder, once per process. It then recreates the resource manager and
    /// the cultures. An invalid culture name falls back to "en".
    /// </summary>
    public static void Init(int languageId, string cultureName, Boolean neutralLanguage)
    {
      if(languageId >=0){
        LanguageId = languageId;
      }
      LanguageDB = cultureName;
      // avoid affecting functionality in Local applications when using new format culture

      if ( neutralLanguage )
        m_folders_created = true;
      
      // Each physics folder of each language must be created.
      // The WELVOLIA.Common.resources.dll file of the language install folder is copied from the language folder.
      // It is the only way of putting a language subfolder when it is not the actual culture.
      // It is necessary to workaround-it because the (new) framework does not behave this way. 
      if ( ! m_folders_created )
      {
        String _target_file;
        String _target_directory;
        String _target_directory_aux;
        String [] _folders;

        const Int32 NUM_TRIES = 3;
        const Int32 WAIT_TIME_TRIES_MS = 500;

        _folders = Directory.GetFiles(Directory.GetCurrentDirectory(), "*_WELVOLIA.Common.resources.dll");

        foreach (String _source_file in _folders)
        {
          // The prefix before the suffix is the full path of the culture folder, for example
          // "...\es_WELVOLIA.Common.resources.dll" gives "...\es".
          _target_directory = _source_file.Substring(0, _source_file.IndexOf("_WELVOLIA.Common.resources.dll"));
          _target_file = _target_directory + "\\WELVOLIA.Common.resources.dll";

          // Create physics folder.
          Directory.CreateDirectory(_target_directory);

          // Up to 3 tries, 500 ms apart. A failed copy renames the locked target to a random .TMP
          // name so the next try can write a fresh file. The last failed try is ignored silently.
          for (Int32 _retry = 0; _retry < NUM_TRIES; _retry++)
          {
            if (_retry > 0)
            {
              Thread.Sleep(WAIT_TIME_TRIES_MS);
            }

            // Overwrite the only file, to use its language resources by the application.
            try
            {
              File.Copy(_source_file, _target_file, true);
              break;

            }
            catch
            {
              if (_retry < NUM_TRIES - 1)
              {
                // Rename old file.
                try
                {
                  _target_directory_aux = _target_directory + "\\WELVOLIA_RESOURCE_" + Path.GetRandomFileName() + ".TMP";
                  File.Move(_target_file, _target_directory_aux);
                }
                catch
                {

                }
              }
            }
          }

          // Delete old files, if it is possible. These files will be deleted in the next language change.
          foreach (String _target_file_delete in Directory.GetFiles(_target_directory, "WELVOLIA_RESOURCE_*.TMP"))
          {
            try
            {
              File.Delete(_target_file_delete);
            }
            catch
            {

            }
          }
        }
      
        m_folders_created = true;
      }

      if (m_resource_manager != null)
      {
        // Frees the cached resource sets so the newly copied satellite files are read.
        m_resource_manager.ReleaseAllResources();
        m_resource_manager = null;
      }

      m_resource_manager = new ResourceManager("WELVOLIA.Common.Resources.Resource", Assembly.GetExecutingAssembly());

      try
      {
        m_culture_info = new CultureInfo(cultureName);
      }
      catch
      {
        cultureName = "en";
        m_culture_info = new CultureInfo(cultureName);
      }
      // The two-letter culture is the second lookup step, so "es-MX" falls back to "es".
      m_short_culture_info = new CultureInfo(m_culture_info.TwoLetterISOLanguageName);
      m_compare_info = CompareInfo.GetCompareInfo(cultureName);
    }

    public static String String(String Name)
    {
      Boolean _found;

      return String(Name, out _found);
    }
    
    /// <summary>
    /// A voucher-mode variant "Mxx-Name" takes priority when the database is initialized and
    /// Cashier.Voucher Mode is above 0. Otherwise, or when no variant exists, it falls back to the
    /// plain name.
    /// </summary>
    public static String String(String Name, out Boolean Found)
    {
      String _aux_str;
      Int32 _voucher_mode;

      Found = false;
      _aux_str = null;

      if (WGDBInitialized)
      {
        if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "Mode"), out _voucher_mode))
        {
          _voucher_mode = 0;
        }
      
        if (_voucher_mode > 0)
        {
          // Always try to use the specific mode resource, if not, use the default name without mode
          //  Ej: Cashier/Voucher/Mode = 2, Name = "Cashier.Voucher"
          // - First try with name: "M02-Cashier.Voucher"
          // - Second try with name: "Cashier.Voucher"
          String _changed_name;

          _changed_name = "M" + _voucher_mode.ToString("00") + "-" + Name;
          
          try
          {
            _aux_str = m_resource_manager.GetString(_changed_name, m_culture_info);
            if (_aux_str != null)
            {
              Found = true;
              return _aux_str;
            }

            _aux_str = m_resource_manager.GetString(_changed_name, m_short_culture_info);
            if (_aux_str != null)
            {
              Found = true;
              return _aux_str;
            }
          }
          catch { }
        }
      }
      
      return StringNoVoucherMode(Name, out Found);
    }

    public static String String(String Name, params Object[] list)
    {
      Boolean _found;

      return String(Name, out _found, list);
    }

    public static String String(String Name, out Boolean Found, params Object[] list)
    {
      Int32 _idx = 0;
      String _text;
      String _param;

      Found = false;
      if (WGDBInitialized)
      {
        _text = Resource.String(Name, out Found);
      }
      else
      {
        _text = Resource.StringNoVoucherMode(Name, out Found);
      }

      _idx = 0;
      foreach (Object _object in list)
      {
        _param = "@p" + _idx.ToString();
        String _aux_str = "";
        try
        {
          _aux_str = _object.ToString();
        }
        catch { }
        _text = _text.Replace(_param, _aux_str);
        _idx++;
      }

      return _text;
    }

    public static String StringNoVoucherMode(String Name)
    {
      Boolean _found;

      return StringNoVoucherMode(Name, out _found);
    }

    /// <summary>
    /// Never returns null. A missing key yields a "String '&lt;Name&gt;' not found." message with
    /// Found false.
    /// </summary>
    public static String StringNoVoucherMode(String Name, out Boolean Found)
    {
      String _aux_str;
      Found = false;

      _aux_str = null;
      try
      {

        _aux_str = m_resource_manager.GetString(Name, m_culture_info);
        if (_aux_str != null)
        {
          Found = true;
          return _aux_str;
        }


        _aux_str = m_resource_manager.GetString(Name, m_short_culture_info);
        if (_aux_str != null)
        {
          Found = true;
          return _aux_str;
        }

      }
      catch
      { }

      return "String '" + Name + "' not found.";
    }

    public static String String_En(String Name)
    {
      return m_resource_manager.GetString(Name, m_culture_info_en);
    }

    /// <summary>
    /// Lookup order is full culture, then two-letter culture, then the invariant resources. The
    /// result is null when the image is absent, and a resource of another type makes the cast
    /// throw.
    /// </summary>
    public static Bitmap Image(String ImageName)
    {
      Bitmap _bmp = null;

      _bmp = (Bitmap)m_resource_manager.GetObject(ImageName, m_culture_info);
      if (_bmp == null)
      {
        _bmp = (Bitmap)m_resource_manager.GetObject(ImageName, m_short_culture_info);
      }
      if (_bmp == null)
      {
        _bmp = (Bitmap)m_resource_manager.GetObject(ImageName);
      }

      return _bmp;
    }

    public static MemoryStream MemoryStream(String Name)
    {
      MemoryStream ms = null;

      byte[] bytes = null;
      bytes = (byte[])m_resource_manager.GetObject(Name, m_culture_info);
      if (bytes == null)
      {
        bytes = (byte[])m_resource_manager.GetObject(Name, m_short_culture_info);
      }
      if (bytes == null)
      {
        bytes = (byte[])m_resource_manager.GetObject(Name);
      }

      if (bytes != null)
      {
        ms = new MemoryStream(bytes);
      }

      return ms;
    }

    /// <summary>
    /// Before Init, this defaults to English comparison rules.
    /// </summary>
    public static CompareInfo GetCompareInfo()
    {
      if (m_compare_info == null)
      {
        m_compare_info = CompareInfo.GetCompareInfo("en");
      }

      return m_compare_info;
    }
  }
}
