/*
 * Runs the periodic and long-running processors against the fixture's server, then reads what they
 * wrote back through data adapters that connect to their EWS servers by name. Each test uses its
 * own server name, so tests do not clash over the shared servers. Item alternate ids are paths
 * built from the company, campus, building, floor, area and sensor ids, followed by a value name.
 */
using System.Globalization;
using System.ServiceModel;
using BRARETIA.SmartConnector.EnlightedEMExtension.EwsServer;
using BRARETIA.SmartConnector.EnlightedEMExtension.Model;
using BRARETIA.SmartConnector.EnlightedEMExtension.Processor;
using Ews.Server.Contract;
using Mongoose.Common;
using Mongoose.Common.Data;
using Mongoose.Ews.Server.Data;
using Xunit;

namespace Tests;

/// <summary>
/// The processors and the service host share the host stand-in's process-wide servers and
/// processor values, so they are tested in this one class.
/// </summary>
public class ProcessorTests : IClassFixture<EmStandIn>
{
    /// <summary>
    /// Alternate-id prefixes of the two floor folders, taken from the ids in the data file.
    /// </summary>
    private const string Floor3 = "Company-1/Campus-2/Building-B1/Floor-3";
    private const string Floor5 = "Company-1/Campus-2/Building-B1/Floor-5";
    private readonly EmStandIn _em;

    public ProcessorTests(EmStandIn em)
    {
        _em = em;
        _em.Write();
    }

    /// <summary>
    /// Every processor gets the same EWS address, and the server name decides which server it
    /// creates or reuses.
    /// </summary>
    private T Processor<T>(string server, string apiKey = "secret") where T : EnlightedEmProcessorBase, new() => new T
    {
        BaseUrl = _em.BaseUrl,
        Username = "tester",
        ApiKey = apiKey,
        EnlightedEmEwsServer = new EwsServerModel { EwsServerAddress = "http://localhost:51351/EcoStruxure/DataExchange", EwsServerName = server, EwsUserName = "u", EwsPassword = "p" }
    };

    /// <summary>
    /// Attaches to a server that an earlier processor run has already created.
    /// </summary>
    private static EwsServerDataAdapter Connect(string server) => EwsServerDataAdapter.ConnectExisting(server, "u", "p");

    /// <summary>
    /// Single fails on a missing or a duplicated item, so each lookup also checks that exactly one
    /// item was written.
    /// </summary>
    private static EwsValueItem Value(EwsServerDataAdapter adapter, string alternateId) => adapter.ValueItems.Single(x => x.AlternateId == alternateId);

    /// <summary>
    /// Exposes the protected CreateEwsServer. This processor is never executed.
    /// </summary>
    private sealed class ServerCreator : EnlightedEmProcessorBase
    {
        public EwsServerDataAdapter Create() => CreateEwsServer();

        protected override IEnumerable<Prompt> Execute_Subclass() => throw new NotSupportedException();
    }

    [Fact]
    public void StartedServer_HostsOneDataExchangeEndpoint_SecuredOnlyForHttps()
    {
        // Plain HTTP must give no binding security, and HTTPS must give transport security.
        foreach (var (address, mode) in new[] { ("http://localhost:51351/ews", BasicHttpSecurityMode.None), ("https://localhost:51352/ews", BasicHttpSecurityMode.Transport) })
        {
            // The mode goes into the server name, so each case creates its own server.
            using var creator = new ServerCreator { EnlightedEmEwsServer = new EwsServerModel { EwsServerName = $"host-{mode}", EwsServerAddress = address, EwsUserName = "u", EwsPassword = "p" } };
            var adapter = creator.Create();
            adapter.StartServer();

            Assert.True(adapter.Server.IsRunning);
            var endpoint = Assert.Single(Assert.IsType<EnlightedEmEwsServiceHost>(adapter.Server.ServiceHost).Endpoints);
            Assert.Equal((typeof(IDataExchange), address, mode), (endpoint.Contract, endpoint.Address, Assert.IsType<BasicHttpBinding>(endpoint.Binding).Security.Mode));
        }
    }

    [Fact]
    public void PeriodicRun_MirrorsTheTree_AndRenamesAnAreaOnTheNextRun()
    {
        using (var periodic = Processor<EnlightedEmPeriodicProcessor>("periodic"))
        {
            // A good run returns a single MayContinue prompt, unlike the MayNotContinue prompts
            // that come back for missing settings.
            Assert.Equal(PromptSeverity.MayContinue, Assert.Single(periodic.Execute()).Severity);
        }
        var adapter = Connect("periodic");
        string Text(string alternateId) => Value(adapter, alternateId).Value;

        // The folder name drops the trailing period of "Acme Inc.", while the Company value below
        // keeps it.
        Assert.Equal(new[] { "Acme Inc", "West", "B1", "F3" }, new[] { "Company-1", "Company-1/Campus-2", "Company-1/Campus-2/Building-B1", Floor3 }
            .Select(id => adapter.ContainerItems.Single(x => x.AlternateId == id).Name));
        // A floor with no parent shows the text "null"; floor 5 shows its parent's name, F3.
        Assert.Equal(("Acme Inc.", "West", "null", "/p3"), (Text(Floor3 + "/Company"), Text(Floor3 + "/Campus"), Text(Floor3 + "/Parent Floor"), Text(Floor3 + "/Floor Plan Url")));
        Assert.Equal("F3", Text(Floor5 + "/Parent Floor"));
        // "true" becomes "True", and the lighting energy is 100 because sensor 312's empty energy
        // adds nothing.
        Assert.Equal(new[] { "True", "100", "Occupied", "2", "1" }, new[] { "Zone Sensor Enable", "Lighting - Area Energy Consumption", "Area Occupancy State", "Total Sensors", "Out Sensors" }
            .Select(name => Text(Floor3 + "/Area-31/" + name)));
        Assert.Equal("Fault; Sensors are not reporting data.", Text(Floor5 + "/Area-51/Area Occupancy State"));
        Assert.Equal(("12.5", "W"), (Text(Floor3 + "/Area-31/Sensor-311/Power"), Value(adapter, Floor3 + "/Area-31/Sensor-311/Power").Unit));
        // Sensor 312's empty light level and empty energy are both written as "0".
        Assert.Equal(new[] { "3", "71", "0", "2000", "0" }, new[] { "Power", "Temperature", "Light Level", "Last Communication Time", "Energy Consumption" }
            .Select(name => Text(Floor3 + "/Area-31/Sensor-312/" + name)));
        Assert.Equal("80", Text(Floor5 + "/Area-51/Sensor-511/Light Level"));
        // The processor value lists the floor paths as JSON, in file order.
        Assert.Equal($"{{\"FloorsPath\":[\"{Floor3}\",\"{Floor5}\"]}}", ProcessorValueSource.Items.Single(x => x.Key == "PvFloorsList").Value);

        // The folder count taken here shows that the second run reuses folders instead of adding
        // new ones.
        int folders = adapter.ContainerItems.Count();
        _em.Write(d =>
        {
            d["floors"][0]["areas"][0]["name"] = "Lobby";
            d["floors"][0]["areas"][0]["sensors"][0]["energy"] = "100.5";
        });
        // A host culture with a decimal comma still reads the API's decimal points.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using (var periodic = Processor<EnlightedEmPeriodicProcessor>("periodic"))
        {
            periodic.Execute();
        }
        CultureInfo.CurrentCulture = culture;
        // The count is unchanged: the renamed area updates the folder found by its alternate id.
        Assert.Equal(folders, adapter.ContainerItems.Count());
        Assert.Equal("Lobby", adapter.ContainerItems.Single(x => x.AlternateId == Floor3 + "/Area-31").Name);
        // Both the area's and the sensor's energy read 100.5, and the unchanged power stays 12.5.
        Assert.Equal(("100.5", "100.5", "12.5"), (Text(Floor3 + "/Area-31/Lighting - Area Energy Consumption"), Text(Floor3 + "/Area-31/Sensor-311/Energy Consumption"), Text(Floor3 + "/Area-31/Sensor-311/Power")));
    }

    [Fact]
    public async Task LongRunningPasses_UpdateOccupancyAndSensors_UntilCancelled()
    {
        // A periodic run first builds the tree that the long-running passes then update.
        using (var periodic = Processor<EnlightedEmPeriodicProcessor>("long"))
        {
            periodic.Execute();
        }
        _em.Write(d =>
        {
            var area = d["floors"][0]["areas"][0];
            area["occupancyState"] = "0";
            area["sensors"][0]["power"] = "20.5";
            area["sensors"][0]["temperature"] = "65";
            area["sensors"][0]["lastCommunicationTime"] = "9000";
            area["sensors"][1]["dimLevel"] = 90;
            var office = d["floors"][1]["areas"][0];
            office["occupancyState"] = "1";
            office["sensors"][0]["power"] = "30";
            office["sensors"][0]["dimLevel"] = 10;
        });
        var adapter = Connect("long");

        // The pass runs under a host culture with a decimal comma.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using var longRunning = Processor<EnlightedEmLongRunningProcessor>("long");
        // Execute keeps running until it is cancelled, so it runs on a worker thread; ToList
        // forces the enumeration.
        var run = Task.Run(() => longRunning.Execute().ToList());
        // Floor 5's light level is the last value that a pass writes.
        for (int i = 0; i < 300 && Value(adapter, Floor5 + "/Area-51/Sensor-511/Light Level").Value != "10"; i++)
        {
            // The poll waits up to 300 × 100 ms, that is 30 seconds.
            await Task.Delay(100);
        }
        // Cancel signals the processor's token, which ends the run.
        longRunning.Cancel();
        // WaitAsync throws TimeoutException if the run has not ended within 30 seconds.
        await run.WaitAsync(TimeSpan.FromSeconds(30));

        string Text(string alternateId) => Value(adapter, alternateId).Value;
        Assert.Equal("Unoccupied", Text(Floor3 + "/Area-31/Area Occupancy State"));
        Assert.Equal(("20.5", "65", "9000", "90"), (Text(Floor3 + "/Area-31/Sensor-311/Power"), Text(Floor3 + "/Area-31/Sensor-311/Temperature"),
            Text(Floor3 + "/Area-31/Sensor-311/Last Communication Time"), Text(Floor3 + "/Area-31/Sensor-312/Light Level")));
        // The data now gives area 51 code 1, but after the pass its value still reads the fault
        // text.
        Assert.Equal("Fault; Sensors are not reporting data.", Text(Floor5 + "/Area-51/Area Occupancy State"));
        // The light level of 10 is taken from sensor 511's new dimLevel.
        Assert.Equal(("30", "10"), (Text(Floor5 + "/Area-51/Sensor-511/Power"), Text(Floor5 + "/Area-51/Sensor-511/Light Level")));
    }

    [Fact]
    public void PeriodicRun_FailsOnAWrongApiKey()
    {
        using var periodic = Processor<EnlightedEmPeriodicProcessor>("wrong-key", "nope");
        // A refused key ends the run with ArgumentException instead of a list of prompts.
        Assert.Throws<ArgumentException>(() => periodic.Execute());
    }
}
