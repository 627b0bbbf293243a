using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Logger;
using WELVOLIA.Common.Utilities;

namespace WELVOLIA.Common.GenericReport.Factories
{
  /// <summary>
  /// This class create a response to return the data report
  /// </summary>
  class ReportToolGetDataResponseFactory
  {
    /// <summary>
    /// This class create responses
    /// </summary>
    /// <param name="request">GetDataBaseReportRequest</param>
    /// <param name="dts">DataSet with the information from store</param>
    /// <returns></returns>
    internal static ReportToolGetDataResponse Create(GetDataBaseReportRequest request, DataSet dts)
    {
      ReportToolGetDataResponse response = new ReportToolGetDataResponse();
      response.MetaDatas = new List<ReportToolDesignSheetsDataDTO>();

      // Sheet configuration must match the result sets one to one; a mismatch throws, and the
      // service callers do not catch it.
      if (request.Report.Sheets == null || dts.Tables.Count != request.Report.Sheets.Length)
      {
        throw new IndexOutOfRangeException("The number of sheets is different to the result of the store");
      }

      ReportToolDesignSheetsDataDTO dt;

      for (int i = 0; i < dts.Tables.Count; i++)
      {
        dt = new ReportToolDesignSheetsDataDTO();
        dt.DataReport = dts.Tables[i];
        // Columns are renamed to localized labels before the table takes the sheet name.
        SetLanguageColumns(request.Report.Sheets[i].Columns, dt.DataReport);
        dt.DataReport.TableName = request.Report.Sheets[i].SheetName;
        dt.Columns = request.Report.Sheets[i].Columns;
        dt.LanguageResources = request.Report.Sheets[i].LanguageResources;
        // A result set with one column and no rows counts as a placeholder and is left out of the
        // report sheets.
        if (dts.Tables[i].Columns.Count != 1 || dts.Tables[i].Rows.Count != 0)
        {
          response.MetaDatas.Add(dt);
        }
      }

      List<DataTable> listTableAux;
      foreach (ReportToolDesignSheetsDataDTO item in response.MetaDatas)
      {
        listTableAux = new List<DataTable>();
        // Every sheet's DataReport shares the same DataSet, so this pass removes the placeholder
        // tables from that shared set.
        foreach (DataTable table in item.DataReport.DataSet.Tables)
        {
          if (table.Columns.Count == 1 && table.Rows.Count == 0)
          {
            listTableAux.Add(table);
          }
        }

        // Removal happens after the scan because changing the Tables collection while enumerating
        // it would throw.
        foreach (DataTable table in listTableAux)
        {
          item.DataReport.DataSet.Tables.Remove(table);
        }
      }

      response.Code = 1;
      response.Success = true;
      response.Message = "It was successfully obtained information";
      return response;
    }

    /// <summary>
    ///  This method allows to return a error response
    /// </summary>
    /// <returns></returns>
    internal static ReportToolGetDataResponse Create()
    {
      return new ReportToolGetDataResponse()
      {
        Code = 7763,
        Success = false,
        MetaDatas = null,
        Message = "error"
      };
    }

    /// <summary>
    /// This method allows to return a error response
    /// </summary>
    /// <param name="Message"></param>
    /// <returns></returns>
    internal static ReportToolGetDataResponse Create(string Message)
    {
      return new ReportToolGetDataResponse()
      {
        Code = 7764,
        Success = false,
        MetaDatas = null,
        Message = Message
      };
    }


    #region "Private methods"

    /// <summary>
    /// Change the name of the columns in DataTable in agreement with ReportToolDesignColumn
    /// </summary>
    /// <param name="columns"></param>
    /// <param name="dt"></param>
    private static void SetLanguageColumns(ReportToolDesignColumn[] columns, DataTable dt)
    {
      if (columns == null)
        return;
      foreach (DataColumn item in dt.Columns)
      {
        item.ColumnName = SearchLabel(item.ColumnName, columns);
      }
    }

    /// <summary>
    /// This method allows to search the string for the columns DataTable
    /// </summary>
    /// <param name="code"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    private static string SearchLabel(string code, ReportToolDesignColumn[] columns)
    {
      string label = code;
      bool find = false;
      foreach (var item in columns)
      {
        // Columns lacking either NLS09 or NLS10 text are never used for a label.
        if (item.LanguageResources == null
          || item.LanguageResources.NLS09 == null
          || item.LanguageResources.NLS10 == null)
        {
          continue;
        }
        switch (item.EquityMatchType)
        {
          // Contains replaces just the matching part, e.g. code "TOTAL_X" with Code "TOTAL"
          // becomes label plus "_X"; the match is case-sensitive.
          case EquityMatchType.Contains:
            if (code.Contains(item.Code))
            {
              label = label.Replace(item.Code, item.LanguageResources.GetLabel());
              find = true;
            }
            break;

          case EquityMatchType.Equality:
          default:
            // Equality ignores case and replaces the whole name.
            if (code.ToLower() == item.Code.ToLower())
            {
              label = item.LanguageResources.GetLabel();
              find = true;
            }
            break;
        }

        // The first matching column wins; the rest of the array is not checked.
        if (find)
        {
          find = false;
          break;
        }

      }
      return label;
    }

    #endregion
  }
}
