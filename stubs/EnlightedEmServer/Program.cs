// Stand-in for the energy-manager REST server: answers the GET paths that EnlightedEmService calls,
// worked out from a data file (data.json, or the file given with --data) read on every request.
// Started with: dotnet run --project stubs/EnlightedEmServer -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

EmServer.Create(args).Run();

public static class EmServer
{
    private static readonly string[] FloorFields = { "id", "name", "building", "campus", "company", "description", "floorPlanUrl", "parentFloorId" };
    private static readonly string[] SensorFields = { "id", "name", "power", "temperature", "lightLevel", "lastCommunicationTime" };
    private static readonly string[] PlugLoadFields = { "id", "name", "location", "macaddress", "wattage", "status" };

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string dataFile = app.Configuration["data"] ?? "data.json";

        // Reads the data once for the request and answers 401 unless the request is signed with
        // the file's user and key.
        app.Use(async (context, next) =>
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            string user = Text(data, "user");
            string ts = context.Request.Headers["ts"];
            string signature = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes($"{user}{Text(data, "apiKey")}{ts}")));
            if (context.Request.Headers["ApiKey"] != user || context.Request.Headers.Authorization != signature)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            context.Items["data"] = data;
            await next();
        });

        app.MapGet("/ems/api/org/company", (HttpContext c) => Json(Data(c)["company"]));
        app.MapGet("/ems/api/org/floor/list", (HttpContext c) =>
            Json(new JsonObject { ["floor"] = new JsonArray(Floors(c).Select(f => Pick(f, FloorFields)).ToArray()) }));

        app.MapGet("/ems/api/org/area/v2/list/{floorId}", (HttpContext c, string floorId) =>
            Json(Floor(c, floorId) is { } floor ? OneOrMany("area", Items(floor, "areas"), "id", "name", "description", "zoneSensorEnable") : null));
        app.MapGet("/ems/api/org/facility/v1/getOccupancyStateOfFloorAreas/{floorId}", (HttpContext c, string floorId) =>
            Json(Floor(c, floorId) is { } floor ? OneOrMany("area", Items(floor, "areas"), "id", "occupancyState") : null));
        app.MapGet("/ems/api/org/area/v1/energy/{areaId}", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? new JsonObject
            {
                ["energy-lighting"] = Sum(Items(area, "sensors"), "energy"),
                ["energy-plugload"] = Sum(Items(area, "plugLoads"), "managedEnergy", "unmanagedEnergy")
            } : null));
        // An area that the file does not hold answers -3, the code for an unknown area.
        app.MapGet("/ems/api/org/area/v1/occ/{areaId}", (HttpContext c, string areaId) =>
            Json(new JsonObject { ["occupancyState"] = Area(c, areaId) is { } area ? Text(area, "occupancyState") : "-3" }));
        app.MapGet("/ems/api/org/area/v1/out/{areaId}", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? new JsonObject
            {
                ["totalSensors"] = Items(area, "sensors").Count().ToString(CultureInfo.InvariantCulture),
                ["OutSensors"] = Items(area, "sensors").Count(s => s["out"]?.GetValue<bool>() == true).ToString(CultureInfo.InvariantCulture)
            } : null));
        app.MapGet("/ems/api/org/fixture/v1/energy/area/{areaId}", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? new JsonObject { ["energy"] = Sum(Items(area, "sensors"), "energy") } : null));
        app.MapGet("/ems/api/org/plugload/v1/energy/area/{areaId}", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? PlugLoadEnergy(Items(area, "plugLoads")) : null));

        app.MapGet("/ems/api/org/fixture/v1/location/list/area/{areaId}", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? OneOrMany("fixture", Items(area, "sensors"), "id", "name") : null));
        app.MapGet("/ems/api/org/sensor/v3/details/{sensorId}", (HttpContext c, string sensorId) =>
            Json(Pick(Sensors(Floors(c)).FirstOrDefault(s => Text(s, "id") == sensorId), SensorFields)));
        app.MapGet("/ems/api/org/fixture/v1/energy/{sensorId}", (HttpContext c, string sensorId) =>
            Json(Pick(Sensors(Floors(c)).FirstOrDefault(s => Text(s, "id") == sensorId), "energy")));
        // The window must be two yyyyMMddHHmm times; the file holds the latest state, which is
        // what the window covers.
        app.MapGet("/ems/api/org/sensor/v2/stats/floor/{floorId}/{from}/{to}", (HttpContext c, string floorId, string from, string to) =>
            !IsMinute(from) || !IsMinute(to) || string.CompareOrdinal(from, to) > 0 ? Results.BadRequest()
                : Json(Floor(c, floorId) is { } floor ? new JsonObject { ["sensor"] = new JsonArray(Sensors(new[] { floor }).Select(s => Pick(s, SensorFields)).ToArray()) } : null));
        app.MapGet("/ems/api/org/sensor/dimlevel/list/floor/{floorId}", (HttpContext c, string floorId, int page) =>
        {
            if (Floor(c, floorId) is not { } floor)
            {
                return Results.NotFound();
            }
            var sensors = Sensors(new[] { floor }).ToList();
            int pageSize = Data(c)["dimLevelPageSize"].GetValue<int>();
            var levels = sensors.Skip((page - 1) * pageSize).Take(pageSize)
                .Select(s => new JsonObject { ["id"] = int.Parse(Text(s, "id"), CultureInfo.InvariantCulture), ["dimLevel"] = s["dimLevel"]?.DeepClone() });
            return Json(new JsonObject
            {
                ["sensor"] = new JsonArray(levels.ToArray<JsonNode>()),
                ["page"] = page,
                ["records"] = sensors.Count,
                ["total"] = (sensors.Count + pageSize - 1) / pageSize
            });
        });

        app.MapGet("/ems/api/org/plugload/v1/location/list/area/{areaId}/1", (HttpContext c, string areaId) =>
            Json(Area(c, areaId) is { } area ? OneOrMany("plugload", Items(area, "plugLoads"), "id", "name") : null));
        app.MapGet("/ems/api/org/plugload/v1/details/{plugLoadId}", (HttpContext c, string plugLoadId) =>
        {
            foreach (var floor in Floors(c))
            {
                var plugLoad = Items(floor, "areas").SelectMany(a => Items(a, "plugLoads")).FirstOrDefault(p => Text(p, "id") == plugLoadId);
                if (plugLoad != null)
                {
                    var details = Pick(plugLoad, PlugLoadFields);
                    details["floorId"] = Text(floor, "id");
                    details["campusid"] = Text(floor, "campus");
                    details["buildingid"] = Text(floor, "building");
                    return Json(details);
                }
            }
            return Results.NotFound();
        });
        app.MapGet("/ems/api/org/plugload/v1/energy/{plugLoadId}", (HttpContext c, string plugLoadId) =>
        {
            var plugLoad = Floors(c).SelectMany(f => Items(f, "areas")).SelectMany(a => Items(a, "plugLoads")).FirstOrDefault(p => Text(p, "id") == plugLoadId);
            return Json(plugLoad == null ? null : PlugLoadEnergy(new[] { plugLoad }));
        });
        return app;
    }

    private static JsonNode Data(HttpContext context) => (JsonNode)context.Items["data"];

    private static IEnumerable<JsonNode> Items(JsonNode node, string name) => node[name]?.AsArray() ?? new JsonArray();

    private static string Text(JsonNode node, string name) => node?[name]?.ToString();

    private static IEnumerable<JsonNode> Floors(HttpContext context) => Items(Data(context), "floors");

    private static JsonNode Floor(HttpContext context, string floorId) => Floors(context).FirstOrDefault(f => Text(f, "id") == floorId);

    private static JsonNode Area(HttpContext context, string areaId) =>
        Floors(context).SelectMany(f => Items(f, "areas")).FirstOrDefault(a => Text(a, "id") == areaId);

    private static IEnumerable<JsonNode> Sensors(IEnumerable<JsonNode> floors) =>
        floors.SelectMany(f => Items(f, "areas")).SelectMany(a => Items(a, "sensors"));

    private static JsonObject Pick(JsonNode node, params string[] names) =>
        node == null ? null : new JsonObject(names.Select(n => KeyValuePair.Create(n, node[n]?.DeepClone())));

    /// <summary>
    /// Like the real server, a list of one item comes as that item alone.
    /// </summary>
    private static JsonObject OneOrMany(string name, IEnumerable<JsonNode> nodes, params string[] fields)
    {
        var items = nodes.Select(n => (JsonNode)Pick(n, fields)).ToArray();
        return new JsonObject { [name] = items.Length == 1 ? items[0] : new JsonArray(items) };
    }

    /// <summary>
    /// An empty or missing reading counts as 0.
    /// </summary>
    private static string Sum(IEnumerable<JsonNode> nodes, params string[] names) =>
        nodes.Sum(n => names.Sum(name => string.IsNullOrEmpty(Text(n, name)) ? 0 : double.Parse(Text(n, name), CultureInfo.InvariantCulture))).ToString(CultureInfo.InvariantCulture);

    private static JsonObject PlugLoadEnergy(IEnumerable<JsonNode> plugLoads) => new JsonObject
    {
        ["managed-energy"] = Sum(plugLoads, "managedEnergy"),
        ["unmanaged-energy"] = Sum(plugLoads, "unmanagedEnergy")
    };

    private static bool IsMinute(string text) =>
        DateTime.TryParseExact(text, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    private static IResult Json(JsonNode node) => node == null ? Results.NotFound() : Results.Content(node.ToJsonString(), "application/json");
}
