/*
 * Loads player level icons from the PLAYER_LEVEL_ICONS table, updates their name, index and NLS
 * id, and writes their images to disk as PNG files. Each row is read through an ordinal-based
 * mapper that decodes the base64 PLI_ICON column into a Bitmap. The public methods open a DB_TRX
 * and pass its SqlTransaction to the private DB_ methods, which take the transaction as a
 * parameter. DownloadLevelIcons reads every icon, asks the loyalty program levels controller for
 * the initial tier list, and saves one LEVEL_{tierId}.png per tier that has a matching icon.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using WELVOLIA.Common.InTouch;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using Bralavia.Database;
using Bralavia.Logger;
using System.Drawing.Imaging;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;

namespace WELVOLIA.Common
{
   /// <summary>
   /// Player level icon representation and logic.
   /// </summary>
   public class PlayerLevelIcon
   {
      #region Enums

      /// <summary>
      /// Player level icon types.
      /// </summary>
      public enum TypeIcon : int
      {
         TYPE_ZERO = 0,
         TYPE_ONE = 1,
         TYPE_TWO = 2,
         TYPE_THREE = 3,
      }

      #endregion

      #region Constants

      /// <summary>
      /// These are column ordinals, so they must follow the column order of the SELECT in
      /// DB_LevelIconQuery_Select; reordering that query without changing them maps the wrong
      /// columns.
      /// </summary>
      private const Int32 DB_PLI_ID = 0;
      private const Int32 DB_PLI_INDEX = 1;
      private const Int32 DB_PLI_NAME = 2;
      private const Int32 DB_PLI_LEVEL = 3;
      private const Int32 DB_PLI_NLS = 4;
      private const Int32 DB_PLI_ICON = 5;

      /// <summary>
      /// Id -1 marks an object not yet loaded from a row, which is also the state Reset returns to.
      /// </summary>
      public const Int32 DEFAULT_ID_VALUE = -1;
      public const Int32 DEFAULT_INT_VALUE = 0;

      #endregion Constants

      #region Properties

      /// <summary>
      /// Gets or sets player level Id.
      /// </summary>
      public Int32 Id { get; set; }

      /// <summary>
      /// Gets or sets index.
      /// </summary>
      public Int32 Index { get; set; }

      /// <summary>
      /// Gets or sets the name.
      /// </summary>
      public String Name { get; set; }

      /// <summary>
      /// Gets or sets the NLSid.
      /// </summary>
      public Int32 NLSid { get; set; }

      /// <summary>
      /// Gets or sets the icon.
      /// </summary>
      public Image Icon { get; set; }

      #endregion

      #region Constructor

      /// <summary>
      /// Default constructor.
      /// </summary>
      public PlayerLevelIcon()
      {
         Id = DEFAULT_ID_VALUE;
         // Index starts at -1 like Id rather than 0, so an unloaded icon can be told apart from
         // one stored at index 0.
         Index = DEFAULT_ID_VALUE;
         Name = String.Empty;
         NLSid = DEFAULT_INT_VALUE;
         Icon = null;
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Returns a list of all player level icons.
      /// </summary>
      public List<PlayerLevelIcon> GetAllPlayerLevelIcon()
      {
         // Only reads, so no Commit is called on the transaction.
         using (DB_TRX _db_trx = new DB_TRX())
         {
            // Returns an empty list when the table has no rows and null when the read throws, so
            // callers must handle both.
            return DB_GetPlayerLevelIcons(_db_trx.SqlTransaction);
         }
      }

      /// <summary>
      /// Save player level icon object
      /// </summary>
      public virtual Boolean Save()
      {
         using (DB_TRX _db_trx = new DB_TRX())
         {
            // Commit runs only after the update succeeded; the method returns Commit's result, or
            // false if the update failed.
            if (Save(_db_trx.SqlTransaction))
            {
               return _db_trx.Commit();
            }
         }

         return false;
      }

      /// <summary>
      /// Save player level icon object
      /// </summary>
      public virtual Boolean Save(SqlTransaction SqlTrx)
      {
         return DB_Save(SqlTrx);
      }

      /// <summary>
      /// Create a clone of the current object.
      /// </summary>
      public PlayerLevelIcon Clone()
      {
         // Shallow copy: Icon is a reference, so the clone and the original share one Image
         // instance.
         PlayerLevelIcon _clon_plil = new PlayerLevelIcon
         {
            Id = this.Id,
            Index = this.Index,
            Name = this.Name,
            NLSid = this.NLSid,
            Icon = this.Icon,
         };

         return _clon_plil;
      }

      /// <summary>
      /// Reset the properties for a new element on the database.
      /// </summary>
      public virtual void Reset()
      {
         // Only Id is cleared; Index, Name, NLSid and Icon keep their values.
         this.Id = DEFAULT_ID_VALUE;
      }

      /// <summary>
      /// Download all player level icons.
      /// </summary>
      public Boolean DownloadLevelIcons(String DestinationPath)
      {
         return DB_DownloadLevelIcons(DestinationPath);
      }

      #endregion Public Methods

      #region Private Methods

      /// <summary>
      /// Gets image from base 64 string.
      /// </summary>
      private Image Base64ToImage(String base64String)
      {
         // Convert Base64 String to byte[]
         byte[] _image_bytes = Convert.FromBase64String(base64String);

         // An invalid base64 string makes Convert.FromBase64String throw before this point; the
         // exception reaches the caller, which is the mapper's catch when reading rows.
         using (MemoryStream _ms = new MemoryStream(_image_bytes, 0, _image_bytes.Length))
         {
            // The image is copied into a new bitmap so it does not depend on the stream that the
            // using block closes once this returns.
            using (Image _img = Image.FromStream(_ms, false, false))
            {
               return new Bitmap(_img);
            }
         }
      }

      /// <summary>
      /// Save a player level icon object as PNG.
      /// </summary>
      private Boolean SaveLevelIcon(String DestinationPath, PlayerLevelIcon PlayerLevelIcon, Int32 Index)
      {
         String _image_file;
         Boolean _is_save_icon = false;

         try
         {
            // DestinationPath is concatenated directly, so it must end with a separator; for
            // example "C:\icons\" with Index 2 gives "C:\icons\LEVEL_2.png".
            _image_file = String.Format("{0}LEVEL_{1}.png", DestinationPath, Index);

            // An existing file of the same name is removed first; when the directory does not
            // exist yet, File.Exists is false and nothing is deleted.
            DeleteOldIcon(_image_file);

            if (!Directory.Exists(DestinationPath))
            {
               Directory.CreateDirectory(DestinationPath);
            }

            // If Icon is null or the write fails, the exception is logged below and the method
            // returns false.
            PlayerLevelIcon.Icon.Save(_image_file, ImageFormat.Png);
            _is_save_icon = true;
         }
         catch (Exception _ex)
         {
            Log.Exception(_ex);
         }

         return _is_save_icon;
      }

      private void DeleteOldIcon(String File)
      {
         if (System.IO.File.Exists(File))
         {
            System.IO.File.Delete(File);
         }
      }

      #region Data Base Methods

      /// <summary>
      /// Gets all the player level icons.
      /// </summary>
      private List<PlayerLevelIcon> DB_GetPlayerLevelIcons(SqlTransaction SqlTrx)
      {
         List<PlayerLevelIcon> _player_level_icons;
         PlayerLevelIcon _player_level_icon = new PlayerLevelIcon();

         _player_level_icons = new List<PlayerLevelIcon>();

         try
         {
            using (SqlCommand _sql_command = new SqlCommand(DB_LevelIconQuery_Select(), SqlTrx.Connection, SqlTrx))
            {
               using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
               {
                  while (_sql_reader.Read())
                  {
                     // The mapper always returns an object, even for a row it failed to map, so a
                     // partly filled icon can be added.
                     _player_level_icon = PlayerLevelIconMappFromSqlReader(_sql_reader, SqlTrx);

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

         return null;
      }

      private Boolean DB_PlayerLevelIconDataMapper(SqlDataReader SqlReader)
      {
         // Fills the current instance instead of a new one.
         return DB_PlayerLevelIconDataMapper(this, SqlReader);
      }

      private Boolean DB_PlayerLevelIconDataMapper(PlayerLevelIcon LevelIcon, SqlDataReader SqlReader)
      {
         try
         {
            // Properties are set in order, so when a later read throws (for example GetString on a
            // NULL column or bad base64) the earlier ones keep their new values and false is
            // returned.
            LevelIcon.Id = SqlReader.GetInt32(DB_PLI_ID);
            LevelIcon.Index = SqlReader.GetInt32(DB_PLI_INDEX);
            LevelIcon.Name = SqlReader.GetString(DB_PLI_NAME);
            // Ordinal 3 (PLI_LEVEL) is skipped; NLS id is read from ordinal 4.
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

      private PlayerLevelIcon PlayerLevelIconMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
      {
         PlayerLevelIcon _pli;

         _pli = new PlayerLevelIcon();
         // On failure the error is logged with the row's Id and the partly mapped object is still
         // returned.
         if (!DB_PlayerLevelIconDataMapper(_pli, SqlReader))
         {
            Log.Error(String.Format("InTouchPallete.InTouchPalleteMappFromSqlReader -> Error on load InTouchPalleteId: {0}", SqlReader.GetInt32(DB_PLI_ID)));
         }

         return _pli;
      }

      /// <summary>
      /// Query to update player level icons.
      /// </summary>
      private String DB_Update_Query()
      {
         StringBuilder _query = new StringBuilder();

         _query.AppendLine(" UPDATE   PLAYER_LEVEL_ICONS    ");
         _query.AppendLine("    SET   PLI_NAME    = @pName  ");
         _query.AppendLine("        , PLI_INDEX   = @pIndex ");
         // PLI_LEVEL is assigned to itself, so the stored level keeps its value; PLI_ICON is not
         // written by this update.
         _query.AppendLine("        , PLI_LEVEL   = PLI_LEVEL ");
         _query.AppendLine("        , PLI_NLS_ID  = @pNLSId ");
         _query.AppendLine("  WHERE   PLI_ID      = @pId    ");

         return _query.ToString();
      }

      /// <summary>
      /// Query to select player level icons.
      /// </summary>
      private String DB_LevelIconQuery_Select()
      {
         StringBuilder _query = new StringBuilder();

         _query.AppendLine("    SELECT   PLI_ID                   ");
         _query.AppendLine("           , PLI_INDEX                ");
         _query.AppendLine("           , PLI_NAME                 ");
         _query.AppendLine("           , PLI_LEVEL                ");
         _query.AppendLine("           , PLI_NLS_ID               ");
         _query.AppendLine("           , PLI_ICON                 ");
         _query.AppendLine("      FROM   PLAYER_LEVEL_ICONS       ");

         return _query.ToString();
      }

      /// <summary>
      /// Save all player level icons.
      /// </summary>
      private Boolean DB_DownloadLevelIcons(String DestinationPath)
      {
         List<PlayerLevelIcon> _player_level_icons;
         Boolean _is_save_icon;
         ILoyaltyProgramLevelsController _lpc;

         // The controller supplies the tier list whose ids become both the lookup key for the icon
         // and the file suffix.
         _lpc = new LoyaltyProgramLevelsController(Log.GetLogger());

         try
         {
            _is_save_icon = false;

            using (DB_TRX _db_trx = new DB_TRX())
            {
               _player_level_icons = DB_GetPlayerLevelIcons(_db_trx.SqlTransaction);

               // If the read failed and returned null, Count throws; the catch below logs it and
               // false is returned.
               if (_player_level_icons.Count == 0)
               {
                  return false;
               }

               foreach (Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto _tier in _lpc.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList())
               {
                  // Tiers without a matching icon are skipped and leave the result unchanged.
                  PlayerLevelIcon _player_level_icon = _player_level_icons.GetIconByLevel(_tier.Id);

                  if (_player_level_icon != null)
                  {
                     // Each save overwrites the flag, so the result is that of the last tier with
                     // an icon; with tiers 1, 2 and 3, a failure on 1 followed by successes on 2
                     // and 3 returns true.
                     _is_save_icon = SaveLevelIcon(DestinationPath, _player_level_icon, _tier.Id);
                  }
               }
            }

            return _is_save_icon;
         }
         catch (Exception _ex)
         {
            Log.Exception(_ex);
         }

         return false;
      }

      /// <summary>
      /// Save a player level icon.
      /// </summary>
      internal virtual bool DB_Save(SqlTransaction SqlTrx)
      {
         // Virtual so a derived type can change how saving works; here it is always an update,
         // never an insert.
         return DB_Update(SqlTrx);
      }

      /// <summary>
      /// Update player level icon.
      /// </summary>
      internal Boolean DB_Update(SqlTransaction SqlTrx)
      {
         try
         {
            using (SqlCommand _cmd = new SqlCommand(DB_Update_Query(), SqlTrx.Connection, SqlTrx))
            {
               _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
               _cmd.Parameters.Add("@pIndex", SqlDbType.Int).Value = Index;
               _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
               _cmd.Parameters.Add("@pNLSId", SqlDbType.Int).Value = NLSid;

               // Exactly one changed row counts as success; an Id that matches no row (such as -1
               // after Reset) affects 0 rows, logs the Id and returns false.
               if (_cmd.ExecuteNonQuery() == 1)
               {
                  return true;
               }
               else
               {
                  Log.Error(String.Format("PlayerLevelIcon.DB_Update -> Id: {0}", Id));
               }
            }
         }
         catch (Exception _ex)
         {
            Log.Error(String.Format("PlayerLevelIcon.DB_Update -> Id: {0}", Id));
            Log.Exception(_ex);
         }

         return false;
      }

      #endregion

      #endregion
   }
}
