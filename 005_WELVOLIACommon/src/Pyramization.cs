/*
 * Computes a randomised amount from a recharge and a level table loaded from XML. The XML becomes
 * a DataSet whose first table lists levels by column position: probability, fixed amount and
 * recharge percentage. A draw from 1 to 100, or a number the caller supplies, picks the first
 * level whose running probability total reaches it. The result is Recharge × percentage / 100 +
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.SqlClient;


namespace WELVOLIA.Common
{
  public class Pyramization
  {
    private const Int32 DT_COLUMN_PROBABILITY = 0;
    private const Int32 DT_COLUMN_FIX = 1;
    private const Int32 DT_COLUMN_RECHARGE = 2;

    private const Int32 MinimumRandomRange = 1;
    private const Int32 MaximumRandomRange = 100;

    // Contains all levels of distribution  
    private DataTable DistributionTable;
    private List<PyramizationLevel> PyramizationDist = null;
    private Decimal Recharge;

    public Pyramization(Decimal Recharge, String Xml)
    {
      this.Recharge = Recharge;
      LoadPyramizationDistribution(Xml);
    }

    public decimal Calculate()
    {
      return Calculate(0);
    }

    public Decimal Calculate(Int32 LevelNumber)
    {
      return CalculateDistribution(LevelNumber);
    }

    private void LoadPyramizationDistribution(string Xml)
    {
      LoadDistributionTable(Xml);
      PyramizationDist = new PyramizationLevel().GetPyramizationLevelList(DistributionTable);
    }

    private void LoadDistributionTable(String Xml)
    {  
      StringReader Reader = new StringReader(Xml);
      DataSet Distribution = new DataSet();
      XmlReaderSettings Settings = new XmlReaderSettings();

      // With DTD processing ignored and no resolver, reading the XML cannot fetch external
      // entities or documents.
      Settings.DtdProcessing = DtdProcessing.Ignore;
      Settings.XmlResolver = null;

      using (XmlReader SafeReader = XmlReader.Create(Reader, Settings))
      {
        Distribution.ReadXml(SafeReader);
      }
      // Only the first table is used, and PyramizationLevel reads its columns by position, not by
      // name.
      DistributionTable = Distribution.Tables[0];
    }

    private Decimal CalculateDistribution()
    {
      return CalculateDistribution(0);
    }

    private Decimal CalculateDistribution(Int32 LevelNumber)
    {
      PyramizationLevel PDist;
      // A LevelNumber of 0 means draw at random; any other value is used as the draw itself, so
      // Calculate(65) always picks the same level.
      Int32 RandomNumber = LevelNumber == 0 ? GenerateRandomNumber() : LevelNumber;

      PDist = SearchPyramizationLevel(RandomNumber);
      
      // With Recharge 200, PctRecharge 10 and Fix 5, the result is 200 × 10 / 100 + 5 = 25,
      // computed in decimal.
      return Recharge * PDist.PctRecharge / MaximumRandomRange + PDist.Fix;
    }

    private PyramizationLevel SearchPyramizationLevel(Int32 Probability)
    {
      Int32 sum = 0;
      foreach (PyramizationLevel lvl in PyramizationDist)
      {
        // The levels form cumulative bands in table order. Probabilities 50, 30 and 20 cover 1–50,
        // 51–80 and 81–100, so a draw of 65 picks the second level.
        sum += lvl.Probability;

        if (Probability <= sum)
        {
          return lvl;
        }
      }

      return null;
    }
    
    private Int32 GenerateRandomNumber()
    {
      Random rnd = new Random();

      // Random.Next excludes its upper bound, so adding 1 makes 100 reachable.
      return rnd.Next(MinimumRandomRange, MaximumRandomRange + 1);
    }

  }

  class PyramizationLevel
  {
    private const Int32 DT_COLUMN_PROBABILITY = 0;
    private const Int32 DT_COLUMN_FIX = 1;
    private const Int32 DT_COLUMN_PCT_RECHARGE = 2;

    public Int32 Probability { get; set; }
    public Int32 Fix { get; set; }
    public Int32 PctRecharge { get; set; }

    public List<PyramizationLevel> GetPyramizationLevelList(DataTable PyramizationDistTable)
    {      
      List<PyramizationLevel> lstPyramizationLevel = new List<PyramizationLevel>();

      foreach (DataRow Row in PyramizationDistTable.Rows)
      {
        lstPyramizationLevel.Add(DataRowToObject(Row));
      }

      return lstPyramizationLevel;
    }

    private PyramizationLevel DataRowToObject(DataRow Row)
    {
      PyramizationLevel pyramizationLevel = new PyramizationLevel()
      {
        Probability = Convert.ToInt32(Row.ItemArray[DT_COLUMN_PROBABILITY]),
        Fix = Convert.ToInt32(Row.ItemArray[DT_COLUMN_FIX]),
        PctRecharge = Convert.ToInt32(Row.ItemArray[DT_COLUMN_PCT_RECHARGE])
      };

      return pyramizationLevel;
    }
  }

}
