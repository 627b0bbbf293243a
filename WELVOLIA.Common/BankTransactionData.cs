using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds card, check or transfer details for one bank transaction. The fields are plain storage
  /// with no validation.
  /// </summary>
  public partial class BankTransactionData
  {
    // Members
    private Int64 m_operation_id;
    private CurrencyExchangeSubType m_type;
    private string m_document_number;
    private string m_bank_name;
    private string m_holder_name;
    private Int32 m_bank_country;
    private string m_card_track_data;
    private decimal m_in_amount;
    private string m_currency_code;
    private string m_card_expiration_date;
    private Boolean m_card_data_edited;
    private string m_check_routing_number;
    private string m_check_account_number;
    string m_comment;
    DateTime m_check_datetime;

    // TRANSFER

    TransactionType m_transaction_type;
    private string m_account_holder_name;

    #region Public members

    /// <summary>
    /// Operation code
    /// </summary>
    public Int64 OperationId
    {
      get { return m_operation_id; }
      set { m_operation_id = value; }
    } // OperationId

    /// <summary>
    /// Card or Check
    /// </summary>
    public CurrencyExchangeSubType Type
    {
      get { return this.m_type; }
      set { this.m_type = value; }
    }

    /// <summary>
    /// Card number
    /// </summary>
    public string DocumentNumber
    {
      get { return this.m_document_number; }
      set { this.m_document_number = value; }
    }

    /// <summary>
    /// Bank name
    /// </summary>
    public string BankName
    {
      get { return this.m_bank_name; }
      set { this.m_bank_name = value; }
    }

    /// <summary>
    /// Holder name
    /// </summary>
    public string HolderName
    {
      get { return this.m_holder_name; }
      set { this.m_holder_name = value; }
    }

    /// <summary>
    /// Bank country
    /// </summary>
    public Int32 BankCountry
    {
      get { return this.m_bank_country; }
      set { this.m_bank_country = value; }
    }

    /// <summary>
    /// Card track data
    /// </summary>
    public string TrackData
    {
      get { return this.m_card_track_data; }
      set { this.m_card_track_data = value; }
    }

    /// <summary>
    /// Amount 
    /// </summary>
    public decimal inAmount
    {
      get { return this.m_in_amount; }
      set { this.m_in_amount = value; }
    }

    /// <summary>
    /// ISO3 currency code
    /// </summary>
    public string CurrencyCode
    {
      get { return this.m_currency_code; }
      set { this.m_currency_code = value; }
    }

    /// <summary>
    /// YYYYMM
    /// </summary>
    public string ExpirationDate
    {
      get { return this.m_card_expiration_date; }
      set { this.m_card_expiration_date = value; }
    }

    /// <summary>
    /// Check routing number
    /// </summary>
    public string RoutingNumber
    {
      get { return this.m_check_routing_number; }
      set { this.m_check_routing_number = value; }
    }

    /// <summary>
    /// Check account number
    /// </summary>
    public string AccountNumber
    {
      get { return this.m_check_account_number; }
      set { this.m_check_account_number = value; }
    }

    /// <summary>
    /// TrackData/HolderName/ExpirationDate edited manually
    /// </summary>
    public Boolean CardEdited
    {
      get { return m_card_data_edited; }
      set { m_card_data_edited = value; }
    }

    /// <summary>
    /// Check Comments
    /// </summary>
    public string Comments
    {
      get { return this.m_comment; }
      set { this.m_comment = value; }
    }

    /// <summary>
    ///  Check Date
    /// </summary>
    public DateTime CheckDate
    {
      get { return this.m_check_datetime; }
      set { this.m_check_datetime = value; }
    }

    /// <summary>
    /// TransactionType
    /// </summary>
    public TransactionType TransactionType
    {
      get { return this.m_transaction_type; }
      set { this.m_transaction_type = value; }
    }

    /// <summary>
    /// Bank Account Holder Name
    /// </summary>
    public string AccountHolderName
    {
      get { return this.m_account_holder_name; }
      set { this.m_account_holder_name = value; }
    }

    #endregion
  }
}
