/*
 * Data access for IFS file generation: it reads the entrances of one working day as a DataTable
 * and records a generation attempt with its file type, status, generation type, time and output
 * file, where the user id may be null.
 */
using System;
using System.Data;
using WELVOLIA.Common.IFS.Enums;
namespace WELVOLIA.Common.IFS.Interfaces
{
    public interface IIFSRepository
    {
        DataTable GetEntrancesByWorkingDay(DateTime reportDate);

        bool SaveActivity(DateTime reportDate, IFSFileType fileType, IFSStatus status, int? userId, DateTime generationDate, string filePath, string fileName, IFSGenerationType generationType);
    }
}
