/*
 * Writes a posted log's Content to a file under the company's Istek folder, after recording the
 * AppId as a device.
 */
using System;
using System.Web.Http;
using System.Net;
using System.Net.Http;

public class LogCreateController : ApiController
{   
    public HttpResponseMessage CreateLog([FromBody] RequestBody body)
    {
        DateTime logDate;
        // An unparsable LogDate leaves DateTime.MinValue, so the file name starts "010101000000".
        DateTime.TryParse(body.LogDate, out logDate);
        string basePath = ApiTools.GetApiPath(body.FirmaId);
        string logPath = ApiTools.GetResourcePath(basePath, body.Istek);

        ApiTools.ApiDeviceInfoKontrol(basePath, body.AppId);

        string logFile =  string.Format("{0:yyMMddHHmmss}Ref={1}", logDate, body.LogRef);
        // The file becomes "<date>Ref=<LogRef>.log" once WriteLog appends the extension.
        string fullpath = ApiTools.GetSafePath(logPath, logFile);

        ApiTools.WriteLog(fullpath, body.Content);

        return Request.CreateResponse(HttpStatusCode.OK);
    }

}
