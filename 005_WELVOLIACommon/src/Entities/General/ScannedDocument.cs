using System;


namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Representation of scanned document
  /// </summary>
  public class ScannedDocument : System.ComponentModel.INotifyPropertyChanged
  {
    #region Attributes

    private string documentTypeDescription;
    private DateTime? expiration;
    private DateTime? scannedDate;
    private DateTime? issueDate;
    private int? issueCountry;
    private int? issueState;
    private string issueNumber;
    private DateTime? verifiedDate;
    private long recordId;
    private long detailId;
    private int internalID;
    #endregion

    #region Public Properties

    /// <summary>
    /// Id of document type of <see cref="CustomerIdentificationType"/>
    /// </summary>
    public int DocumentTypeId { get; set; }

    /// <summary>
    /// Description of document type
    /// </summary>
    public String DocumentTypeDescription
    {
      get
      {
        return this.documentTypeDescription;
      }

      set
      {
        // This setter always raises the event, even when the value does not change, unlike the id
        // and date setters.
        this.documentTypeDescription = value;
        this.NotifyPropertyChanged("DocumentTypeDescription");
      }
    }

    /// <summary>
    /// Id for registry in database
    /// </summary>
    public long RecordId
    {
      get
      {
        return this.recordId;
      }

      set
      {
        // Notifies only on a real change, to avoid redundant updates of bound controls.
        if (value != this.recordId)
        {
          this.recordId = value;
          this.NotifyPropertyChanged("RecordId");
        }
      }
    }

    /// <summary>
    /// Id for relation in glocal table
    /// </summary>
    public int InternalId
    {
      get
      {
        return this.internalID;
      }

      set
      {
        // InternalId raises no change notification, so bound controls are not refreshed when it
        // changes.
        this.internalID = value;
      }
    }

    /// <summary>
    /// Id for registry in general params
    /// </summary>
    public long DetailId
    {
      get
      {
        return this.detailId;
      }

      set
      {
        if (value != this.detailId)
        {
          this.detailId = value;
          this.NotifyPropertyChanged("DetailId");
        }
      }
    }

    /// <summary>
    /// Id for state of document
    /// </summary>
    public int? IssueState
    {
      get
      {
        return this.issueState;
      }

      set
      {
        if (value != this.issueState)
        {
          this.issueState = value;
          this.NotifyPropertyChanged("IssueState");
        }
      }
    }

    /// <summary>
    /// Id of issue country document
    /// </summary>
    public int? IssueCountry
    {
      get
      {
        return this.issueCountry;
      }

      set
      {
        if (value != this.issueCountry)
        {
          this.issueCountry = value;
          this.NotifyPropertyChanged("IssueCountry");
        }
      }
    }

    /// <summary>
    /// Date of issue document
    /// </summary>
    public DateTime? IssueDate
    {
      get
      {
        return this.issueDate;
      }

      set
      {
        if (value != this.issueDate)
        {
          this.issueDate = value;
          this.NotifyPropertyChanged("IssueDate");
        }
      }
    }

    /// <summary>
    /// Date of verification
    /// </summary>
    public DateTime? VerifiedDate
    {
      get
      {
        return this.verifiedDate;
      }

      set
      {
        if (value != this.verifiedDate)
        {
          this.verifiedDate = value;
          this.NotifyPropertyChanged("VerifiedDate");
        }
      }
    }

    /// <summary>
    /// Number of document
    /// </summary>
    public String IssueNumber
    {
      get
      {
        return this.issueNumber;
      }

      set
      {
        // This setter always notifies, even when the same number is set again.
        this.issueNumber = value;
        this.NotifyPropertyChanged("IssueNumber");
      }
    }

    /// <summary>
    /// Image of scanned document
    /// </summary>
    public byte[] Image { get; set; }

    /// <summary>
    /// Date of expiration
    /// </summary>
    public DateTime? Expiration
    {
      get
      {
        return this.expiration;
      }

      set
      {
        if (value != this.expiration)
        {
          this.expiration = value;
          this.NotifyPropertyChanged("Expiration");
        }
      }
    }

    /// <summary>
    /// Date when was scanned
    /// </summary>
    public DateTime? ScannedDate
    {
      get
      {
        return this.scannedDate;
      }

      set
      {
        if (value != this.scannedDate)
        {
          this.scannedDate = value;
          this.NotifyPropertyChanged("ScannedDate");
        }
      }
    }

    /// <summary>
    /// Document is expired
    /// </summary>
    public Boolean IsExpired
    {
      get
      {
        // With no expiration date the document never counts as expired.
        if (!this.Expiration.HasValue)
        {
          return false;
        }

        // The comparison uses dates only, so a document is still valid through its whole
        // expiration day and counts as expired from the next day on.
        return (WGDB.Now.Date > this.Expiration.Value.Date);
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The event is raised only when there are subscribers, since invoking a null delegate throws.
    /// </summary>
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
