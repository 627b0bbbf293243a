/*
 * Runs a report for one day. It reads the entrances, groups them once with IFSGroupData, then has
 * one generator per requested file type write its file from the shared group result. The status
 * starts as Generated and becomes Error when any generator returns false or any error message was
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.IFS.Abstract;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.IFS.Enums;
using WELVOLIA.Common.IFS.Generators;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS
{
  public class IFSReporter
  {
    /// <summary>
    /// Inside this class, Func&lt;IFSFileGenerator&gt; refers to this nested delegate.
    /// </summary>
    public delegate TResult Func<TResult>();

    private IDictionary<IFSFileType, Func<IFSFileGenerator>> Generators;

    public IFSReporter()
    {
      IFSRepository _repository = new IFSRepository();

      // Both factories capture the same repository instance and build a new generator on each
      // call.
      this.Generators = new Dictionary<IFSFileType, Func<IFSFileGenerator>>
      {
        { IFSFileType.IFSCharges, () => { return new IFSFileChargesGenerator(_repository); } },
        { IFSFileType.IFSInvoices, () => { return new IFSFileInvoicesGenerator(_repository);} }
      };
    }

    public IFSReporterResult CreateFile(
      DateTime reportDate,
      IList<IFSFileType> files,
      String filePath,
      IFSGenerationType generationType,
      int? userId)
    {
      IFSStatus result = IFSStatus.Generated;
      IList<String> errors = new List<String>();
      IList<String> exported_errors = new List<String>();
      DateTime generation_date = DateTime.Now;

      IFSRepository repository = new IFSRepository();
      DataTable entrances = null;

      try
      {
        entrances = repository.GetEntrancesByWorkingDay(reportDate);

        // With no rows, activity is saved for each requested file with status NoData and an empty
        // file name, and the method returns without running any generator.
        if (entrances.Rows.Count == 0)
        {
          result = IFSStatus.NoData;
          foreach (IFSFileType itemFile in files)
          {
            repository.SaveActivity(reportDate, itemFile, result, userId, generation_date, filePath, string.Empty, generationType);
          }

          return new IFSReporterResult
          {
            Errors = errors,
            Status = result
          };
        }
      }
      catch (Exception e)
      {
        // A failed read is recorded and processing continues with entrances null. GroupData then
        // returns null, so the generators receive a null group result.
        errors.Add(e.Message);
      }

      // exported_errors holds only read errors; messages that GroupData later adds to errors
      // through ref are not copied into it.
      foreach (String error in errors)
      {
        exported_errors.Add(error);
      }

      IFSGroupData group_data = new IFSGroupData();
      IFSGroupResult group_result = group_data.GroupData(reportDate, entrances, ref errors);

      // Generación de ficheros.
      foreach (IFSFileType itemFile in files)
      {
        IFSFileGenerator generator = this.CreateInstance(itemFile);
        IList<String> itemErrors = new List<String>();

        if (!generator.CreateFile(
          itemFile,
          group_result,
          filePath,
          reportDate,
          generation_date,
          generationType,
          userId,
          itemErrors,
          exported_errors))
        {
          result = IFSStatus.Error;
        }

        foreach (String itemError in itemErrors)
        {
          errors.Add(itemError);
        }
      }

      if (errors.Count > 0)
      {
        result = IFSStatus.Error;
      }

      return new IFSReporterResult
      {
        Errors = errors,
        Status = result
      };
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a file type that has no factory in
    /// Generators.
    /// </summary>
    public IFSFileGenerator CreateInstance(IFSFileType fileType)
    {
      return this.Generators[fileType]();
    }
  }
}
