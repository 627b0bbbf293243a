/*
 * Base for CSV export files: subclasses give the file name prefix, header text and rows, and
 * CreateFile writes them. CreateFile writes the CSV, then writes a log file when there are errors
 * or the run is automatic, raises one alarm per error and records the run through the repository.
 * The caller's errors list is both input and output: write failures are appended to it, and it
 * alone decides the result and the saved status.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.IFS.Enums;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Abstract
{
    public abstract class IFSFileGenerator
    {
        /// <summary>
        /// Used here only to record each run through SaveActivity.
        /// </summary>
        protected readonly IIFSRepository IfsRepository;

        public abstract string TypeName { get; }

        public abstract string FileName { get; }

        public abstract string Header { get; }

        /// <summary>
        /// Returns the rows for the file; each row is written with its ToCSV text.
        /// </summary>
        public abstract IList<IIFSDataResult> GetData(IFSGroupResult Data);

        public IFSFileGenerator(IIFSRepository ifsRepository)
        {
            IfsRepository = ifsRepository;
        }

        /// <summary>
        /// The CSV and log names share the prefix and a fourteen-digit ddMMyyyyHHmmss stamp from
        /// dateFile, so both files of one run match.
        /// </summary>
        public bool CreateFile(IFSFileType fileType, IFSGroupResult data, string filePath, DateTime reportDate, DateTime dateFile, IFSGenerationType generationType, Int32? userId, IList<string> errors, IList<string> errors_general)
        {
            var output_file_name = string.Format("{0}{1}.csv", FileName, dateFile.ToString("ddMMyyyyHHmmss"));
            var output_error_file_name = string.Format("{0}{1}.log", FileName, dateFile.ToString("ddMMyyyyHHmmss"));
            var fileNamePath = System.IO.Path.Combine(filePath, output_file_name);
            // With null data no CSV is written, yet the log, alarms and activity record still
            // follow, and the run counts as OK when errors is empty.
            if (data != null)
            {
                try
                {
                    // Obtenemos el contenido del fichero
                    var dataFile = GetData(data);

                    // Generamos el fichero con toda la información
                    using (var file = new System.IO.StreamWriter(fileNamePath))
                    {
                        // The header line is written only when the subclass returns a non-empty
                        // header.
                        if (!string.IsNullOrEmpty(Header))
                        {
                            file.WriteLine(Header);
                        }

                        foreach (var line in dataFile)
                        {
                            file.WriteLine(line.ToCSV());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The StreamWriter creates or overwrites the file, so a failure part way
                    // through can leave a partial CSV while the message goes into errors.
                    errors.Add(ex.Message);
                }
            }

            // Automatic runs always get a log file; manual runs get one only when there are
            // errors.
            if (errors.Count > 0 || errors_general.Count > 0 || generationType == IFSGenerationType.Automatic)
            {
                //Generamos el fichero "LOG" para almacenar el log de errores.
                var logNamePath = System.IO.Path.Combine(filePath, output_error_file_name);

                try
                {
                    using (var file = new System.IO.StreamWriter(logNamePath))
                    {
                        if (errors.Count > 0 || errors_general.Count > 0)
                        {
                            // General errors are written before file errors, under one heading
                            // line.
                            file.WriteLine(string.Format("El fichero {0} generado a las {1} no ha sido generado correctamente por los siguientes motivos:",
                                                            fileNamePath, dateFile.ToString("dd/MM/yyyy HH:mm:ss")));
                            foreach (string error in errors_general)
                            {
                                file.WriteLine(error);
                            }
                            foreach (string error in errors)
                            {
                                file.WriteLine(error);
                            }
                        }
                        else
                        {
                            file.WriteLine(string.Format("El fichero {0} ha sido generado correctamente a las {1}.",
                                                            fileNamePath, dateFile.ToString("dd/MM/yyyy HH:mm:ss")));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed log write is appended to errors, so it also raises an alarm and
                    // marks the run NOK.
                    errors.Add(ex.Message);
                }

                foreach (var error in errors_general)
                {
                    // One alarm per error; a missing userId is sent as 0, and the alarm code ORs
                    // the user alarm type with the IFS export error flag.
                    Bralavia.Database.Alarm.Register(AlarmSourceCode.User, userId.HasValue == true ? userId.GetValueOrDefault() : 0, String.Format("FILE NAME: {0} - REPORTED DATE {1}", fileNamePath,
                        reportDate.ToString("yyyy/MM/dd")), (int)WELVOLIA.Common.Alarms.AlarmCodeType.User | (int)WELVOLIA.Common.IFS.IFSManager.AlarmIFSUserDefined.IFS_ExportationError, error,
                        AlarmSeverity.Error);
                }

                foreach (var error in errors)
                {
                    Bralavia.Database.Alarm.Register(AlarmSourceCode.User, userId.HasValue == true ? userId.GetValueOrDefault() : 0, String.Format("FILE NAME: {0} - REPORTED DATE {1}", fileNamePath,
                        reportDate.ToString("yyyy/MM/dd")), (int)WELVOLIA.Common.Alarms.AlarmCodeType.User | (int)WELVOLIA.Common.IFS.IFSManager.AlarmIFSUserDefined.IFS_ExportationError, error,
                        AlarmSeverity.Error);
                }
            }

            // Status looks only at errors, so errors_general alone still records OK and returns
            // true; the CSV name is saved even when no CSV was written.
            IfsRepository.SaveActivity(reportDate: reportDate, fileType: fileType, status: errors.Count == 0 ? IFSStatus.OK : IFSStatus.NOK,
                userId: userId, generationDate: dateFile, filePath: filePath, fileName: output_file_name, generationType: generationType);

            return errors.Count == 0;
        }
    }
}
