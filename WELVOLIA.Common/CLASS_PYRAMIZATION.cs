/*
 * Parses an XML distribution into levels, each with a probability weight, a fixed amount and a
 * percentage of the recharge. It then picks one level, either by a 1..100 random draw or by a
 * number the caller gives, and returns recharge × percentage / 100 + fixed amount. The XML is read
 * once, in the constructor, and every Calculate call reuses the parsed level list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Security.Cryptography;

namespace WELVOLIA.Common
{
  public class Pyramization
  {

    const Int32 DT_COLUMN_PROBABILITY = 0;
    const Int32 DT_COLUMN_FIX = 1;
    const Int32 DT_COLUMN_RECHARGE = 2;

    DataTable DistributionTable;
    List<PyramizationLevel> PyramizationDist;

    /// <summary>
    /// The draw range is 1..100, and MaximumRandomRange also divides PctRecharge below, so each
    /// PctRecharge is a percentage.
    /// </summary>
    const Int32 MinimumRandomRange = 1;
    const Int32 MaximumRandomRange = 100;

    decimal Recharge = 0;




    /// <summary>
    /// Parsing happens here, so malformed XML makes the constructor throw.
    /// </summary>
    public Pyramization(decimal Recharge, String Xml)
    {

      this.Recharge = Recharge;

      LoadPyramizationDistribution(Xml);
    }

    public decimal Calculate()
    {
      return Calculate(0);
    }

    /// <summary>
    /// LevelNumber 0 means a random draw; any other value is used directly as the draw, for example
    /// 65.
    /// </summary>
    public decimal Calculate(Int32 LevelNumber)
    {
      return CalculateDistribution(LevelNumber);
    }


    void LoadPyramizationDistribution(String Xml)
    {
      LoadDistributionTable(Xml);
      PyramizationDist = new PyramizationLevel().GetPyramizationLevelList(DistributionTable);
    }

    private void LoadDistributionTable(String Xml)
    {
      StringReader strRead = new StringReader(Xml);
      DataSet ds = new DataSet();
      ds.ReadXml(strRead);

      // Only the first table is used, and PyramizationLevel reads its columns by position, so
      // column order in the XML matters.
      DistributionTable = ds.Tables[0];
    }

    decimal CalculateDistribution()
    {
      return CalculateDistribution(0);
    }

    decimal CalculateDistribution(Int32 LevelNumber)
    {
      Int32 RandomNumber;
      PyramizationLevel PyrizationResult;
      decimal RechargeReturn;

      RandomNumber = LevelNumber == 0 ? GenerateRandomNumber() : LevelNumber;

      PyrizationResult = SearchPyramizationLevel(RandomNumber);
      // Example: levels (50,0,10), (30,5,20), (20,10,50) and draw 65; the running totals 50 and 80
      // select the second level, so a recharge of 200 gives 200*20/100+5 = 45.
      RechargeReturn = Recharge * (Decimal)PyrizationResult.PctRecharge / MaximumRandomRange + (Decimal)PyrizationResult.Fix;

      return RechargeReturn;
    }

    PyramizationLevel SearchPyramizationLevel(Int32 Probability)
    {
      // Running total of the probabilities, so each level covers a band of draws: 1..50, 51..80,
      // 81..100 in the example.
      Int32 ProbabilityCount = 0;

      foreach (PyramizationLevel PyramizationDef in PyramizationDist)
      {
        ProbabilityCount += PyramizationDef.Probability;

        if (Probability <= ProbabilityCount)
        {
          return PyramizationDef;
        }
      }

      // Reached only when Probability is larger than the sum of every level's probability.
      return null;
    }

    Int32 GenerateRandomNumber()
    {
      Byte[] _random_bytes = new Byte[4];

      using (RandomNumberGenerator _rng = RandomNumberGenerator.Create())
      {
        _rng.GetBytes(_random_bytes);
      }

      // The modulo is taken by 100, so the result is always in 1..100.
      return MinimumRandomRange + (Int32)(BitConverter.ToUInt32(_random_bytes, 0) % (UInt32)(MaximumRandomRange - MinimumRandomRange + 1));
    }

  }

  /// <summary>
  /// A PyramizationLevel instance serves both as one parsed row and as the factory that builds the
  /// list from the table.
  /// </summary>
  class PyramizationLevel
  {

    const Int32 DT_COLUMN_PROBABILITY = 0;
    const Int32 DT_COLUMN_FIX = 1;
    const Int32 DT_COLUMN_PCT_RECHARGE = 2;

    public Int32 Probability { get; set; }
    public Int32 Fix { get; set; }
    public Int32 PctRecharge { get; set; }

    public List<PyramizationLevel> GetPyramizationLevelList(DataTable PyramizationDistTable)
    {
      List<PyramizationLevel> PyramizationLevelList = new List<PyramizationLevel>();

      foreach (DataRow Row in PyramizationDistTable.Rows)
      {
        PyramizationLevelList.Add(DataRowToObject(Row));
      }

      return PyramizationLevelList;
    }

    /// <summary>
    /// Columns are taken by position (0 = probability, 1 = fix, 2 = percent), not by name; any
    /// value Convert.ToInt32 cannot parse throws.
    /// </summary>
    private PyramizationLevel DataRowToObject(DataRow Row)
    {
      return new PyramizationLevel
      {
        Probability = Convert.ToInt32(Row.ItemArray[DT_COLUMN_PROBABILITY]),
        Fix = Convert.ToInt32(Row.ItemArray[DT_COLUMN_FIX]),
        PctRecharge = Convert.ToInt32(Row.ItemArray[DT_COLUMN_PCT_RECHARGE])
      };
    }

  }
}
