/*
 * Stores and reads per-company JSON log files under the web application's resource folder.
 * GetApiPath finds a company folder, and GetResourcePath and GetSafePath build paths that must
 * stay inside their base. WriteLog writes each log name at most once. ReadLog joins the .log files
 * into a JSON array and, when the path contains "log", renames them with a trailing "~". Renamed
 * files no longer match the ".log" filter, and WriteLog will not recreate them.
 * DeviceInfoController only returns an error response.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.IO;

public class RequestBody
{
    public string AppId { get; set; }
    public string FirmaId { get; set; }
    public string Istek { get; set; }
    public string LogRef { get; set; }
    public string LogDate { get; set; }
    public string Content { get; set; }
}

public static class ApiTools
{
    /// <summary>
    /// True only when the "webapi" app setting is exactly "true"; a missing setting makes Equals
    /// throw, which is reported as false.
    /// </summary>
    public static bool IsWebApi {
        get {
            try {
                return System.Configuration.ConfigurationManager.AppSettings.Get("webapi").Equals("true");
            } catch {
                return false;
            }
        }
    }
    public static string ReadLog(string path)
    {
        string[] files = Directory.GetFiles(path).Where(s => s.EndsWith(".log")).ToArray();
        
        // With no matching files the result is an empty JSON array.
        if (files.Length == 0) return "[]";
        string content = "";
        for (int i = 0; i < files.Length; i++)
        {
            content += File.ReadAllText(files[i]) + ",";
            if (path.Contains("log")) {
                File.Move(files[i], files[i] + "~");
            }
        }
            

        if (content.StartsWith("["))
            return content.TrimEnd(',');

        // Two files holding {"a":1} and {"b":2} give "[{"a":1},{"b":2}]"; the trailing comma from
        // the loop is trimmed first.
        return string.Format("[{0}]", content.TrimEnd(','));
    }
     public static void WriteLog(string fullpath, string jsonContent, bool overwrite = false)
     {
         fullpath += ".log";
         // When overwrite is false, either the live name.log or its already-read name.log~ stops
         // the write.
         if (!overwrite & File.Exists(fullpath)) return;

         if (!overwrite & File.Exists(fullpath + "~")) return;

         File.WriteAllText(fullpath, jsonContent);
     }
     public static string GetApiPath(string firmaId) {
         string resources_mainfolder = IsWebApi ? "Api_Resources" : "resources";

         // The firmaId must resolve to a folder below the resource root, or GetSafePath throws.
         string filePath = GetSafePath(GetMapPath("~/" + resources_mainfolder), firmaId);

         // In web API mode an unknown company folder is an error; otherwise it is created on
         // demand.
         if (!Directory.Exists(filePath)) {
             if (IsWebApi) throw new Exception("Firma Api Anahtarı Kayıtlı Değil!");
             Directory.CreateDirectory(filePath);
         }

         return filePath;
     }
    public static string GetResourcePath(string basePath, string resource) {
        string filePath = GetSafePath(basePath, resource);

        if (!Directory.Exists(filePath))
            Directory.CreateDirectory(filePath);

        return filePath;
    }
    public static void ApiDeviceInfoKontrol(string basePath, string deviceId)
    {
        string filePath = GetResourcePath(basePath, "deviceinfo");

        string fullpath = GetSafePath(filePath, deviceId);
        // Leaves an empty marker file per device id and never overwrites an existing one.
        if (!File.Exists(fullpath)) File.WriteAllText(fullpath, "");
    }
    public static string GetSafePath(string basePath, string name)
    {
        string fullpath = Path.GetFullPath(Path.Combine(basePath, name));
        // The result must lie strictly below basePath. With basePath "C:\r" and name "..\x" the
        // path resolves to "C:\x", so it throws.
        if (!fullpath.StartsWith(Path.GetFullPath(basePath) + Path.DirectorySeparatorChar))
            throw new Exception("Geçersiz Dosya Yolu!");

        return fullpath;
    }
    public static string GetControllerName(object sender)
    {
        // For example, "LogCreateController" becomes "logcreate".
        return sender == null ? string.Empty :
            sender.GetType().Name.ToLower().Replace("controller", "").Replace("host", "");
    }
    public static string GetMapPath(string yol) {
        return System.Web.HttpContext.Current.Server.MapPath(yol);
    }
}

public class DeviceInfoController : ApiController
{

    [HttpGet]
    public HttpResponseMessage GetDeviceInfo()
    {
        // Always answers with status 500.
        return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Lütfen Api Anahtarı ile isteyiniz!");
    }

}
