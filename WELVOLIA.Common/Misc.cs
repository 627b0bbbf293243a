/*
 * Decides from general parameters which account-entry controls a form shows and what label each
 * account field carries, and runs a cash desk ball draw. VisibleData collects pairs of a card-data
 * field and the controls bound to it. HideControls then checks each field's setting inside one
 * database transaction and hides and disables the controls of fields that are switched off.
 * CashDeskDraw builds a Parameters object for its cash desk and game. Draw asks the prize
 * calculation for an outcome first, then draws a winning combination and bet numbers that agree
 * with that outcome. The remaining static members read draw, tablet and label settings again on
 * every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.GamingTables.TableBank;
using WELVOLIA.Common.JunketsShared.Comments;
using WELVOLIA.Common.KioskSessions;
using WELVOLIA.Common.Refill;
using WELVOLIA.CommonA;
using Bralavia.Vouchers.Application.Structs;
using Constants = Bralavia.Constants;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Pairs each card-data field with the controls that display it, so their visibility can be
  /// applied in one pass.
  /// </summary>
  public class VisibleData
  {
    private List<DictionaryEntry> m_ctrl_ben = new List<DictionaryEntry>();
    /// <summary>
    /// Entries of field key and Control array; HideControlsByType visits them in the order they
    /// were registered.
    /// </summary>
    private List<DictionaryEntry> m_ctrl_acc = new List<DictionaryEntry>();

    /// <summary>
    /// Returns the list itself, so a caller that changes it also changes what HideControls will
    /// process.
    /// </summary>
    public List<DictionaryEntry> Controls
    {
      get { return m_ctrl_acc; }
    }

    public VisibleData()
    {
    }

    /// <summary>
    /// Adds one pair of field and controls; a field registered twice gives two entries, and each is
    /// checked on its own.
    /// </summary>
    public void AddDataAcc(Constants.Legacy.ENUM_CARDDATA_FIELD Control, Control[] ControlsAffected)
    {
      m_ctrl_acc.Add(new DictionaryEntry(Control, ControlsAffected));
    }

    public void AddDataBen(Constants.Legacy.ENUM_CARDDATA_FIELD Control, Control[] ControlsAffected)
    {
      m_ctrl_acc.Add(new DictionaryEntry(Control, ControlsAffected));
    }

    /// <summary>
    /// Is true when at least one contact key is on, and stops reading keys at the first one that is
    /// on; each key is read with true as the supplied default.
    /// </summary>
    public static bool IsContactVisible()
    {
      return (GeneralParam.GetBoolean("Account.VisibleField", "CountryPhoneCode", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Email1", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Email2", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "TwitterAccount", true));
    }

    /// <summary>
    /// Is true if any one of the eight address keys is on; together with IsAllAddressVisible it
    /// tells apart none, some and all of the address fields shown.
    /// </summary>
    public static bool IsAddressVisible()
    {
      return (GeneralParam.GetBoolean("Account.VisibleField", "Address", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Address02", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Address03", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "City", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "Zip", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true)
              || GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true));
    }

    /// <summary>
    /// Is true only when all eight address keys are on, and becomes false at the first key that is
    /// off.
    /// </summary>
    public static bool IsAllAddressVisible()
    {
      return (GeneralParam.GetBoolean("Account.VisibleField", "Address", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "Address02", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "Address03", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "City", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "Zip", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true)
              && GeneralParam.GetBoolean("Account.VisibleField", "AddressCountry", true));
    }

    /// <summary>
    /// Reports failure as false instead of throwing; the exception is logged, and controls handled
    /// before the failure stay hidden.
    /// </summary>
    public Boolean HideControls()
    {
      try
      {
        HideControlsByType("Account.VisibleField", m_ctrl_acc);
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }
    /// <summary>
    /// For each registered field it works out a visibility flag from its own key under GroupKey,
    /// from a fixed contact-method key, or from the identification types. When the flag is false,
    /// it switches off every control in that entry.
    /// </summary>
    private void HideControlsByType(string GroupKey, List<DictionaryEntry> Ctrls)
    {
      bool _visible;
      Constants.Legacy.ENUM_CARDDATA_FIELD _param;
      Control[] _controls;
      bool _is_JT_enabled;
      // Created once per call and reused for every RFC, CURP and SSN entry in the loop.
      Bralavia.Accounts.Application.Controllers.Interfaces.IIdentificationTypesController _idTypesController =
        new Bralavia.Accounts.Application.Controllers.IdentificationTypesController(Log.GetLogger());

      // Read once before the loop, so every entry sees the same value; when it is true, the fields
      // whose case ORs with it stay visible whatever their own key says.
      _is_JT_enabled = IRS.JackpotTax.IsEnabled();
      // One transaction covers the whole loop, and the identification-type queries below run on
      // its SqlTransaction.
      using (DB_TRX _trx = new DB_TRX())
      {
        foreach (DictionaryEntry _d in Ctrls)
        {
          _param = (Constants.Legacy.ENUM_CARDDATA_FIELD)_d.Key;
          _controls = (Control[])_d.Value;

          // A field with no case below keeps this true value and is never hidden.
          _visible = true;
          switch (_param)
          {
            case Constants.Legacy.ENUM_CARDDATA_FIELD.BIRTHDATE:
              // With jackpot tax enabled, BIRTHDATE stays visible even if the Birthdate key is
              // false; with it disabled, the key alone decides.
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Birthdate", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.WEDDINGDATE:
              _visible = GeneralParam.GetBoolean(GroupKey, "WeddingDate", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.MARITALSTATUS:
              _visible = GeneralParam.GetBoolean(GroupKey, "MaritalStatus", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.DOC_SCANNED:
              _visible = GeneralParam.GetBoolean(GroupKey, "DocScan", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.GENDER:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Gender", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.NAME3:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Name3", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.NAME4:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Name4", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.NAME1:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Name1", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.NAME2:
              _visible = GeneralParam.GetBoolean(GroupKey, "Name2", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.EMAIL1:
              _visible = GeneralParam.GetBoolean(GroupKey, "Email1", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.EMAIL2:
              _visible = GeneralParam.GetBoolean(GroupKey, "Email2", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.TWITTER_ACCOUNT:
              _visible = GeneralParam.GetBoolean(GroupKey, "TwitterAccount", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.FACEBOOK_ACCOUNT:
              _visible = GeneralParam.GetBoolean(GroupKey, "FacebookAccount", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.COUNTRY_PHONE_CODE:
              _visible = GeneralParam.GetBoolean(GroupKey, "CountryPhoneCode", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.PHONE1:
              _visible = GeneralParam.GetBoolean(GroupKey, "Phone1", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.PHONE2:
              _visible = GeneralParam.GetBoolean(GroupKey, "Phone2", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.METHOD_CONTACT:
              // The two method-contact flags come from CommonA helpers rather than from a key
              // under GroupKey.
              _visible = WELVOLIA.CommonA.Misc.IsEnabledMethodContact();
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.AUTHORIZED_METHOD_CONTACT:
              _visible = WELVOLIA.CommonA.Misc.IsEnabledAuthorizedMethodContact();
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.EMAIL:
              // These four contact cases always read the Account.MethodContact group with Main
              // keys, whatever GroupKey is passed; EMAIL is shown if either email key is on.
              _visible = GeneralParam.GetBoolean("Account.MethodContact", "Main.Email1", true) || GeneralParam.GetBoolean("Account.MethodContact", "Main.Email2", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.PHONE:
              _visible = GeneralParam.GetBoolean("Account.MethodContact", "Main.Phone1", true) || GeneralParam.GetBoolean("Account.MethodContact", "Main.Phone2", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.CALL:
              _visible = GeneralParam.GetBoolean("Account.MethodContact", "Main.Call", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.MAIL:
              _visible = GeneralParam.GetBoolean("Account.MethodContact", "Main.Mailing", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ADDRESS:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Address", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ADDRESS02:
              _visible = GeneralParam.GetBoolean(GroupKey, "Address02", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ADDRESS03:
              _visible = GeneralParam.GetBoolean(GroupKey, "Address03", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.CITY:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "City", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ZIP:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Zip", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.OCCUPATION:
              _visible = GeneralParam.GetBoolean(GroupKey, "Occupation", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.NATIONALITY:
              _visible = GeneralParam.GetBoolean(GroupKey, "Nationality", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.FEDERAL_ENTITY:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "FedEntity", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ADDRESS_COUNTRY:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "AddressCountry", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.BIRTH_COUNTRY:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "BirthCountry", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.EXT_NUM:
              _visible = GeneralParam.GetBoolean(GroupKey, "ExtNum", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.RFC:
              // RFC is shown only when the identification types read in this transaction include
              // the RFC id; the dictionary is fetched again for each RFC or CURP entry.
              _visible = _idTypesController.IdentificationTypesBusinessLogic.GetIdentificationTypes(_trx.SqlTransaction).ContainsKey((int)CommonDefinitions.AccountIdentificationTypes.RFC);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.CURP:
              _visible = _idTypesController.IdentificationTypesBusinessLogic.GetIdentificationTypes(_trx.SqlTransaction).ContainsKey((int)CommonDefinitions.AccountIdentificationTypes.CURP);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.SSN:
              // Whether SSN is shown is decided by the identification-types logic, not by a
              // general parameter.
              _visible = _idTypesController.IdentificationTypesBusinessLogic.ShowSSNFunctionalities(_trx.SqlTransaction);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.DOCUMENT:
              _visible = _is_JT_enabled || GeneralParam.GetBoolean(GroupKey, "Document", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.PHOTO:
              _visible = GeneralParam.GetBoolean(GroupKey, "Photo", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.EXPIRATION_DOCUMENT_DATE:
              _visible = GeneralParam.GetBoolean(GroupKey, "ExpirationDocumentDate", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.ALTERNATIVE_ADDRESS:
              _visible = GeneralParam.GetBoolean(GroupKey, "AlternativeAddress", true);
              break;

            case Constants.Legacy.ENUM_CARDDATA_FIELD.CREATION_DATE:
              _visible = GeneralParam.GetBoolean(GroupKey, "CreationDate", true);
              break;
          }

          // This step only hides: a true flag leaves the controls as they are, so a control that
          // is already hidden stays hidden.
          if (!_visible)
          {
            foreach (Control _control in _controls)
            {
              _control.Visible = false;
              // Enabled is cleared as well as Visible, so the control also stops taking input.
              _control.Enabled = false;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Label text for account fields. Each value is read from the Account.Fields group with a
  /// localized resource string as the default; the resource is looked up on every call, even when
  /// the setting exists.
  /// </summary>
  public class AccountFields
  {
    public static String GetStateName()
    {
      return GeneralParam.GetString("Account.Fields", "State.Name", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_FED_ENTITY")); ;
    }

    public static String GetAddressName()
    {
      return GeneralParam.GetString("Account.Fields", "Address.Name", Resource.String("STR_UC_PLAYER_TRACK_ADDRESS_01")); ;
    }

    public static String GetColonyName()
    {
      return GeneralParam.GetString("Account.Fields", "Colony.Name", Resource.String("STR_UC_PLAYER_TRACK_ADDRESS_02")); ;
    }

    public static String GetZipName()
    {
      return GeneralParam.GetString("Account.Fields", "Zip.Name", Resource.String("STR_UC_PLAYER_TRACK_ZIP")); ;
    }

    public static String GetNumExtName()
    {
      return GeneralParam.GetString("Account.Fields", "ExtNumber.Name", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_EXT_NUM")); ;
    }

    public static String GetDelegationName()
    {
      return GeneralParam.GetString("Account.Fields", "Delegation.Name", Resource.String("STR_UC_PLAYER_TRACK_ADDRESS_03")); ;
    }

    public static String GetTownshipName()
    {
      return GeneralParam.GetString("Account.Fields", "Township.Name", Resource.String("STR_UC_PLAYER_TRACK_CITY")); ;
    }

    public static String GetName()
    {
      return GeneralParam.GetString("Account.Fields", "Name", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME"));
    }

    public static String GetMiddleName()
    {
      return GeneralParam.GetString("Account.Fields", "MiddleName", Resource.String("STR_FRM_PLAYER_EDIT_NAME4"));
    }

    public static String GetSurname1()
    {
      return GeneralParam.GetString("Account.Fields", "Surname1", Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1"));
    }
    
    public static String GetSurname2()
    {
      return GeneralParam.GetString("Account.Fields", "Surname2", Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2"));
    }

    /// <summary>
    /// General form of the getters above, where Description is the key under Account.Fields and
    /// DefaultResource is the resource id used for the default text.
    /// </summary>
    public static String GetLiteralAccountFieldsbyDescription(string Description, string DefaultResource)
    {
      return GeneralParam.GetString("Account.Fields", Description, Resource.String(DefaultResource));
    }

  }

  /// <summary>
  /// One cash desk draw: its configuration in Parameters, its outcome in Result, and static
  /// accessors for the draw and tablet settings.
  /// </summary>
  public class CashDeskDraw
  {
    private static System.Random m_random;

    private static System.Random RandomCashDeskDraw
    {
      get
      {
        if (m_random == null)
        {
          m_random = new System.Random();
        }
        return m_random;
      }
    }

    /// <summary>
    /// Parameters is set by the constructors; Result is replaced by each call to Draw.
    /// </summary>
    public Parameters Parameters;
    public Result Result;

    /// <summary>
    /// Stays -1 until a terminal id is assigned through DrawTerminalId.
    /// </summary>
    private long _draw_terminal_id = -1;

    public Int16 DrawId;
    public Int64 GameId;
    public Int16 AccountId;

    public CashDeskDraw(Parameters CashierDraw)
    {
      this.Parameters = CashierDraw;
    }

    /// <summary>
    /// Uses game 0, so Parameters takes the configured default prizes, because a promotional game
    /// is only loaded for ids above 1.
    /// </summary>
    public CashDeskDraw(Int16 CashDeskId)
      : this(CashDeskId, 0)
    { }

    /// <summary>
    /// DrawId holds the cash desk id. It is also passed to the prize calculation in Draw, while
    /// Parameters uses the same id to choose its configuration group.
    /// </summary>
    public CashDeskDraw(Int16 CashDeskId, Int64 Game)
    {
      this.DrawId = CashDeskId;
      this.GameId = Game;
      this.Parameters = new Parameters(Game, CashDeskId);
    }

    public long DrawTerminalId
    {
      get { return _draw_terminal_id; }
      set { _draw_terminal_id = value; }
    }
    /// <summary>
    /// Fixes the outcome first, then builds balls to match it. It returns false only when the prize
    /// calculation fails; after that, the winning combination and bet numbers are drawn without
    /// repeats from balls 1 to total_balls_number.
    /// </summary>
    public Boolean Draw()
    {
      System.Int32 _winner; // Element to extract
      System.Int32 _number;
      System.Int32 _prize_type;
      List<System.Int32> _winning_combination;
      List<System.Int32> _balls_of_particitant;
      List<System.Int32> _individual_bolas;

      System.Random _random = new System.Random();

      // Create Result Instance
      this.Result = new Result();
      // The draw date comes from WGDB.Now, and the winner flag starts false until the calculation
      // sets it.
      this.Result.m_date_draw = WGDB.Now;
      this.Result.m_is_winner = false;

      List<SinglePrizeCategory> _prizes;
      _prizes = new List<SinglePrizeCategory>();
      // Winner prizes are placed before loser prizes in the list given to the prize calculation.
      foreach (SinglePrizeCategory _prize in this.Parameters.m_winner_prizes)
      {
        _prizes.Add(_prize);
      }
      foreach (SinglePrizeCategory _prize in this.Parameters.m_loser_prizes)
      {
        _prizes.Add(_prize);
      }

      //Calculate Prize Category
      if (!CashDeskDrawBusinessLogic.CalculateCashDeskDrawPrize(this.Parameters.m_bet_amount,
                                          this.Parameters.m_total_cash_in - this.Parameters.m_bet_amount,
                                          this.Parameters.m_tax_provisions,
                                          _prizes,
                                          this.Parameters.m_cash_desk_id,
                                          this.DrawId,
                                          out this.Result.m_prize_category,
                                          out this.Result.m_re_awarded,
                                          out this.Result.m_nr_awarded,
                                          out this.Result.m_re_gross))
      {
        // On failure no balls are drawn; Result keeps only the date, the false winner flag and
        // whatever the calculation wrote to its out values.
        return false;
      }

      // The outcome is already decided here; everything below only picks balls that agree with it.
      this.Result.m_is_winner = this.Result.m_prize_category.m_is_winner_type;

      _individual_bolas = new List<int>();
      // The pool holds 1 to total_balls_number inclusive; for example, a total of 10 gives balls 1
      // to 10.
      for (int _balota = 1; _balota <= this.Parameters.total_balls_number; _balota++)
      {
        _individual_bolas.Add(_balota);
      }

      this.Result.m_winning_combination = new List<System.Int32>();

      // Draws without replacement, removing each pick from the pool; the break ends the draw early
      // if balls_extracted is larger than the pool.
      for (int i = 0; i < this.Parameters.balls_extracted; i++)
      {
        if (_individual_bolas.Count == 0)
        {
          break;
        }
        // Obtain a random index to extract
        _winner = _random.Next(_individual_bolas.Count);

        // Add to winning combination
        this.Result.m_winning_combination.Add(_individual_bolas[_winner]);

        // Extract from individual balls
        _individual_bolas.RemoveAt(_winner);
      }

      // The bet loop takes balls from this working copy, so the combination stored in Result stays
      // whole.
      _winning_combination = new List<System.Int32>(this.Result.m_winning_combination);

      // Only balls left out of the combination are in here, so any bet number taken from this list
      // cannot match.
      _balls_of_particitant = new List<System.Int32>(_individual_bolas);
      this.Result.m_bet_numbers = new List<System.Int32>();
      // Stays true until a non-matching ball has been picked, which is what lets the loser rule at
      // the last ball fire.
      Boolean _can_lose = true;
      // A value of 0 means the next bet number comes from the winning combination; for a winner it
      // never changes, so every bet number matches.
      _prize_type = 0;
      
      // Example with 3 participant balls for a loser: balls 1 and 2 each come from the combination
      // or from the others at random; if neither came from the others, ball 3 is taken from the
      // others, so at least one number never matches.
      for (int i = 0; i < this.Parameters.balls_of_participant; i++)
      {
        // On the last ball of a loser who has no non-matching number yet, one is taken from the
        // non-drawn balls and the loop ends.
        if (this.Result.m_is_winner == false && _can_lose && i + 1 == this.Parameters.balls_of_participant)
        {
          // Force a non-winning last ball for a loser
          _number = _random.Next(0, _balls_of_particitant.Count);

          this.Result.m_bet_numbers.Add(_balls_of_particitant[_number]);

          _balls_of_particitant.RemoveAt(_number);

          break;
        }

        if (this.Result.m_is_winner == false)        
        {
          // For a loser, each ball is a coin flip: Next(0, 2) returns 0 or 1.
          _prize_type = _random.Next(0, 2);
        }

        
        // When no non-drawn balls remain, the pick falls back to a matching ball even if the flip
        // was 1.
        if (_prize_type == 0 || _balls_of_particitant.Count == 0)
        {
          // Obtain a random index to extract Winner Ball
          _number = _random.Next(0, _winning_combination.Count);

          // Add to Bet numbers
          this.Result.m_bet_numbers.Add(_winning_combination[_number]);

          // Extract from get numbers and winning bolas
          _winning_combination.RemoveAt(_number);
        }
        else
        {
          // Obtain a random index to extract Optility Ball
          _number = _random.Next(0, _balls_of_particitant.Count);

          // Add to Bet numbers
          this.Result.m_bet_numbers.Add(_balls_of_particitant[_number]);

          // Extract from get numbers balls
          _balls_of_particitant.RemoveAt(_number);

          // A non-matching number now exists, so the last ball no longer has to be forced.
          _can_lose = false;
        }

        
      }

      // True means Result holds the category, the winning combination and the bet numbers.
      return true;
    } // Draw

    /// <summary>
    /// Calculate the draw mode
    /// </summary>
    /// <returns>The draw configuration</returns>
    public static Constants.Legacy.ENUM_DRAW_CONFIGURATION GetDrawConfiguration()
    {
      // Only two modes come out: terminal draw winner when terminal draw is enabled, and NONE
      // otherwise.
      if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
      {
        return Constants.Legacy.ENUM_DRAW_CONFIGURATION.TERMINAL_DRAW_WINNER; ;
      }

      return Constants.Legacy.ENUM_DRAW_CONFIGURATION.NONE;

    } // GetDrawConfiguration

    /// <summary>
    /// Create account movement if cashier draw done
    /// </summary>
    public static Boolean CreateAccountMovement()
    {
      // Read on every call from CashDesk.Draw, with true as the supplied default.
      return GeneralParam.GetBoolean("CashDesk.Draw", "Create.Account.Movement", true);
    } // CreateAccountMovement

    /// <summary>
    /// Create cashier movement if cashier draw done
    /// </summary>
    public static Boolean CreateCashierMovement()
    {
      return GeneralParam.GetBoolean("CashDesk.Draw", "Create.Cashier.Movement", true);
    } // CreateCashierMovement

    public static Boolean IsCashDeskDrawPrinceRangeEnabled()
    {
      // Is off unless the setting is present and set, since false is the supplied default.
      return GeneralParam.GetBoolean("CashDesk.Draw", "Tablet.PriceRangeEnabled", false);
    } // IsCashDeskDrawPrinceRangeEnabled

        /// <summary>
        /// Game terminal settings for draw tablet
        /// </summary>
    public static String DrawGameTerminalSettings()
    {
      // Gives an empty string unless a draw tablet is active in either the cash desk mode or the
      // terminal mode.
      if (!IsDrawTabletEnabled())
      {
        return String.Empty;
      }

      return GeneralParam.GetString("CashDesk.Draw", "Tablet.GameTerminalSettings");
    } // DrawGameTerminalSettings

    /// <summary>
    /// Draw tablet price range
    /// </summary>
    public static String CashDeskDrawPrinceRange()
    {
      // The price range is given only when the range flag is on and the tablet runs in cash desk
      // mode; otherwise the result is empty.
      if (!IsCashDeskDrawPrinceRangeEnabled() || !IsCashDeskDrawTabletEnabled())
      {
        return String.Empty;
      }

      return GeneralParam.GetString("CashDesk.Draw", "Tablet.PriceRange");
    } // CashDeskDrawPrinceRange

    public static Boolean IsTabletEnabled()
    {
      return GeneralParam.GetBoolean("CashDesk.Draw", "Tablet.Enabled", false);
    } // IsTabletEnabled

    public static Boolean IsDrawTabletEnabled()
    {
      // Is true when the tablet is on and either the accounting mode is CASH_DESK_DRAW or terminal
      // draw with a tablet is active.
      return (IsTabletEnabled() && ((GeneralParam.GetInt32("CashDesk.Draw", "AccountingMode") == (int)Constants.Legacy.ENUM_DRAW_CONFIGURATION.CASH_DESK_DRAW)
                                    || IsTerminalDrawTabletEnabled()));
    } // IsDrawTabletEnabled

    public static Boolean IsCashDeskDrawTabletEnabled()
    {
      // Cash desk tablet mode requires the accounting mode CASH_DESK_DRAW with terminal draw
      // tablet off, so when both could apply the terminal mode wins.
      return (IsTabletEnabled() && (GeneralParam.GetInt32("CashDesk.Draw", "AccountingMode") == (int)Constants.Legacy.ENUM_DRAW_CONFIGURATION.CASH_DESK_DRAW
                                    && !IsTerminalDrawTabletEnabled()));
    } // IsCashDeskDrawTabletEnabled

    public static Boolean IsTerminalDrawTabletEnabled()
    {
      // Requires both terminal draw and the tablet flag.
      return (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && IsTabletEnabled());
    } // IsTerminalDrawTabletEnabled

    public static bool IsDrawTabletActiveLogUDPComm()
    {
      // UDP logging counts only while a draw tablet is active, whatever the log flag says.
      return(IsDrawTabletEnabled() && GeneralParam.GetBoolean("CashDesk.Draw", "Tablet.ActiveLogUDP", false));
    }

    public static int RelatedDeviceDrawTimeOut()
    {
      // Falls back to 10 when the setting is absent.
      return GeneralParam.GetInt32("CashDesk.Draw", "Related.Devide.Draw.TimeOut", 10);
    }
    
    public static Boolean RelatedDeviceAssignTabletTerminal()
    {
      return GeneralParam.GetBoolean("CashDesk.Draw", "Assign.Tablet.Terminal");
    }

    public static Boolean DrawReserveBalance()
    {
      return GeneralParam.GetBoolean("CashDesk.Draw", "Draw.Reserve.Balance");
    }

    /// <summary>
    /// Gives the session's related-device mode only when a session exists and at least one of
    /// terminal draw or cash desk draw is enabled; otherwise it gives DEFAULT.
    /// </summary>
    public static Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode RelatedDeviceDraw(CashierSessionInfo CashierSessionInfo)
    {
      if (CashierSessionInfo == null)
      {
        return Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.DEFAULT;
      }

      if (!WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && !WELVOLIA.CommonA.Misc.IsCashDeskDrawEnabled())
      {
        return Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode.DEFAULT;
      }

      

      // The stored session value is cast as it is, without a range check.
      return (Constants.Legacy.CashDeskDraw.RelatedDeviceDrawMode)CashierSessionInfo.RelatedDeviceDraw;
    } // RelatedDeviceDraw
  }

  /// <summary>
  /// Draw configuration for one cash desk and game: participant and ball counts, money amounts,
  /// prize lists and tax splits, all loaded by the constructor.
  /// </summary>
  public class Parameters
  {
    public int total_balls_number;
    public int balls_extracted;
    public int balls_of_participant;
    /// <summary>
    /// Both count setters recompute m_num_losers as participants minus winners, with a floor of 0;
    /// for example, 5 participants and 2 winners give 3 losers.
    /// </summary>
    public int m_num_participants
    {
      set
      {
        m_number_of_participants = value;

        m_num_losers = Math.Max(0, m_number_of_participants - m_number_of_winners);
      }
      get
      {
        return m_number_of_participants;
      }
    }

    public int m_num_winners
    {
      set
      {
        m_number_of_winners = value;

        m_num_losers = Math.Max(0, m_number_of_participants - m_number_of_winners);
      }
      get
      {
        return m_number_of_winners;
      }
    }

    /// <summary>
    /// Recomputed by both setters, and assigned again by the constructor after the winners are
    /// clamped.
    /// </summary>
    public int m_num_losers;
    public int m_site_id;
    public Int64 m_account_id;
    public Int32 m_terminal_id;
    public Int64 m_play_session_id;
    public Boolean m_force_open_session;
    public Int64 m_operation_id;

    public Currency m_bet_amount;
    public Currency m_re_bet;
    public Currency m_nr_bet;
    public Currency m_points_bet;
    public Currency m_total_cash_in;
    public Currency m_total_cash_in_company_a;
    public Currency m_tax_provisions;
    public Bralavia.Taxes.Application.BusinessLayer.Split.Dtos.TypeSplitsDto m_splits;

    /// <summary>
    /// Holds the key of the current prize slot while the constructor loops. AddDefaultWinnerPrize
    /// builds its keys from this field, which at that call holds the same value as its PrizeId
    /// argument.
    /// </summary>
    public String _prize_id;
    public List<SinglePrizeCategory> m_winner_prizes;
    public List<SinglePrizeCategory> m_loser_prizes;

    public Int16 m_cash_desk_id;
    public Int64 m_game_id;

    public PromoGame m_game;

    private int m_number_of_participants;
    private int m_number_of_winners;

    /// <summary>
    /// Each kind of prize, winner or loser, has four configurable slots, numbered 1 to 4.
    /// </summary>
    private const int MAX_PRIZES = 4;

    /// <summary>
    /// Loads counts, a promotional game when GameId is above 1, winner and loser prizes from
    /// numbered slots, and the tax split settings. Every setting is read from the
    /// CashDesk.DrawConfiguration group with the cash desk postfix added.
    /// </summary>
    public Parameters(Int64 GameId, Int16 CashDeskId = 0)
    {
      this.m_cash_desk_id = CashDeskId;
      this.m_game_id = GameId;
      this.m_site_id = GeneralParam.GetInt32("Site", "Identifier", 0);

      // General Configuration 
      this.m_num_participants = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), "NumberOfParticipants");
      // Participants are set before winners, so that by this line the loser count already uses the
      // real participant number.
      this.m_num_winners      = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), "NumberOfWinners");
            
      this.total_balls_number  = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), "TotalsBallsNumber");
      this.balls_extracted     = GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), "BallsExtracted");
      this.balls_of_participant= GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), "BallsOfParticipant");

      // Promotion
      if (m_game_id > 1) 
      {
        // The promotional game is loaded only for ids above 1, the same test that sends the prize
        // loops to AddGameWinnerPrize and AddGameLoserPrize, which read m_game.
        this.m_game = new PromoGame(this.m_game_id);
      }

      // Check consistency
      this.m_num_winners = Math.Max(0, Math.Min(this.m_num_winners, this.m_num_participants));
      // Keeps winners within 0 to the number of participants; for example, 7 winners with 5
      // participants become 5 winners and 0 losers.
      this.m_num_losers = Math.Max(0, this.m_num_participants - this.m_num_winners);

      this.m_winner_prizes = new List<SinglePrizeCategory>();
      this.m_loser_prizes =  new List<SinglePrizeCategory>();

      // Calculate Probability by default
      int _enabled_prizes = 0;
      // The first pass only counts enabled winner slots, to split the default probability evenly
      // among them.
      for (int _prize_idx = 1; _prize_idx <= MAX_PRIZES; _prize_idx++)
      {
        _prize_id = "WinnerPrize" + _prize_idx.ToString();
        if (GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(CashDeskId), _prize_id + ".Enabled"))
        {
          _enabled_prizes++;
        }
      }

      Decimal _percentage = 100;
      if (_enabled_prizes > 0)
      {
        // With three enabled slots, 100 / 3 rounds to 33.33 at two places; with none, it stays
        // 100, but no prize is added.
        _percentage = Math.Round(100 / (Decimal)_enabled_prizes, 2, MidpointRounding.AwayFromZero);
      }

      for (int _prize_idx = 1; _prize_idx <= MAX_PRIZES; _prize_idx++)
      {
        _prize_id = "WinnerPrize" + _prize_idx.ToString();
        if (GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(CashDeskId), _prize_id + ".Enabled"))
        {
          if (GameId > 1)
          {
            // A promotional game uses only the first enabled winner slot, and the loop ends after
            // it.
            AddGameWinnerPrize(_prize_idx);

            break;
          }
          else
          {
            // Without a promotional game, every enabled slot from 1 to 4 is added with its own
            // settings.
            AddDefaultWinnerPrize(_percentage, _prize_id, _prize_idx);
          }
          
        }
      }

      // Calculate Probability by default
      _enabled_prizes = 0;
      for (int _prize_idx = 1; _prize_idx <= MAX_PRIZES; _prize_idx++)
      {
        _prize_id = "LoserPrize" + _prize_idx.ToString();
        // Counts enabled loser slots the same way, for their default probability share.
        if (GeneralParam.GetBoolean("CashDesk.DrawConfiguration"+ CashDeskDrawBusinessLogic.GetCashDeskPostfij(CashDeskId), _prize_id + ".Enabled"))
        {
          _enabled_prizes++;
        }
      }

      _percentage = 100;
      if (_enabled_prizes > 0)
      {
        _percentage = Math.Round(100 / (Decimal)_enabled_prizes, 2, MidpointRounding.AwayFromZero);
      }

      for (int _prize_idx = 1; _prize_idx <= MAX_PRIZES; _prize_idx++)
      {
        _prize_id = "LoserPrize" + _prize_idx.ToString();
        // Loser slots are added from slot 1 upward; the loop stops at the first disabled slot
        // after slot 1, so enabled slots past that gap are not added.
        if (GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij (CashDeskId), _prize_id + ".Enabled"))
        {
          if (GameId > 1)
          {
            AddGameLoserPrize(_prize_idx);

            break;
          }
          else
          {
            AddDefaultLoserPrize(_percentage, _prize_id, _prize_idx);
          }

        }
        else if (_prize_idx > 1)
        {
          break;
        }
      }
      // Reads the tax split settings after the prize lists are built.
      var taxesConfiguration = ((Bralavia.Taxes.Application.Controllers.Interfaces.ISplitController)new Bralavia.Taxes.Application.Controllers.SplitController(Log.GetLogger()))
        .SplitBusinessLogic.ReadSplitParameters();

      if (!taxesConfiguration.Success)
      {
        // When the read fails, m_splits is left unassigned and the constructor returns with
        // everything else loaded.
        return;
      }

      m_splits = taxesConfiguration.DataOut;
    }

    /// <summary>
    /// A promotional winner prize has no fixed or percentage amount, a probability of 100, and
    /// takes its units from the loaded promotional game.
    /// </summary>
    private void AddGameWinnerPrize(int PrizeIdx)
    {
      m_winner_prizes.Add(new SinglePrizeCategory(0,                        // Fixed
                                                  0,                        // Percentage
                                                  100,                      // Probability
                                                  PrizeIdx,                 // PrizeId
                                                  this.m_game.PromoPrizeUnits,
                                                  true));

    } // AddGameWinnerPrize

    /// <summary>
    /// Fixed amount, percentage, probability, prize id and type are all read from the slot's keys;
    /// the even share and the slot number are passed as the defaults for probability and prize id.
    /// </summary>
    private void AddDefaultWinnerPrize(Decimal PercentageProbability, String PrizeId, int PrizeIdx)
    {
      m_winner_prizes.Add(new SinglePrizeCategory(GeneralParam.GetCurrency("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), _prize_id + ".Fixed"),          // Fixed
                                           GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), _prize_id + ".Percentage"),     // Percentage
                                           GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), _prize_id + ".Probability", PercentageProbability), // Probability
                                           GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), _prize_id + ".PrizeId", PrizeIdx),  // PrizeId
                                           (Constants.Legacy.CashDeskDraw.PrizeType)GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), _prize_id + ".PrizeType"),  //PrizeType
                                           true));
    } // AddDefaultWinnerPrize

    /// <summary>
    /// A promotional loser prize mirrors the winner prize, but with a probability of 0 and the
    /// winner flag false.
    /// </summary>
    private void AddGameLoserPrize(int PrizeIdx)
    {
      m_loser_prizes.Add(new SinglePrizeCategory(0,                         // Fixed
                                                  0,                        // Percentage
                                                  0,                        // Probability
                                                  PrizeIdx,                 // PrizeId
                                                  this.m_game.PromoPrizeUnits,
                                                  false));

    } // AddGameLoserPrize

    /// <summary>
    /// Same key reads as the winner version, but built from the PrizeId argument; the prize type is
    /// read with POINTS as its supplied default.
    /// </summary>
    private void AddDefaultLoserPrize(Decimal PercentageProbability, String PrizeId, int PrizeIdx)
    {
      m_loser_prizes.Add(new SinglePrizeCategory(GeneralParam.GetCurrency("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), PrizeId + ".Fixed"),           // Fixed
                                           GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), PrizeId + ".Percentage"),      // Percentage
                                           GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), PrizeId + ".Probability", PercentageProbability), // Probability
                                           GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), PrizeId + ".PrizeId", PrizeIdx),   // PrizeId
                                           (Constants.Legacy.CashDeskDraw.PrizeType)GeneralParam.GetInt32("CashDesk.DrawConfiguration" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(m_cash_desk_id), PrizeId + ".PrizeType", (Int32)Constants.Legacy.CashDeskDraw.PrizeType.POINTS),  //PrizeType
                                           false));
    } // AddDefaultLoserPrize

  }

}
