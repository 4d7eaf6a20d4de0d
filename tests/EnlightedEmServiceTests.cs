/*
 * Checks each call of the energy-manager service against the values in the fixture's data file.
 * xUnit builds a new instance for every test, so the constructor rewrites the unchanged data each
 * time, even if an earlier test changed it. Assertions compare tuples of fields, so one assertion
 * covers a whole record.
 */
using BRARETIA.EnlightedEM.API.Wrapper.Services;
using Xunit;

namespace Tests;

public class EnlightedEmServiceTests : IClassFixture<EmStandIn>
{
    private readonly EmStandIn _em;
    private readonly EnlightedEmService _service;

    public EnlightedEmServiceTests(EmStandIn em)
    {
        _em = em;
        _em.Write();
        _service = new EnlightedEmService(em.Request());
    }

    [Fact]
    public async Task SignedRequests_AreAcceptedOnlyWithTheRightKey_AlsoThroughAProxy()
    {
        // Pins the output of Hash for one fixed input.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", EnlightedEmService.Hash("abc"));
        // With a key that the server refuses, the service throws ArgumentException rather than
        // returning empty data.
        await Assert.ThrowsAsync<ArgumentException>(() => new EnlightedEmService(_em.Request("wrong")).GetAllFloors());

        var port = new Uri(_em.BaseUrl).Port.ToString();
        var request = _em.Request();
        // The .invalid top-level domain never resolves, so the call below can only succeed if it
        // goes through the proxy on the fixture's loopback port.
        request.BaseUrl = "http://em.invalid";
        request.ProxyAddress = "http://127.0.0.1";
        request.ProxyPortNumber = port;
        Assert.Equal("Acme Inc.", (await new EnlightedEmService(request).GetCompanyDetails()).Name);
    }

    [Fact]
    public async Task FloorsAndCompany()
    {
        var floors = (await _service.GetAllFloors()).FloorDetailsList;
        Assert.Equal(new[] { "3", "5" }, floors.Select(x => x.Id));
        // Fields come back exactly as the file holds them, including floor 5's parent id of "3".
        Assert.Equal(("F5", "B1", "2", "1", "/p5", "3"), (floors[1].Name, floors[1].Building, floors[1].Campus, floors[1].Company, floors[1].FloorPlanUrl, floors[1].ParentFloorId));
        // A JSON null parent stays null and does not become the text "null".
        Assert.Null(floors[0].ParentFloorId);

        var company = await _service.GetCompanyDetails();
        Assert.Equal(("1", "Acme Inc.", "2", "West"), (company.Id, company.Name, company.Campus.Id, company.Campus.Name));
    }

    [Fact]
    public async Task Areas()
    {
        var areas = await _service.GetAllAreas("3");
        Assert.Equal(new[] { "A31", "A32" }, areas.Select(x => x.Name));
        Assert.Equal(("32", "d32", "false"), (areas[1].Id, areas[1].Description, areas[1].ZoneSensorEnable));
        var single = Assert.Single(await _service.GetAllAreas("5"));
        Assert.Equal(("51", "A51", "true"), (single.Id, single.Name, single.ZoneSensorEnable));

        var energy = await _service.GetAreaEnergyConsumption("31");
        // The lighting energy is 100, because sensor 311 has 100 and sensor 312's empty energy
        // adds nothing. The plug-load energy is 5 + 2 + 1 + 3 = 11, the managed and unmanaged
        // energy of both plug loads together.
        Assert.Equal(("100", "11"), (energy.EnergyLighting, energy.EnergyPlugLoad));
        var outage = await _service.GetAreaOutage("31");
        // Area 31 has two sensors, and only sensor 311 has out set to true.
        Assert.Equal(("2", "1"), (outage.TotalSensors, outage.OutSensors));
        Assert.Equal("100", (await _service.GetAreaSensorEnergy("31")).SensorEnergy);
        var plugLoadEnergy = await _service.GetAreaPlugLoadEnergy("31");
        // Managed energy is 5 + 1 = 6, and unmanaged energy is 2 + 3 = 5.
        Assert.Equal(("6", "5"), (plugLoadEnergy.ManagedEnergy, plugLoadEnergy.UnManagedEnergy));

        // By floor, the occupancy codes come back raw, in the order of the data file.
        Assert.Equal(new[] { ("31", "1"), ("32", "0") }, (await _service.GetAreaOccupancyByFloor("3")).Select(x => (x.Id, x.OccupancyState)));
        Assert.Equal("-1", Assert.Single(await _service.GetAreaOccupancyByFloor("5")).OccupancyState);
    }

    [Fact]
    public async Task AreaOccupancyState_GivesTheTextOfEachCode()
    {
        // Code 7 has no text and yields an empty string.
        var texts = new Dictionary<string, string>
        {
            ["0"] = "Unoccupied",
            ["1"] = "Occupied",
            ["-1"] = "Fault; Sensors are not reporting data.",
            ["-2"] = "Initial state; Zone Sensor license is disabled. Sensors monitoring occupancy status of the zone are disabled.",
            ["-3"] = "Unknown area",
            ["7"] = ""
        };
        foreach (var (code, text) in texts)
        {
            // Each pass rewrites the file, and the server reads it again on the next request.
            _em.Write(d => d["floors"][0]["areas"][0]["occupancyState"] = code);
            Assert.Equal(text, await _service.GetAreaOccupancyState("31"));
        }
    }

    [Fact]
    public async Task Sensors()
    {
        Assert.Equal(new[] { "311", "312" }, (await _service.GetAreaSensors("31")).Select(x => x.Id));
        Assert.Equal("321", Assert.Single(await _service.GetAreaSensors("32")).Id);

        var sensor = await _service.GetSensorDetails("311");
        Assert.Equal(("S311", "12.5", "70", "40", "1000"), (sensor.Name, sensor.Power, sensor.Temperature, sensor.LightLevel, sensor.LastCommunicationTime));
        // An unknown sensor id throws ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => _service.GetSensorDetails("999"));
        // Sensors by floor span both areas of floor 3, in file order.
        Assert.Equal(new[] { "311", "312", "321" }, (await _service.GetSensorDetailsByFloor("3")).SensorDetails.Select(x => x.Id));
        Assert.Equal("100", (await _service.GetSensorEnergyConsumption("311")).SensorEnergyConsumption);

        var levels = new List<(int, int)>();
        // With a page size of 1, pages 1 to 3 each hold one sensor and page 4 adds nothing, so
        // exactly three levels are collected.
        for (int page = 1; page <= 4; page++)
        {
            // SensorLightLevel comes from dimLevel and not from lightLevel: sensor 312 gives 30
            // although its lightLevel is empty.
            levels.AddRange((await _service.GetSensorDimLevelsByFloor("3", page)).SensorsDimLevels.Select(x => (x.SensorId, x.SensorLightLevel)));
        }
        Assert.Equal(new[] { (311, 40), (312, 30), (321, 60) }, levels);
    }

    [Fact]
    public async Task PlugLoads()
    {
        Assert.Equal(new[] { "3101", "3102" }, (await _service.GetAreaPlugLoads("31")).Select(x => x.Id));
        var single = Assert.Single(await _service.GetAreaPlugLoads("32"));

        var details = await _service.GetPlugLoadDetails(single.Id);
        // FloorId, CampusId and BuildingId come from the enclosing floor, because plug-load
        // records hold none of them.
        Assert.Equal(("P3", "L3", "3", "2", "B1", "m3", "150", "Managed"),
            (details.Name, details.Location, details.FloorId, details.CampusId, details.BuildingId, details.MacAddress, details.Wattage, details.Status));
        var energy = await _service.GetPlugLoadEnergy("3101");
        Assert.Equal(("5", "2"), (energy.ManagedEnergy, energy.UnManagedEnergy));
    }
}
