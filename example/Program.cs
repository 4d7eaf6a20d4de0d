// The start: does the integration host's part. It sets up and runs the periodic processor, runs the
// long-running processor for a while, then prints the floors list and every EWS value.
// dotnet run --project example -- BASEURL USER APIKEY [SECONDS]
using System.ComponentModel;
using BRARETIA.SmartConnector.EnlightedEMExtension.Model;
using BRARETIA.SmartConnector.EnlightedEMExtension.Processor;
using Mongoose.Common.Data;
using Mongoose.Ews.Server.Data;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- BASEURL USER APIKEY [SECONDS]");
    return 2;
}
int seconds = args.Length > 3 ? int.Parse(args[3]) : 5;

// The EWS server values are EwsServerModel's defaults, with the user and password it requires.
var ewsServer = new EwsServerModel();
foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(ewsServer))
{
    if (property.Attributes[typeof(DefaultValueAttribute)] is DefaultValueAttribute defaultValue)
    {
        property.SetValue(ewsServer, defaultValue.Value);
    }
}
ewsServer.EwsUserName = "admin";
ewsServer.EwsPassword = "admin";

using var periodic = new EnlightedEmPeriodicProcessor { BaseUrl = args[0], Username = args[1], ApiKey = args[2], EnlightedEmEwsServer = ewsServer };
foreach (var prompt in periodic.Execute())
{
    Console.WriteLine($"{prompt.Severity}: {prompt.Message}");
}

using var longRunning = new EnlightedEmLongRunningProcessor { BaseUrl = args[0], Username = args[1], ApiKey = args[2], EnlightedEmEwsServer = ewsServer };
var run = Task.Run(() => longRunning.Execute().ToList());
await Task.Delay(TimeSpan.FromSeconds(seconds));
longRunning.Cancel();
await run;

Console.WriteLine($"PvFloorsList = {ProcessorValueSource.Items.FirstOrDefault(x => x.Key == "PvFloorsList")?.Value}");
using var adapter = EwsServerDataAdapter.ConnectExisting(ewsServer.EwsServerName, ewsServer.EwsUserName, ewsServer.EwsPassword);
foreach (var value in adapter.ValueItems)
{
    Console.WriteLine($"{value.AlternateId} = {value.Value} {value.Unit}");
}
return 0;
