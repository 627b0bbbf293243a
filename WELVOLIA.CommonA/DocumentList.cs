/*
 * Wraps named byte blobs as immutable documents and packs a whole document list into one byte
 * array and back. ConvertToBinary builds a "PackedFile" DataSet table with one row per document,
 * Deflate-compresses each row's content only when that makes it smaller, and serializes the
 * DataSet with BinaryFormatter. CreateFromBinary reverses this, expanding the rows marked Deflate
 * and rebuilding ReadOnlyDocument instances. The list can also be written to disk as one file per
 * document, searched by name and measured by total content size.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
 
namespace WELVOLIA.CommonA
{
  /// <summary>
  /// Equality is by name plus byte-for-byte content; the hash mixes content length and name, so
  /// documents equal under Equals hash alike.
  /// </summary>
  public class ReadOnlyDocument : IDocument, IEquatable<IDocument>
  {
    private readonly string _name;
    private readonly byte[] _content;

    public ReadOnlyDocument(String Name, Byte[] Content)
    {
      _name = Name;
      _content = Content;
    }

    /// <summary>
    /// Copies the stream's full length from its underlying buffer, whatever its current position,
    /// and leaves the stream positioned at its end.
    /// </summary>
    public ReadOnlyDocument(String Name, MemoryStream MemStream)
    {
      _name = Name;
      MemStream.Seek(0, SeekOrigin.End);
      _content = new Byte[MemStream.Position];
      Array.Copy(MemStream.GetBuffer(), _content, _content.Length);
    }

    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// A null content reads as an empty array, so Equals and callers never see null from here.
    /// </summary>
    public byte[] Content
    {
      get
      {
        if (_content == null)
        {
          return new byte[0];
        }
        return _content;
      }
    }

    // Use this method to determine if two documents are equal
    public bool Equals(IDocument other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }

      // Check properties
      if (!String.Equals(Name, other.Name))
      {
        return false;
      }

      // Both arrays come through the Content property, so a null content on either side compares
      // as empty; for example, null against a zero-length array gives equal.
      byte[] _my_content = Content;
      byte[] _other_content = other.Content;
      if (ReferenceEquals(_other_content, null) || _my_content.Length != _other_content.Length)
      {
        return false;
      }

      for (int _idx = 0; _idx < _my_content.Length; _idx++)
      {
        if (_my_content[_idx] != _other_content[_idx])
        {
          return false;
        }
      }

      return true;
    }

    public override int GetHashCode()
    {
      int hash = 17;

      // Null and empty content both leave the hash at 17, matching Equals, which treats them as
      // equal.
      if (_content != null)
      {
        hash ^= _content.Length;
      }
      
      if (_name != null)
      {
        hash = hash * 31 + _name.GetHashCode();
      }
      return hash;
    }
  } // Document

  public class DocumentList : WELVOLIA.Common.DocumentList
  {
    /// <summary>
    /// The DeflateStream is opened with leaveOpen true so that closing it flushes the final
    /// compressed block while _dest_stream stays readable. Position then equals the compressed
    /// length.
    /// </summary>
    private static byte[] Compress(byte[] ExpandedBuffer)
    {
      byte[] _compressed_buffer;

      using (MemoryStream _dest_stream = new MemoryStream())
      {
        using (DeflateStream _comp_stream = new DeflateStream(_dest_stream, CompressionMode.Compress, true))
        {
          _comp_stream.Write(ExpandedBuffer, 0, ExpandedBuffer.Length);
          _comp_stream.Close();
        }

        _compressed_buffer = new byte[_dest_stream.Position];
        Array.Copy(_dest_stream.GetBuffer(), _compressed_buffer, _compressed_buffer.Length);
      }

      return _compressed_buffer;
    } // Compress

    private static byte[] Expand(byte[] CompressedBuffer)
    {
      Int32 _num_read;
      Byte[] _aux_buffer;
      Byte[] _expanded_buffer;

      _aux_buffer = new Byte[64 * 1024];
      _expanded_buffer = null;
      using (MemoryStream _dest_stream = new MemoryStream())
      {
        using (MemoryStream _source_stream = new MemoryStream(CompressedBuffer, 0, CompressedBuffer.Length))
        {
          using (DeflateStream _decomp_stream = new DeflateStream(_source_stream, CompressionMode.Decompress))
          {
            // Reads in 64 KB chunks until Read returns 0; the final pass writes zero bytes, which
            // is harmless.
            do
            {
              _num_read = _decomp_stream.Read(_aux_buffer, 0, _aux_buffer.Length);
              _dest_stream.Write(_aux_buffer, 0, _num_read);
            } while (_num_read > 0);

            _decomp_stream.Close();
          }
        }

        _expanded_buffer = new Byte[_dest_stream.Position];
        Array.Copy(_dest_stream.GetBuffer(), _expanded_buffer, _expanded_buffer.Length);
      }

      return _expanded_buffer;
    } // Expand

    /// <summary>
    /// Expects a DataSet serialized by ConvertToBinary with a "PackedFile" table. Only Name,
    /// Content and CompressionMethod are read; Size, CompressedSize and SHA1 are ignored here.
    /// Deserialization errors are rethrown to the caller after the stream is released.
    /// </summary>
    static public DocumentList CreateFromBinary(byte[] BinaryDocumentList)
    {
      BinaryFormatter _bin_formatter;
      IDocument _new_doc;
      DataSet _input_data;
      DataTable _input_table;
      MemoryStream _input_memory_stream;

      DocumentList _output_doclist;

      _output_doclist = new DocumentList();

      _input_memory_stream = new MemoryStream(BinaryDocumentList);
      try
      {
        _bin_formatter = new BinaryFormatter();
        _input_data = (DataSet)_bin_formatter.Deserialize(_input_memory_stream);
      }
      catch (Exception _ex)
      {
        throw _ex;
      }
      finally
      {
        _input_memory_stream.Close();
        _input_memory_stream.Dispose();
        _input_memory_stream = null;
      }

      _input_table = _input_data.Tables["PackedFile"];

      foreach (DataRow _datarow in _input_table.Rows)
      {
        String _name;
        Byte[] _content;

        _name = (String)_datarow["Name"];
        _content = (Byte[])_datarow["Content"];

        // Rows marked None hold the content as stored and are used unchanged.
        if ((DocumentList.CompressionMethod)_datarow["CompressionMethod"] == DocumentList.CompressionMethod.Deflate)
        {
          _content = DocumentList.Expand(_content);
        }

        _new_doc = new ReadOnlyDocument(_name, _content);
        _output_doclist.Add(_new_doc);
      }

      return _output_doclist;
    } // CreateFromBinary

    /// <summary>
    /// Produces the byte layout that CreateFromBinary reads and that TableDocuments stores in
    /// DOC_DATA.
    /// </summary>
    public byte[] ConvertToBinary()
    {
      DataTable _dt;
      DataSet _outputData;
      DocumentList.CompressionMethod _used_compression;

      _used_compression = CompressionMethod.None;
      _outputData = new DataSet("PackedFileList");
      _dt = _outputData.Tables.Add("PackedFile");
      _dt.Columns.Add("Name", Type.GetType("System.String"));
      _dt.Columns.Add("Size", Type.GetType("System.Int64"));
      _dt.Columns.Add("CompressionMethod", _used_compression.GetType());
      _dt.Columns.Add("CompressedSize", Type.GetType("System.Int64"));
      _dt.Columns.Add("Content", Type.GetType("System.Byte[]"));
      _dt.Columns.Add("SHA1", Type.GetType("System.Byte[]"));

      foreach (IDocument _doc in this)
      {
        Byte[] _expanded_buffer;
        Byte[] _compressed_buffer;
        Byte[] _sha1;
        DataRow _new_datarow;

        // Deflate is kept only when strictly smaller. For example, 100 bytes that compress to 120
        // are stored raw with None, and 100 that compress to 100 are also stored raw.
        _used_compression = CompressionMethod.Deflate;
        _expanded_buffer = _doc.Content;
        _compressed_buffer = DocumentList.Compress(_expanded_buffer);
        if (_compressed_buffer.Length >= _expanded_buffer.Length)
        {
          _used_compression = CompressionMethod.None;
          _compressed_buffer = _expanded_buffer;
        }

        // The hash covers the uncompressed bytes, and Size records their length, so both describe
        // the document rather than the stored form.
        _sha1 = SHA1.Create().ComputeHash(_expanded_buffer);

        _new_datarow = _dt.NewRow();
        _new_datarow["Name"] = _doc.Name;
        _new_datarow["Size"] = (Int64)_expanded_buffer.Length;
        _new_datarow["CompressionMethod"] = _used_compression;
        _new_datarow["CompressedSize"] = (Int64)_compressed_buffer.Length;
        _new_datarow["Content"] = _compressed_buffer;
        _new_datarow["SHA1"] = _sha1;

        _dt.Rows.Add(_new_datarow);
      }

      Byte[] _output_buffer;

      using (MemoryStream _output_memory_stream = new MemoryStream())
      {
        BinaryFormatter _bin_formatter = new BinaryFormatter();

        // Binary remoting format makes the DataSet serialize its rows in binary form rather than
        // as XML inside the BinaryFormatter payload.
        _outputData.RemotingFormat = System.Data.SerializationFormat.Binary;
        _bin_formatter.Serialize(_output_memory_stream, _outputData);

        _output_buffer = new Byte[_output_memory_stream.Position];
        Array.Copy(_output_memory_stream.GetBuffer(), _output_buffer, _output_buffer.Length);
      }

      return _output_buffer;
    } // ConvertToBinary

    /// <summary>
    /// Writes each document to a file named after the document in the folder Path, overwriting any
    /// existing file. It stops with false at the first document that fails, leaving earlier files
    /// written, and that inner failure skips the END ERROR log line.
    /// </summary>
    public Boolean Save(String Path)
    {
      Misc.WriteLog(String.Format("Documents.Save - BEGIN"), Log.Type.Message);
      try
      {
        foreach (WELVOLIA.Common.IDocument _doc in (WELVOLIA.Common.DocumentList)this)
        {
          String _path = System.IO.Path.Combine(Path, _doc.Name);

          try
          {
            Misc.WriteLog(String.Format("Documents.Save - write document _path: {0}", _path), Log.Type.Message);
            using (FileStream _fs = new FileStream(_path, FileMode.Create, FileAccess.Write))
            {
              _fs.Write(_doc.Content, 0, _doc.Content.Length);
              _fs.Close();
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);

            return false;
          }
        }

        Misc.WriteLog(String.Format("Documents.Save - END OK"), Log.Type.Message);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      Misc.WriteLog(String.Format("Documents.Save - END ERROR"), Log.Type.Message);

      return false;
    } // Save

    /// <summary>
    /// Matches by exact, case-sensitive name and returns the first match. Document stays null when
    /// nothing matches.
    /// </summary>
    public Boolean Find(String Name, out IDocument Document)
    {
      Document = null;
      foreach (IDocument _doc in (WELVOLIA.Common.DocumentList)this)
      {
        if (_doc.Name.Equals(Name))
        {
          Document = _doc;
          return true;
        }
      }

      return false;
    } // Find

    /// <summary>
    /// Unlike Find, this matches when any document name contains Name as a substring; for example,
    /// "scan" matches "id_scan_front.jpg".
    /// </summary>
    public Boolean Contains(String Name)
    {
      foreach (IDocument _doc in (WELVOLIA.Common.DocumentList)this)
      {
        if (_doc.Name.Contains(Name))
        {
          return true;
        }
      }

      return false;
    } // Contains

    /// <summary>
    /// Sums the uncompressed content lengths of all documents; an empty list gives 0.
    /// </summary>
    public Int32 Length()
    {
      Int32 _length = 0;

      if (((WELVOLIA.Common.DocumentList)this).Count > 0)
      {
        foreach (IDocument _doc in (WELVOLIA.Common.DocumentList)this)
        {
          _length += _doc.Content.Length;
        }
      }

      return _length;
    }

    /// <summary>
    /// Reads the configured limit from general parameter group "Cashier.Scan", key
    /// "MaxSizeAllDocuments".
    /// </summary>
    public static Int32 GetMaxSizeAllowedForAllDocuments()
    {
      Int32 _ret;

      _ret = GeneralParam.GetInt32("Cashier.Scan", "MaxSizeAllDocuments");

      return _ret;
    }

  } // DocumentList
}
