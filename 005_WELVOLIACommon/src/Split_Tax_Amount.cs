/*
 * Holds a gross amount together with the tax it contains, and derives the taxable base as their
 * difference; both amounts start at zero.
 */
using WELVOLIA.Common;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class Split_Tax_Amount
  {
    private Currency m_tax;
    private Currency m_gross_amount;

    public Split_Tax_Amount()
    {
      m_tax = 0;
      m_gross_amount = 0;
    }

    public Currency Base
    {
      get
      {
        // Computed on every read and never stored, e.g. gross 116 with tax 16 gives base 100.
        return m_gross_amount - m_tax;
      }
    }
    public Currency Tax
    {
      get { return m_tax; }
      set { m_tax = value; }
    }
    public Currency GrossAmount
    {
      get { return m_gross_amount; }
      set { m_gross_amount = value; }
    }

  }
}
