/*
 * Represents one row of the PLAYER_LEVEL_ICONS table: it loads all rows and decodes their Base64
 * images to bitmaps, updates a row's text and level fields, and writes the icons out as PNG files.
 * Reads go through DB_GetPlayerLevelIcons, which runs the select and maps each row via
 * PlayerLevelIconMappFromSqlReader and DB_PlayerLevelIconDataMapper. Writes go through Save,
 * DB_Save and DB_Update inside a DB_TRX transaction. DB_DownloadLevelIcons walks the
 * TypePlayerLevel values in order and saves one numbered file per level found. Levels are bit
 * flags, so one object can carry several; AddLevel combines them and ExistsLevelInMask tests them.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WELVOLIA.Common.InTouch;

#endregion //Using

namespace WELVOLIA.Common
{
  public class PlayerLevelIcon
  {
    #region Enums

    /// <summary>
    /// Flags lets values be OR-ed together; each level uses one bit of the second byte, so LEVEL_01
    /// | LEVEL_03 gives 0x0500 (1280).
    /// </summary>
    [Flags]
    public enum TypePlayerLevel
    {
      NONE = 0x0000,
      LEVEL_01 = 0x0100, // 00000001 00000000 (1, 256))
      LEVEL_02 = 0x0200, // 00000010 00000000 (2, 512)
      LEVEL_03 = 0x0400, // 00000100 00000000 (4, 1024)
      LEVEL_04 = 0x0800, // 00001000 00000000 (8, 2048)
    }

    public enum TypeIcon
    {
      TYPE_ZERO = 0,
      TYPE_ONE = 1,
      TYPE_TWO = 2,
      TYPE_THREE = 3
    }

    #endregion Enums

    #region Constants

    /// <summary>
    /// Ordinal positions of the columns in DB_LevelIconQuery_Select; they must follow the SELECT
    /// list order, or the mapper reads the wrong column or type.
    /// </summary>
    private const int DB_PLI_ID = 0;
    private const int DB_PLI_INDEX = 1;
    private const int DB_PLI_NAME = 2;
    private const int DB_PLI_LEVEL = 3;
    private const int DB_PLI_NLS = 4;
    private const int DB_PLI_ICON = 5;

    /// <summary>
    /// Marks Id and Index of an object that was not read from the database; Reset puts Id back to
    /// this value.
    /// </summary>
    public const int DEFAULT_ID_VALUE = -1;
    public const int DEFAULT_INT_VALUE = 0;

    #endregion Constants

    #region Members

    public int Id { get; set; }

    public int Index { get; set; }

    public string Name { get; set; }

    public TypePlayerLevel Level { get; set; }

    public int NLSid { get; set; }

    /// <summary>
    /// Holds the decoded bitmap; Clone copies only this reference, so a clone and its source share
    /// the same Image object.
    /// </summary>
    public Image Icon { get; set; }

    #endregion //Members

    #region Constructors

    public PlayerLevelIcon()
    {
      Id = DEFAULT_ID_VALUE;
      Index = DEFAULT_ID_VALUE;
      Name = string.Empty;
      Level = TypePlayerLevel.NONE;
      NLSid = DEFAULT_INT_VALUE;
      Icon = null;
    }

    #endregion //constructor

    #region Methods

    /// <summary>
    /// Opens its own DB_TRX only to read and never commits it; returns null when the read fails and
    /// an empty list when the table has no rows.
    /// </summary>
    public List<PlayerLevelIcon> GetAllPlayerLevelIcon()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetPlayerLevelIcons(_db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// ORs the given flag into the current level, so repeating a value changes nothing and existing
    /// bits are never cleared.
    /// </summary>
    public void AddLevel(TypePlayerLevel Level)
    {
      this.Level = this.Level | Level;
    }

    /// <summary>
    /// Commits only when the update affected exactly one row; any other outcome returns false, and
    /// the DB_TRX is disposed without a commit call.
    /// </summary>
    public virtual Boolean Save()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (Save(_db_trx.SqlTransaction))
        {
          return _db_trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Runs within the caller's transaction and leaves committing to the caller; subclasses can
    /// override DB_Save to change what is written.
    /// </summary>
    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }

    public PlayerLevelIcon Clone()
    {
      return new PlayerLevelIcon
      {
        Id = this.Id,
        Index = this.Index,
        Name = this.Name,
        Level = this.Level,
        NLSid = this.NLSid,
        Icon = this.Icon,
      };
    }

    /// <summary>
    /// Only Id returns to its default; Index, Name, Level, NLSid and Icon keep their values.
    /// </summary>
    public virtual void Reset()
    {
      this.Id = DEFAULT_ID_VALUE;
    }

    public Boolean DownloadLevelIcons(String DestinationPath)
    {
      return DB_DownloadLevelIcons(DestinationPath);
    }

    /// <summary>
    /// Decodes the Base64 text from the PLI_ICON column; invalid Base64 or bytes that are not an
    /// image throw, and the mapper catches that.
    /// </summary>
    private Image Base64ToImage(string base64String)
    {
      byte[] imageBytes = Convert.FromBase64String(base64String);
      using (MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
      {
        // The image is copied into a new bitmap so it does not depend on the stream disposed on
        // return.
        using (Image _img = Image.FromStream(ms, false, false))
        {
          return new Bitmap(_img);
        }
      }
    }

    /// <summary>
    /// Builds the file name by plain concatenation, so DestinationPath must end with a directory
    /// separator; "icons/" with Index 2 gives "icons/LEVEL_2.png". Any exception, including a null
    /// Icon, is logged and yields false.
    /// </summary>
    private bool SaveLevelIcon(String DestinationPath, PlayerLevelIcon PlayerLevelIcon, Int32 Index)
    {
      string _file_icon;
      Boolean _saved = false;

      try
      {
        _file_icon = string.Format("{0}LEVEL_{1}.png", DestinationPath, Index);

        // Deleting first means an old file is removed even if the new save fails afterwards.
        DeleteOldIcon(_file_icon);
        if (!Directory.Exists(DestinationPath))
        {
          Directory.CreateDirectory(DestinationPath);
        }

        PlayerLevelIcon.Icon.Save(_file_icon, ImageFormat.Png);

        _saved = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return _saved;
    }

    private void DeleteOldIcon(String File)
    {
      if (System.IO.File.Exists(File))
      {
        System.IO.File.Delete(File);
      }
    }
    #endregion Methods

    #region DB

    /// <summary>
    /// Reads all the player level icons
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns>Player level icons</returns>
    private List<PlayerLevelIcon> DB_GetPlayerLevelIcons(SqlTransaction SqlTrx)
    {
      List<PlayerLevelIcon> _player_level_icons;
      PlayerLevelIcon _player_level_icon = new PlayerLevelIcon();

      _player_level_icons = new List<PlayerLevelIcon>();

      try
      {
        // The command is given both the connection and its transaction, as SqlCommand requires
        // when the connection has an open transaction.
        using (SqlCommand _sql_cmd = new SqlCommand(DB_LevelIconQuery_Select(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {

            while (_reader.Read())
            {
              _player_level_icon = PlayerLevelIconMappFromSqlReader(_reader, SqlTrx);
              if (_player_level_icon != null)
              {
                _player_level_icons.Add(_player_level_icon);
              }
            }
          }

          return _player_level_icons;
        }

      }
      catch (Exception _ex)
      {
        Log.Error("PlayerLevelIcon.DB_GetPlayerLevelIcons --> Error on read PlayerLevelIcon");
        Log.Exception(_ex);
      }

      // Any failure while reading discards the rows already collected and returns null, so callers
      // must check for null, not only for an empty list.
      return null;
    }

    private Boolean DB_PlayerLevelIconDataMapper(SqlDataReader SqlReader)
    {
      // Fills this instance from the reader's current row.
      return DB_PlayerLevelIconDataMapper(this, SqlReader);
    }

    /// <summary>
    /// Mapping From DataReader to PlayerLevelIcon
    /// </summary>
    /// <param name="SqlReader"></param>
    /// <returns></returns>
    private Boolean DB_PlayerLevelIconDataMapper(PlayerLevelIcon LevelIcon, SqlDataReader SqlReader)
    {
      // Fields are assigned in order. A failure part-way, such as a NULL column or bad image data,
      // leaves earlier fields set and later ones at their defaults, and the caller learns of it
      // only through the false result.
      try
      {
        LevelIcon.Id = SqlReader.GetInt32(DB_PLI_ID);
        LevelIcon.Index = SqlReader.GetInt32(DB_PLI_INDEX);
        LevelIcon.Name = SqlReader.GetString(DB_PLI_NAME);
        // The stored integer is cast without a range check, so a combined mask such as 768 becomes
        // LEVEL_01 | LEVEL_02.
        LevelIcon.Level = (TypePlayerLevel)SqlReader.GetInt32(DB_PLI_LEVEL);
        LevelIcon.NLSid = SqlReader.GetInt32(DB_PLI_NLS);
        LevelIcon.Icon = Base64ToImage(SqlReader.GetString(DB_PLI_ICON));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_PlayerLevelIconDataMapper");
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Loads a PlayerLevelIcon from the DataReader
    /// </summary>
    /// <param name="SqlReader"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private PlayerLevelIcon PlayerLevelIconMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      PlayerLevelIcon _level = new PlayerLevelIcon();

      // A row that fails to map is logged but still returned as a partly filled object, so it is
      // added to the result list.
      if (!DB_PlayerLevelIconDataMapper(_level, SqlReader))
      {
        Log.Error(String.Format("InTouchPallete.InTouchPalleteMappFromSqlReader -> Error on load InTouchPalleteId: {0}", SqlReader.GetInt32(DB_PLI_ID)));
      }

      return _level;
    }

    /// <summary>
    /// Query for PLAYER_LEVEL_ICONS update
    /// </summary>
    /// <returns></returns>
    private String DB_Update_Query()
    {
      // PLI_ICON is not in the SET list, so saving never writes the image; @pNivel carries the
      // level mask.
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine(" UPDATE   PLAYER_LEVEL_ICONS    ");
      _sql_txt.AppendLine("    SET   PLI_NAME    = @pName  ");
      _sql_txt.AppendLine("        , PLI_INDEX   = @pIndex ");
      _sql_txt.AppendLine("        , PLI_LEVEL   = @pNivel ");
      _sql_txt.AppendLine("        , PLI_NLS_ID  = @pNLSId ");
      _sql_txt.AppendLine("  WHERE   PLI_ID      = @pId    ");

      return _sql_txt.ToString();
    }

    /// <summary>
    /// Query for selecting all the player level icons
    /// </summary>
    /// <returns></returns>    
    private String DB_LevelIconQuery_Select()
    {
      StringBuilder _sql_txt;

      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("    SELECT   PLI_ID                   ");
      _sql_txt.AppendLine("           , PLI_INDEX                ");
      _sql_txt.AppendLine("           , PLI_NAME                 ");
      _sql_txt.AppendLine("           , PLI_LEVEL                ");
      _sql_txt.AppendLine("           , PLI_NLS_ID               ");
      _sql_txt.AppendLine("           , PLI_ICON                 ");
      _sql_txt.AppendLine("      FROM   PLAYER_LEVEL_ICONS       ");

      return _sql_txt.ToString();
    }

    private Boolean DB_DownloadLevelIcons(String DestinationPath)
    {
      try
      {
        List<PlayerLevelIcon> _player_level_icons;

        Boolean _res = false;
        PlayerLevelIcon _icon;
        Int32 _count;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          _player_level_icons = this.DB_GetPlayerLevelIcons(_db_trx.SqlTransaction);

          // A null list from a failed read throws here and reaches the catch, giving false just as
          // an empty table does.
          if (_player_level_icons.Count == 0)
          {
            return false;
          }

          _count = 0;
          // Enum.GetValues returns the values sorted by magnitude with NONE first, so the counter
          // numbers files from 1: LEVEL_01 is written as LEVEL_1.png and LEVEL_04 as LEVEL_4.png.
          foreach (PlayerLevelIcon.TypePlayerLevel _value in Enum.GetValues(typeof(PlayerLevelIcon.TypePlayerLevel)))
          {
            // For the type NONE 
            if (_value != PlayerLevelIcon.TypePlayerLevel.NONE)
            {
              _icon = _player_level_icons.GetIconByLevel(_value);
              if (_icon != null)
              {
                _res = SaveLevelIcon(DestinationPath, _icon, _count);
              }
            }
            // Counting every value, including NONE and levels with no icon, ties each file number
            // to the level's position rather than to how many files were written.
            _count++;
          }
        }

        // _res holds only the outcome of the last save attempted, so an earlier failed save does
        // not show here; if no level had an icon, it stays false.
        return _res;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns true only when every bit of Level is set in Mask. For Mask 768 (0x0300), LEVEL_02
    /// (512) gives 768 &amp; 512 = 512, which is true, while LEVEL_03 (1024) gives 0, which is
    /// false. NONE is rejected first because 0 &amp; Mask always equals 0.
    /// </summary>
    public static Boolean ExistsLevelInMask(PlayerLevelIcon.TypePlayerLevel Level, Int32 Mask)
    {
      if (Level == PlayerLevelIcon.TypePlayerLevel.NONE)
      {
        return false;
      }

      return (Mask & (Int32)Level) == (Int32)Level;
    }
    #endregion DB

    #region DBMethods

    /// <summary>
    /// Save reaches the database only through here; this version always updates and never inserts.
    /// </summary>
    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      return DB_Update(SqlTrx);
    }

    internal Boolean DB_Update(SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_Update_Query(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;
          _cmd.Parameters.Add("@pIndex", SqlDbType.Int).Value = this.Index;
          _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = this.Name;
          // The enum value is sent as its integer mask.
          _cmd.Parameters.Add("@pNivel", SqlDbType.Int).Value = this.Level;
          _cmd.Parameters.Add("@pNLSId", SqlDbType.Int).Value = this.NLSid;

          // Success means exactly one row changed; zero rows, when no PLI_ID equals Id, is logged
          // and returns false.
          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }

          Log.Error(String.Format("PlayerLevelIcon.DB_Update -> Id: {0}", this.Id));
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PlayerLevelIcon.DB_Update -> Id: {0}", this.Id));
        Log.Exception(_ex);
      }
      return false;
    }

    #endregion DBMethods
  }
}
