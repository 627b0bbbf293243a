using System;
using System.Collections.Generic;
using System.Drawing;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Hotel.
  /// </summary>
  public class Hotel : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Month Preiod.
  /// </summary> 
  public class MonthPeriod : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }
    #endregion
  }

  /// <summary>
  /// Contact Method.
  /// </summary> 
  public class ContactMethod : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }
    #endregion
  }

  /// <summary>
  /// Tier
  /// </summary>
  public class TierSelectable : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }
    private const Int32 MAX_LENGTH_NAME = 32;

    #endregion

    #region Public Methods

    /// <summary>
    /// Get all Tiers
    /// </summary>
    /// <returns></returns>
    public static List<TierSelectable> GetTiers(Int32 TierId = -1)
    {
      // This overload always leaves out anonymous tiers.
      return GetTiers(false, TierId);
    }

    /// <summary>
    /// Get all Tiers, including anonymous if specified.
    /// </summary>
    /// <param name="IncludeAnonymous">Inlcude Anonymous</param>
    /// <returns></returns>
    public static List<TierSelectable> GetTiers(Boolean IncludeAnonymous, Int32 TierId = -1)
    {
      List<TierSelectable> _renge_list;

      _renge_list = new List<TierSelectable>();

      ILoyaltyProgramLevelsController _controller;

      // The controller and the initial level list are built outside the try, so their exceptions
      // reach the caller. Only failures while listing the defined levels are logged and swallowed.
      _controller = new LoyaltyProgramLevelsController(Bralavia.Logger.Log.GetLogger());
      var _levels = _controller.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
      // If listing fails partway, the tiers added so far are returned, which may be none at all.
      try
      {
        foreach (var _level in _controller.LoyaltyProgramLevelsBusinessLogic.GetDefinedLevelList(IncludeAnonymous, 0, _levels))
        {
          // The level whose Id equals TierId is left out. The default of -1 removes nothing unless
          // a level has that Id.
          if (_level.Id != TierId)
          {
            // Names longer than MAX_LENGTH_NAME are cut, so a 40-character name keeps its first 32
            // characters.
            _renge_list.Add(new TierSelectable
            {
              Id = _level.Id,
              Name = _level.Name.Length <= MAX_LENGTH_NAME
                    ? _level.Name
                    : _level.Name.Substring(0, MAX_LENGTH_NAME)
            });
          }
        }
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return _renge_list;
    } // GetTiers

    #endregion
  } //TierSelectable

  /// <summary>
  /// Reason Replacement Card.
  /// </summary> 
  public class ReasonReplacementCard : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }
    #endregion
  }

  /// <summary>
  /// Helpers for selectable options.
  /// </summary>
  public static class SelectableOptionHelper
  {
    #region Public Methods

    /// <summary>
    /// Gets SelectableOption or a Default SelectableOption based on te ItemId property value.
    /// </summary>
    /// <typeparam name="TU">Generic class that implements ISelectableOption and it's a new generic element</typeparam>
    /// <param name="List">Selectable List</param>
    /// <param name="ItemId">Item (SelectableOption) to search</param>
    /// <param name="BlankValue">Value for name if the parameter List is null</param>
    /// <returns></returns>
    public static TU GetSelectableOption<TU>(List<TU> List, Int32 ItemId, String BlankValue) where TU : ISelectableOption, new()
    {
      TU _return;

      // This placeholder carries ItemId and BlankValue. It is returned when List is null or empty,
      // when no item has ItemId, or when more than one item has it.
      _return = new TU { Id = ItemId, Name = BlankValue };

      if (null != List && List.Count > 0)
      {
        // Any ItemId at or below the first item's Id returns that first item, so list order
        // matters: with Ids 0, 1 and 2 and an ItemId of -1, item 0 comes back.
        if (ItemId > List[0].Id)
        {
          List<TU> _result;

          _result = List.FindAll(delegate (TU x) { return (x.Id == ItemId); });

          // Exactly one match is required. Duplicate Ids fall back to the placeholder, not to the
          // first duplicate.
          if (_result.Count == 1)
          {
            _return = _result[0];
          }
        }
        else
        {
          _return = List[0];

        }

      }

      return _return;

    } // GetSelectableOption

    #endregion
  }

  /// <summary>
  /// City.
  /// </summary> 
  public class City : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Colony.
  /// </summary> 
  public class Colony: ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Country.
  /// </summary> 
  public class Country: ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Customer.
  /// </summary> 
  public class CustomerSearchResult : System.ComponentModel.INotifyPropertyChanged
  {
    #region Attributes

    /// <summary>
    /// These auto-properties raise no PropertyChanged; only BlackListResultInfo does.
    /// </summary>
    public Int64 AccountNumber { get; set; }
    public String Name { get; set; }
    public String Lastname { get; set; }
    public String Document { get; set; }
    public DateTime BirthDate { get; set; }

    private BlackListResultInfo blackListResultInfo;
    public BlackListResultInfo BlackListResultInfo
    {
      get
      {
        return this.blackListResultInfo;
      }
      set
      {
        // Assigning the value already held raises no event.
        if (value != this.blackListResultInfo)
        {
          this.blackListResultInfo = value;
          this.NotifyPropertyChanged("BlackListResultInfo");
        }
      }
    }

    #endregion

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    void NotifyPropertyChanged(String info)
    {
      // The event is null while nothing is subscribed, so it is checked before being raised.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
      }
    }

    #endregion    
  }

  /// <summary>
  /// Delegation.
  /// </summary> 
  public class Delegation : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// DocumentType.
  /// </summary> 
  public class DocumentType : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Gender.
  /// </summary> 
  public class Gender : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// InvalidField.
  /// </summary> 
  public class InvalidField
  {
    #region Attributes

    public String Id { get; set; }
    public String Reason { get; set; }
    public Boolean ShowPopup { get; set; }

    #endregion
  }

  /// <summary>
  /// MaritalStatus.
  /// </summary> 
  public class MaritalStatus : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Nationality.
  /// </summary> 
  public class Nationality : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Occupation.
  /// </summary> 
  public class OccupationWRK : ISelectableOption
  {
    #region Attributes

    public Int32 Id { get; set; }
    public String Name { get; set; }

    #endregion
  }

  /// <summary>
  /// Scanned document.
  /// </summary> 
  public class ScannedDocument : System.ComponentModel.INotifyPropertyChanged
  {
    #region Attributes

    public Int32 DocumentTypeId { get; set; }

    private String documentTypeDescription;
    public String DocumentTypeDescription
    {
      get { return this.documentTypeDescription; }
      // Raises PropertyChanged on every assignment, even when the value is unchanged, unlike the
      // guarded setters below.
      set
      {
        this.documentTypeDescription = value;
        this.NotifyPropertyChanged("DocumentTypeDescription");
      }
    }

    private Int64 recordId;
    public Int64 RecordId
    {
      get { return this.recordId; }
      set
      {
        if (value != this.recordId)
        {
          this.recordId = value;
          this.NotifyPropertyChanged("RecordId");
        }
      }
    }

    private int internalID;
    public Int32 InternalId
    {
      get { return this.internalID; }
      // Changes here raise no PropertyChanged.
      set
      {
        this.internalID = value;
      }
    }

    private Int64 detailId;
    public Int64 DetailId
    {
      get { return this.detailId; }
      set
      {
        if (value != this.detailId)
        {
          this.detailId = value;
          this.NotifyPropertyChanged("DetailId");
        }
      }
    }


    private Nullable<Int32> issueState;
    public Nullable<Int32> IssueState
    {
      get { return this.issueState; }
      set
      {
        // This is a nullable comparison: going from null to a value, or from a value to null,
        // counts as a change, while null to null does not.
        if (value != this.issueState)
        {
          this.issueState = value;
          this.NotifyPropertyChanged("IssueState");
        }
      }
    }

    private Nullable<Int32> issueCountry;
    public Nullable<Int32> IssueCountry
    {
      get { return this.issueCountry; }
      set
      {
        if (value != this.issueCountry)
        {
          this.issueCountry = value;
          this.NotifyPropertyChanged("IssueCountry");
        }
      }
    }

    private Nullable<DateTime> issueDate;
    public Nullable<DateTime> IssueDate
    {
      get { return this.issueDate; }
      set
      {
        if (value != this.issueDate)
        {
          this.issueDate = value;
          this.NotifyPropertyChanged("IssueDate");
        }
      }
    }

    private Nullable<DateTime> verifiedDate;
    public Nullable<DateTime> VerifiedDate
    {
      get { return this.verifiedDate; }
      set
      {
        if (value != this.verifiedDate)
        {
          this.verifiedDate = value;
          this.NotifyPropertyChanged("VerifiedDate");
        }
      }
    }

    private String issueNumber;
    public String IssueNumber
    {
      get { return this.issueNumber; }
      set
      {
        this.issueNumber = value;
        this.NotifyPropertyChanged("IssueNumber");
      }
    }

    /// <summary>
    /// Image, Pdf and DocumentTypeId raise no PropertyChanged, so subscribers are not told when
    /// they change.
    /// </summary>
    public Byte[] Image { get; set; }

    public Byte[] Pdf { get; set; }

    private Nullable<DateTime> expiration;
    public Nullable<DateTime> Expiration
    {
      get { return this.expiration; }
      set
      {
        if (value != this.expiration)
        {
          this.expiration = value;
          this.NotifyPropertyChanged("Expiration");
        }
      }
    }

    private Nullable<DateTime> scannedDate;
    public Nullable<DateTime> ScannedDate
    {
      get { return this.scannedDate; }
      set
      {
        if (value != this.scannedDate)
        {
          this.scannedDate = value;
          this.NotifyPropertyChanged("ScannedDate");
        }
      }
    }

    public Boolean IsExpired
    {
      get
      {
        // A document with no expiration date is never reported as expired.
        if (!this.Expiration.HasValue)
        {
          return false;
        }

        // Only the date parts are compared, so a document stays valid through its whole expiration
        // day and counts as expired from the next day on. Today is taken from
        // Bralavia.Database.WGDB.Now, not from DateTime.Now.
        return (Bralavia.Database.WGDB.Now.Date > this.Expiration.Value.Date);
      }
    }

    /// <summary>
    /// No setter in this class updates this flag. It changes only when assigned directly.
    /// </summary>
    public Boolean IsChanged { get; set; }

    #endregion

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    void NotifyPropertyChanged(String info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
      }
    }

    #endregion
  }
}
