/*
 * Runs the EmServer web app in process and serves it a temporary JSON data file that the tests can
 * rewrite. xUnit calls InitializeAsync once before the sharing test class runs and DisposeAsync
 * after it. BaseUrl is only set once the app has started, so Request must not be called before
 * that. Write always starts again from BaseData, so changes made by one test do not carry over
 * into the data that the next test writes.
 */
using System.Text.Json.Nodes;
using BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests;

/// <summary>
/// Runs the energy-manager stand-in in process on a free loopback port, on a data file that the
/// tests write.
/// </summary>
public sealed class EmStandIn : IAsyncLifetime
{
    /// <summary>
    /// Floor 5 names floor 3 as its parent, and floor 3 has none. Most numbers are JSON strings,
    /// but dimLevel and out are not. Sensor 312 has an empty lightLevel and energy.
    /// dimLevelPageSize is 1, and the page-by-page dim-level test relies on that.
    /// </summary>
    private const string BaseData = """
    {"user":"tester","apiKey":"secret","dimLevelPageSize":1,
     "company":{"id":"1","name":"Acme Inc.","campus":{"id":"2","name":"West"}},
     "floors":[
      {"id":"3","name":"F3","building":"B1","campus":"2","company":"1","description":"d3","floorPlanUrl":"/p3","parentFloorId":null,"areas":[
        {"id":"31","name":"A31","description":"d31","zoneSensorEnable":"true","occupancyState":"1",
         "sensors":[{"id":"311","name":"S311","power":"12.5","temperature":"70","lightLevel":"40","lastCommunicationTime":"1000","energy":"100","dimLevel":40,"out":true},
                    {"id":"312","name":"S312","power":"3","temperature":"71","lightLevel":"","lastCommunicationTime":"2000","energy":"","dimLevel":30,"out":false}],
         "plugLoads":[{"id":"3101","name":"P1","location":"L1","macaddress":"m1","wattage":"60","status":"Managed","managedEnergy":"5","unmanagedEnergy":"2"},
                      {"id":"3102","name":"P2","location":"L2","macaddress":"m2","wattage":"90","status":"Unmanaged","managedEnergy":"1","unmanagedEnergy":"3"}]},
        {"id":"32","name":"A32","description":"d32","zoneSensorEnable":"false","occupancyState":"0",
         "sensors":[{"id":"321","name":"S321","power":"8","temperature":"72","lightLevel":"60","lastCommunicationTime":"3000","energy":"44","dimLevel":60,"out":false}],
         "plugLoads":[{"id":"3201","name":"P3","location":"L3","macaddress":"m3","wattage":"150","status":"Managed","managedEnergy":"4","unmanagedEnergy":"0"}]}]},
      {"id":"5","name":"F5","building":"B1","campus":"2","company":"1","description":"d5","floorPlanUrl":"/p5","parentFloorId":"3","areas":[
        {"id":"51","name":"A51","description":"d51","zoneSensorEnable":"true","occupancyState":"-1",
         "sensors":[{"id":"511","name":"S511","power":"15","temperature":"73","lightLevel":"80","lastCommunicationTime":"4000","energy":"210","dimLevel":80,"out":false}],
         "plugLoads":[]}]}]}
    """;

    /// <summary>
    /// GetTempFileName creates an empty file at once; DisposeAsync deletes it.
    /// </summary>
    private readonly string _dataFile = Path.GetTempFileName();
    private WebApplication _app;

    public string BaseUrl { get; private set; }

    /// <summary>
    /// The default key matches the apiKey in BaseData; the server refuses requests that carry any
    /// other key.
    /// </summary>
    public EnlightedEmRequest Request(string apiKey = "secret") => new EnlightedEmRequest { BaseUrl = BaseUrl, Username = "tester", ApiKey = apiKey };

    /// <summary>
    /// Writes the test data, changed as given; the stand-in reads it on the next request.
    /// </summary>
    public void Write(Action<JsonNode> change = null)
    {
        // Parsing the constant again gives change a fresh tree, so edits never build up across
        // calls.
        var data = JsonNode.Parse(BaseData);
        change?.Invoke(data);
        File.WriteAllText(_dataFile, data.ToJsonString());
    }

    public async Task InitializeAsync()
    {
        Write();
        // Port 0 lets the operating system pick a free port. The Logging switch is ordinary
        // ASP.NET Core command-line configuration that keeps test output to warnings.
        _app = EmServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--data", _dataFile, "--Logging:LogLevel:Default", "Warning" });
        await _app.StartAsync();
        // Once StartAsync has returned, Urls holds the address that was actually bound, including
        // the chosen port.
        BaseUrl = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        // The app is disposed before the file is deleted, so no request can still be reading it.
        await _app.DisposeAsync();
        File.Delete(_dataFile);
    }
}
