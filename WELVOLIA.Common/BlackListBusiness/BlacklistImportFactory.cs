/*
 * Assembles a blacklist import request: the log file, file path and list type go into the nested
 * import record, next to the service name and a new set of account callbacks.
 */
using Bralavia.BlackList.Application.BusinessLayer.BarredListService.Dtos;

namespace WELVOLIA.Common.BlackListBusiness
{
    public static class BlacklistImportFactory
    {
        public static BlacklistImportDto Create(string logFile, string pathFile, int typeList, string serviceName)
        {
            return new BlacklistImportDto
            {
                BlacklistImport = new BlacklistImportBaseDto
                {
                    LogFile = logFile,
                    PathFile = pathFile,
                    TypeList = typeList
                },
                ServiceName = serviceName,
                AccountsDelegates = CommonBlackListDelegates.CreateAccountsDelegates()
            };
        }
    }
}
