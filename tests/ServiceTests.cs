/*
 * Integration tests start a web service through a shell script, talk to it over HTTP on port 8080
 * and check the files it writes under the site folder. ServiceTests shares one Service fixture
 * through IClassFixture, so the service starts and stops once for all of these tests. Each test
 * instance draws a fresh random firm id, so their log folders never collide. One test edits
 * Web.config and waits for the service to pick up the change, then waits again after restoring it.
 * ApiTools.ReadLog is called directly, in process, not over HTTP.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// Starts the service with the README's start command, waits for its own answer (not nginx's 502), and ends its process group afterwards.
public class Service : IDisposable
{
    /// <summary>
    /// Resolved against the test output directory by going up four levels.
    /// </summary>
    public static readonly string Site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src"));
    public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    /// <summary>
    /// setsid starts the script in a new session, so its process id is also its process group id,
    /// which Dispose signals as a whole.
    /// </summary>
    readonly Process process = Process.Start(new ProcessStartInfo("setsid", Site + "/../start.sh") { UseShellExecute = false });

    public Service()
    {
        // A GET on DeviceInfo without a key gets a 500 from the service itself. Connection errors
        // count as not ready yet.
        Until(() => { try { return Client.GetAsync("DeviceInfo").Result.StatusCode == HttpStatusCode.InternalServerError; } catch { return false; } });
    }

    public static void Until(Func<bool> done)
    {
        // Checks done first, then sleeps 500 ms between tries. After two minutes the Assert fails
        // the calling test.
        for (var stop = DateTime.Now.AddMinutes(2); !done(); Thread.Sleep(500))
            Assert.True(DateTime.Now < stop, "timed out");
    }

    public HttpResponseMessage Post(string firmaId, string logRef, string content, string istek = "log", string appId = "app1")
    {
        // The fixed LogDate becomes the yyMMddHHmmss prefix that Log expects in file names.
        var body = new JObject { ["AppId"] = appId, ["FirmaId"] = firmaId, ["Istek"] = istek, ["LogRef"] = logRef, ["LogDate"] = "2026-12-10 12:34:56", ["Content"] = content };
        return Client.PostAsync("LogCreate", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
    }

    public void Dispose()
    {
        Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
    }
}

public class ServiceTests : IClassFixture<Service>
{
    readonly Service service;
    readonly string firma = Guid.NewGuid().ToString("N");

    public ServiceTests(Service service) { this.service = service; }

    /// <summary>
    /// Expects Site/root/firm/log/&lt;prefix&gt;Ref=&lt;ref&gt;.log.
    /// </summary>
    string Log(string root, string logRef) => File.ReadAllText(Path.Combine(Service.Site, root, firma, "log", "261210123456Ref=" + logRef + ".log"));

    [Fact]
    public void LogCreate_WritesEachLogOnceAndTheDevice()
    {
        Assert.Equal(HttpStatusCode.OK, service.Post(firma, "1", "first").StatusCode);
        service.Post(firma, "2", "second");
        // Reuses ref 1. The assertion below still expects "first", so an existing log is not
        // overwritten.
        service.Post(firma, "1", "again");
        // Each request tries to leave the firm folder through the firm id, the log ref, the
        // request type or the app id, and each must be rejected.
        foreach (var outside in new[] { service.Post(firma + "/..", "1", "x"), service.Post(firma, "/../../1", "x"), service.Post(firma, "1", "x", "../x"), service.Post(firma, "1", "x", "log", "../x") })
            Assert.Equal(HttpStatusCode.InternalServerError, outside.StatusCode);

        Assert.Equal("first", Log("resources", "1"));
        Assert.Equal("second", Log("resources", "2"));
        Assert.True(File.Exists(Path.Combine(Service.Site, "resources", firma, "deviceinfo", "app1")));
    }

    [Fact]
    public void DeviceInfo_AsksForTheApiKey()
    {
        var response = service.Client.GetAsync("DeviceInfo").Result;

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("Lütfen Api Anahtarı ile isteyiniz!", response.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void WebApi_TakesOnlyRegisteredFirms()
    {
        string config = Path.Combine(Service.Site, "Web.config"), original = File.ReadAllText(config);
        try
        {
            // Every quoted false becomes true. The message polled for shows the service now
            // rejects the unregistered firm.
            File.WriteAllText(config, original.Replace("\"false\"", "\"true\""));
            Service.Until(() => service.Post(firma, "1", "x").Content.ReadAsStringAsync().Result.Contains("Firma Api Anahtarı Kayıtlı Değil!"));

            // Creating the firm's folder under Api_Resources is what lets its log be written
            // there.
            Directory.CreateDirectory(Path.Combine(Service.Site, "Api_Resources", firma));
            service.Post(firma, "1", "registered");
            Assert.Equal("registered", Log("Api_Resources", "1"));
        }
        finally
        {
            File.WriteAllText(config, original);
            // Waits until an unknown firm is accepted again, so later tests see the original
            // config.
            Service.Until(() => service.Post(Guid.NewGuid().ToString("N"), "1", "x").IsSuccessStatusCode);
        }
    }

    [Fact]
    public void ReadLog_GathersLogsAndMarksThemReadOnlyUnderLog()
    {
        string folder = Path.Combine(Path.GetTempPath(), firma), logs = Path.Combine(folder, "log");
        Directory.CreateDirectory(logs);
        foreach (var path in new[] { folder, logs })
        {
            File.WriteAllText(Path.Combine(path, "a.log"), "{\"a\":1}");
            File.WriteAllText(Path.Combine(path, "b.log"), "{\"b\":2}");
            File.WriteAllText(Path.Combine(path, "c.txt"), "{\"c\":3}");
        }

        // Only the two .log files are read; c.txt is skipped. The second call returns an empty
        // array for the same folder.
        var all = JArray.Parse(ApiTools.ReadLog(logs));
        Assert.True(all.Count == 2 && all.ToString().Contains("\"b\": 2"), all.ToString());
        Assert.Equal("[]", ApiTools.ReadLog(logs));

        // Outside a log folder the files are read again and a.log stays in place.
        Assert.Equal(2, JArray.Parse(ApiTools.ReadLog(folder)).Count);
        Assert.True(File.Exists(Path.Combine(folder, "a.log")));
    }
}
