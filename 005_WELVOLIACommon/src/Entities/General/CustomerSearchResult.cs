using System;

using WELVOLIA.Common.Entrances;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// DataBase entity representation of Customer search result
  /// </summary>
  public class CustomerSearchResult : INotifyPropertyChanged
  {
    /// <summary>
    /// Customer system identifier
    /// </summary>
    public Int64 AccountNumber { get; set; }

    /// <summary>
    /// Customer first name
    /// </summary>
    public String Name { get; set; }

    /// <summary>
    /// Customer last name
    /// </summary>
    public String Lastname { get; set; }

    /// <summary>
    /// Customer document id, can be DNI, passport, driver license
    /// </summary>
    public String Document { get; set; }

    /// <summary>
    /// Customer birthdate
    /// </summary>

    public DateTime BirthDate { get; set; }

    /// <summary>
    /// BlackListResultInfo
    /// </summary>
    private BlackListResultInfo blackListResultInfo;

    public BlackListResultInfo BlackListResultInfo
    {
      get
      {
        return this.blackListResultInfo;
      }
      set
      {
        // The comparison is by reference, so assigning an equal but separate instance still raises
        // the event.
        if ((value != this.blackListResultInfo))
        {
          this.blackListResultInfo = value;
          // The event carries the property name, so handlers that filter by property name
          // will see it.
          this.NotifyPropertyChanged("BlackListResultInfo");
        }
      }

    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(String info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }

  }
}
