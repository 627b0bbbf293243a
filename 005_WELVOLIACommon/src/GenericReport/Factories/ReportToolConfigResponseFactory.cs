/*
 * Builds ReportToolConfigResponse objects in three ways. One filters an already loaded report list
 * down to one menu location, one converts a freshly queried DataTable, and one returns a bare
 * status with an empty list. Each sets the Success, Code and Message fields that callers check.
 * The filtering form reports Code 0 on success and -1 on failure, and the DataTable form reports
 * Code 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport.Factories
{
    /// <summary>
    /// factory that builds the ReportToolConfigResponse entity 
    /// </summary>
    static class ReportToolConfigResponseFactory
    {
        /// <summary>
        /// Create de entity with data
        /// </summary>
        /// <param name="request"></param>
        /// <param name="_list_reports"></param>
        /// <returns></returns>
        public static ReportToolConfigResponse Create(ReportToolConfigRequest request, List<ReportToolConfigDTO> _list_reports, bool IsMultiSite = false)
        {
            ReportToolConfigResponse _response = new ReportToolConfigResponse();
            List<ReportToolConfigDTO> _result = new List<ReportToolConfigDTO>();

            try
            {
                // Keeps every report whose location equals the request's. It compares the
                // multisite property in multisite mode and the plain one otherwise. An empty input
                // list yields an empty but successful response.
                foreach (ReportToolConfigDTO _report in _list_reports)
                {
                    if (IsMultiSite)
                    {
                        if (_report.LocationMenuMultiSite == request.LocationMenuMultiSite)
                        {
                            _result.Add(_report);
                        }
                    }
                    else
                    {
                        if (_report.LocationMenu == request.LocationMenu)
                        {
                            _result.Add(_report);
                        }
                    }

                }

                _response.ReportToolConfigs = _result;
                _response.Code = 0;
                _response.Message = "ok";
                _response.Success = true;
            }
            catch (Exception exception)
            {
                // On failure, the reports matched so far are still returned alongside the error
                // message.
                _response.ReportToolConfigs = _result;
                _response.Code = -1;
                _response.Message = exception.Message;
                _response.Success = false;
                Log.Exception(exception);
            }
            
            return _response;
        }

        /// <summary>
        /// Create de entity with all data
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        internal static ReportToolConfigResponse Create(DataTable dataTable)
        {
            // Calls the DTO factory without the multisite flag, so LocationMenuMultiSite keeps its
            // default in these DTOs. A conversion error is logged inside that factory, and this
            // response still reports success.
            IList<ReportToolConfigDTO> _list = ReportToolConfigDTOFactory.Create(dataTable);

            return new ReportToolConfigResponse()
            {
                ReportToolConfigs = _list,
                Code = 1,
                Message = "Transaction complete!",
                Success = true
            };
        }

        /// <summary>
        /// Create de entity with code, success and message
        /// </summary>
        /// <param name="code"></param>
        /// <param name="success"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static ReportToolConfigResponse Create(int code, bool success, string message)
        {
            // Uses a fresh empty list rather than null, so callers can enumerate ReportToolConfigs
            // on error responses.
            return new ReportToolConfigResponse()
            {
                ReportToolConfigs = new List<ReportToolConfigDTO>(),
                Code = code,
                Message = message,
                Success = success
            };
        }
    }
}
