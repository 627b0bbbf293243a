/*
 * Static helpers with no shared state: Base64 text of deflated UTF-8, deletion of old log files,
 * wrap-aware elapsed milliseconds from Environment.TickCount, listings of assembly names and
 * versions, and conversion of a typed sequence into a DataTable. WaitableQueue uses
 * GetElapsedTicks to compute how much of a timeout remains.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Utilities
{

  // PURPOSE: General tools

  public static class Tools
  {
    //------------------------------------------------------------------------------
    // PURPOSE : Deflate a string 
    //
    //  PARAMS:
    //      - INPUT:
    //              - StringToDeflate
    //
    //      - OUTPUT:
    //              - DeflatedString
    //
    // RETURNS :
    //
    public static void DeflateString(String StringToDeflate, out String DeflatedString)
    {
      Byte[] _buffer;
      MemoryStream _raw_stream;

      _buffer = Encoding.UTF8.GetBytes(StringToDeflate);

      _raw_stream = new MemoryStream();

      // leaveOpen is true so that _raw_stream stays readable after the deflate stream is closed;
      // Close must come before reading so the compressor flushes its final block.
      using (System.IO.Compression.DeflateStream gzip = new System.IO.Compression.DeflateStream(_raw_stream, CompressionMode.Compress, true))
      {
        gzip.Write(_buffer, 0, _buffer.Length);
        gzip.Close();

        // GetBuffer returns the whole internal array, which can be longer than the data, so only
        // the first Length bytes are encoded.
        DeflatedString = Convert.ToBase64String(_raw_stream.GetBuffer(), 0, (int)_raw_stream.Length);
      }

    } // DeflateString

    //------------------------------------------------------------------------------
    // PURPOSE : History Log Files cleaning 
    //
    //  PARAMS:
    //      - INPUT:
    //              - LogPath
    //              - MaskFile
    //              - NumDays
    //
    // RETURNS :
    //
    public static void ClearHistoryLogFiles(String LogPath, String MaskFile, Int32 NumDays)
    {

      // Any failure, such as a missing directory or a locked file, ends the cleanup silently and
      // leaves the remaining files in place.
      try
      {
        DirectoryInfo _dir = new DirectoryInfo(LogPath);
        foreach (FileInfo file_info in Array.FindAll<FileInfo>(_dir.GetFiles(MaskFile), delegate(FileInfo file_info)
                                          {
                                            // A file is deleted once its last write is more than
                                            // NumDays old; with NumDays 7, a file written eight
                                            // days ago goes and one written six days ago stays.
                                            return file_info.LastWriteTime.AddDays(NumDays) < DateTime.Now;
                                          }))
        {
          file_info.Delete();
        }
      }
      catch
      {
      }

    } // ClearHistoryLogFiles

    // ---------------------------------------------------------
    // Purpose: Tick count functions. 
    //
    public static Int32 GetTickCount()
    {
      // Milliseconds since system start as a signed 32-bit value, which wraps from int.MaxValue to
      // int.MinValue after about 24.9 days.
      return Environment.TickCount;
    }

    public static Int64 GetElapsedTicks(Int32 FirstTick)
    {
      return GetElapsedTicks(FirstTick, Tools.GetTickCount());
    }

    public static Int64 GetElapsedTicks(Int32 FirstTick, Int32 LastTick)
    {
      Int64 _rc;

      _rc = LastTick;
      // A smaller LastTick means the counter wrapped in between, so 2^32 is added first; FirstTick
      // 2147483640 and LastTick -2147483646 give -2147483646 + 4294967296 - 2147483640 = 10.
      if (LastTick < FirstTick)
      {
        _rc += 0x0FFFFFFFF;
        _rc++;
      }

      _rc -= FirstTick;
      if (_rc < 0)
      {
        _rc = 0;
      }

      return _rc;
    }

    public static String GetCallingAssemblyVersion()
    {
      string _sb_message;
      try
      {
        Assembly _assembly;
        AssemblyName _assembly_name;
        System.Diagnostics.FileVersionInfo _file_info;

        // GetCallingAssembly yields the assembly whose method called this one, not this library's
        // assembly.
        _assembly = Assembly.GetCallingAssembly();
        _assembly_name = _assembly.GetName();
        _file_info = System.Diagnostics.FileVersionInfo.GetVersionInfo(_assembly.Location);

        // Columns are padded to fixed widths so lines align; any failure, such as a null product
        // version, is returned as a message instead of thrown.
        _sb_message = String.Format("{0}, {1}, {2}, {3}",
                                              _assembly_name.Name.PadRight(32), _assembly_name.Version.ToString().PadRight(15),
                                              _file_info.ProductVersion.PadRight(30),
                                              _assembly.Location);

      }
      catch (Exception _ex)
      {
        _sb_message = "Failed to get calling assembly. Exception: " + _ex.Message;
      }

      return _sb_message;
    }

    public static String GetAllAssemblyVersion()
    {
      System.Text.StringBuilder _sb_message;
      _sb_message = new System.Text.StringBuilder();


      _sb_message.AppendLine("Loaded Assemblies:");

      try
      {
        List<String> _assemblies_ordered;
        String _code_base;
        string _exec_dir;

        // This library's directory is normalised through DirectoryInfo so it can be stripped as a
        // prefix from each assembly location below.
        _exec_dir = Assembly.GetExecutingAssembly().Location;
        _exec_dir = System.IO.Path.GetDirectoryName(_exec_dir);
        _exec_dir = new System.IO.DirectoryInfo(_exec_dir).FullName;

        _assemblies_ordered = new List<string>();
        foreach (Assembly _assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          AssemblyName _assembly_name;

          _assembly_name = _assembly.GetName();

          // Assemblies are left out by name prefix, so only those outside these three prefixes are
          // listed.
          if (_assembly_name.Name.StartsWith("System") || _assembly_name.Name.StartsWith("Microsoft")
             || _assembly_name.Name.StartsWith("mscorlib"))
          {
            continue;
          }
          // Both values keep the IsDynamic placeholder when reading the location or its version
          // throws.
          _code_base = "IsDynamic";
          String _file_version = "IsDynamic";
          try { _code_base = _assembly.Location; }
          catch { }
          try { _file_version = System.Diagnostics.FileVersionInfo.GetVersionInfo(_assembly.Location).ProductVersion.PadRight(30); }
          catch { }

          // Locations under that directory are shown relative to it; others stay absolute.
          if (_code_base.StartsWith(_exec_dir))
          {
            _code_base = _code_base.Substring(_exec_dir.Length);
          }


          _assemblies_ordered.Add(String.Format("{0}, {1}, {2}, {3}",
                                                _assembly_name.Name.PadRight(32), _assembly_name.Version.ToString().PadRight(15),
                                                _file_version, _code_base));
        }

        // Sorting the formatted lines orders them by assembly name, because the padded name comes
        // first.
        _assemblies_ordered.Sort();

        foreach (String _line in _assemblies_ordered)
        {
          _sb_message.AppendLine(_line);
        }
      }
      catch (Exception _ex)
      {
        _sb_message.AppendLine("Failed to get assemblies. Exception: " + _ex.Message);
      }

      return _sb_message.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : A table with one column per public property of the items and one row per item
    //           (null values as DBNull), so a query's result reads as a DataTable.
    //
    // RETURNS : Null for no result.
    //
    public static DataTable ConvertLinqResultToDatatable<T>(IEnumerable<T> Result)
    {
      DataTable _table;
      PropertyInfo[] _properties;
      DataRow _row;

      if (Result == null)
      {
        return null;
      }

      _table = new DataTable(typeof(T).Name);
      _properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

      foreach (PropertyInfo _property in _properties)
      {
        // DataColumn does not accept Nullable<T>, so an int? property becomes an int column, and
        // its nulls are stored as DBNull.
        _table.Columns.Add(_property.Name, Nullable.GetUnderlyingType(_property.PropertyType) ?? _property.PropertyType);
      }

      foreach (T _item in Result)
      {
        _row = _table.NewRow();

        foreach (PropertyInfo _property in _properties)
        {
          _row[_property.Name] = _property.GetValue(_item, null) ?? DBNull.Value;
        }

        _table.Rows.Add(_row);
      }

      return _table;
    } // ConvertLinqResultToDatatable
  }
}
