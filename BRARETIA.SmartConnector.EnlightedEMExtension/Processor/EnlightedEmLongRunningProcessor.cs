/*
 * Runs a long-running SmartConnector process that keeps an EWS server's items in step with an
 * Enlighted EM API. It starts and configures the server, then refreshes values repeatedly until
 * cancellation is requested. Each pass reads floor paths stored as JSON in the "PvFloorsList"
 * processor value and derives a floor id from each path. It then calls the EM service per floor
 * for area occupancy, sensor details and paged sensor dim levels. Results are matched to existing
 * EWS containers through their "Area Id" or "Sensor Id" value items, and only value items that
 * already exist are modified; no containers or value items are created here.
 */
using BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest;
using BRARETIA.EnlightedEM.API.Wrapper.Response;
using BRARETIA.EnlightedEM.API.Wrapper.Services;
using BRARETIA.SmartConnector.EnlightedEMExtension.Model;
using Mongoose.Ews.Server.Data.Shared;
using Mongoose.Ews.Server.Data;
using Mongoose.Common.Data;
using Mongoose.Common;
using Mongoose.Process;
using Newtonsoft.Json;
using SmartConnector.Utilities.EwsServer;
using SxL.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Processor
{
    /// <summary>
    /// Settings such as BaseUrl, credentials, proxy, IsConnected, DataAdapter and the logging and
    /// cancellation helpers come from EnlightedEmProcessorBase; Execute_Subclass is the entry point
    /// that prepares the fields below before any job method uses them.
    /// </summary>
    public class EnlightedEmLongRunningProcessor : EnlightedEmProcessorBase, ILongRunningProcess
    {
        private List<Prompt> _prompts;
        /// <summary>
        /// Built once per Execute_Subclass call from the base-class connection settings; every
        /// per-floor fetch goes through it.
        /// </summary>
        private EnlightedEmService _enlightedEmService;
        /// <summary>
        /// Wraps the same DataAdapter as the base class; the update methods locate containers and
        /// modify value items through it.
        /// </summary>
        private EwsItemManager _ewsItemManager;
        /// <summary>
        /// Guard read by the loop in Execute_Subclass. UpdateOccupancyStatusJob sets it back to
        /// false on both success and failure; if it stayed true, the loop would keep spinning
        /// without starting another pass.
        /// </summary>
        private bool _isProcessing;

        protected override IEnumerable<Prompt> Execute_Subclass()
        {
            try
            {
                Logger.LogInfo(LogCategory.Processor, "BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Executing Long Running Processor Sub Class");
                // Forces TLS 1.2 for the whole process before the service is created and any HTTPS
                // request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var requestData = new EnlightedEmRequest()
                {
                    BaseUrl = BaseUrl,
                    Username = Username,
                    ApiKey = ApiKey,
                    ProxyAddress = ProxyAddress,
                    ProxyPortNumber = ProxyPortNumber,
                };

                _enlightedEmService = new EnlightedEmService(requestData);

                // When the base class reports no connection, the method returns a single
                // cannot-connect prompt, and the server is neither started nor configured.
                if (!IsConnected)
                {
                    return new List<Prompt>()
                    {
                        CreateCannotConnectPrompt(),
                    };
                }

                if (!DataAdapter.Server.IsRunning)
                {
                    DataAdapter.StartServer();
                }

                // Server settings and supported methods are applied again on every start, so
                // values changed elsewhere are reset to the ones below.
                EnsureServerParameters();

                _ewsItemManager = new EwsItemManager()
                {
                    DataAdapter = DataAdapter,
                };

                _isProcessing = false;

                // Each pass runs synchronously, because the job resets _isProcessing before it
                // returns. Passes therefore run back to back, with no delay between them, until
                // cancellation is requested.
                do
                {
                    if (!_isProcessing)
                    {
                        _isProcessing = true;
                        UpdateOccupancyStatusJob();
                    }
                } while (!IsCancellationRequested);

                // An empty prompt list is returned only after cancellation ends the loop.
                return new List<Prompt>()
                {

                };

            }
            catch(Exception e)
            {
                Logger.LogError(LogCategory.Processor,
                                "BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Error with end point: { 0}", e);
                // The exception is logged and then rethrown unchanged, so the process host still
                // sees the failure.
                throw;
            }
        }

        private void EnsureServerParameters()
        {
            CheckCancellationToken();

            DataAdapter.ModifyServerIsAutoStart(isAutoStart: true);
            DataAdapter.ModifyServerAllowCookies(allowCookies: true);
            // Page size 1000 caps how many items one paged EWS response can carry; the root
            // container is given a fixed alternate id and description.
            DataAdapter.ModifyServerPageSize(pageSize: 1000);
            DataAdapter.ModifyServerRootContainerItemAlternateId(alternateId: "RootContainer");
            DataAdapter.ModifyServerRootContainerItemDescription(description: "All folders derive from here");
            EnsureSupportedMethods();
        }

        private void EnsureSupportedMethods()
        {
            CheckCancellationToken();

            // Alarm, force/unforce, enum and hierarchy methods are switched off. Item browsing,
            // values, history, set values and subscriptions stay on, which matches the value items
            // this processor maintains.
            DataAdapter.ModifyServerSupportedMethods(methods: new EwsServerMethods
            {
                AcknowledgeAlarmEvents = false,
                ForceValues = false,
                GetAlarmEventTypes = false,
                GetAlarmEvents = false,
                GetAlarmHistory = false,
                GetEnums = false,
                GetHierarchicalInformation = false,
                GetUpdatedAlarmEvents = false,
                UnforceValues = false,
                GetContainerItems = true,
                GetHistory = true,
                GetItems = true,
                GetNotification = true,
                GetValues = true,
                GetWebServiceInformation = true,
                Renew = true,
                SetValues = true,
                Subscribe = true,
                Unsubscribe = true
            });
        }

        /// <summary>
        /// This is the entry job to update all the floors of the building to fetch occupancy state, light level etc
        /// </summary>
        public void UpdateOccupancyStatusJob()
        {
            try
            {
                Logger.LogDebug(LogCategory.Processor, "Periodic Update of Occupancy state started");
                // The floor list lives in the processor value "PvFloorsList" as JSON for PvFloors;
                // FindOrCreateProcessorValue comes from the base class.
                var processValue = FindOrCreateProcessorValue("PvFloorsList", "Enlighted EM Processor");

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                // If the value is null or deserializes to null, occupancy is skipped, but the
                // sensor job below still runs and reads the same value again.
                if (processValue.Value != null)
                {
                    PvFloors floorsToBeUpdatedFromProcessValue = JsonConvert.DeserializeObject<PvFloors>(processValue.Value);

                    if (floorsToBeUpdatedFromProcessValue != null)
                    {
                        UpdateOccupancyState(floorsToBeUpdatedFromProcessValue);
                    }
                }

                stopWatch.Stop();
                Logger.LogDebug(LogCategory.Processor, $"Periodic occupancy state updated. TIme taken - {stopWatch.ElapsedMilliseconds} milliseconds");

                // Sensor updates run inside the same pass, after occupancy and outside its
                // stopwatch, so the logged time covers occupancy only.
                UpdateSensorsStateJob();

                _isProcessing = false;
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the occupancy status periodically Job :: {e}");
                // Resetting the flag here as well lets the next loop pass start even after a
                // failure.
                _isProcessing = false;
            }
        }

        /// <summary>
        /// This method will fetch the area occupancy by each floor
        /// </summary>
        private void UpdateOccupancyState(PvFloors floorsPath)
        {
            try
            {
                // The try block wraps the whole loop, so an exception on one floor, such as a
                // failed fetch or a badly formed path, stops the floors after it for this pass.
                foreach (var floor in floorsPath.FloorsPath)
                {
                    // Get the container by the alternate id of the floor and get the EWS Container Item
                    var floorFromEmEws = _ewsItemManager.DataAdapter.ContainerItems.FirstOrDefault(x => x.AlternateId == floor);

                    // The floor id is the text after the last '/' split on '-', taking element 1.
                    // For example, "Building/Floor-12" gives "Floor-12", then ["Floor", "12"], so
                    // the id is "12". A segment without '-' throws IndexOutOfRangeException.
                    var lastIndex = floor.LastIndexOf('/') + 1;
                    var floorId = floor.Substring(lastIndex, floor.Length - lastIndex).Split('-')[1];

                    if (floorId != "5")
                    {
                        /*skipping floor 5 as the application is doing delete first insert in our EwsSqlWithEf dataAdaptor, 
                         this is causing a lot of packet size issue*/

                        var areaOccupancyByFloor = _enlightedEmService.GetAreaOccupancyByFloor(floorId).Result;

                        // The call blocks on .Result, so a failed request surfaces as an
                        // AggregateException caught below.
                        if (areaOccupancyByFloor != null)
                        {
                            UpdateAreaOccupancyByFloor(floorFromEmEws, areaOccupancyByFloor);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the occupancy state :: {e}");
            }
        }

        //this method will update the workspace (Area) by floor folder in our DA
        private void UpdateAreaOccupancyByFloor(EwsContainerItem floorFolder,
                                              List<AreaOccupancyDetails> areaOccupancyList)
        {
            try
            {
                // floorFolder comes from FirstOrDefault and may be null; the null chain then
                // leaves areaContainer null and nothing is updated for this floor.
                var workSpaces = floorFolder?.ContainerItems;
                foreach (AreaOccupancyDetails area in areaOccupancyList)
                {
                    // An area is matched by comparing its "Area Id" value item with the API's area
                    // id as strings; the first match wins and unmatched areas are skipped.
                    var areaContainer = workSpaces?.FirstOrDefault(x => x.ValueItems.FirstOrDefault(e => e.Name == "Area Id")?.Value == area?.Id);

                    // Getting the occupancy state by the container Id in the Enlighted API
                    var occupancyStateValueItem = areaContainer?.ValueItems.FirstOrDefault(x => x.AlternateId == areaContainer?.AlternateId + "/Area Occupancy State");
                    // Only an existing "<container alternate id>/Area Occupancy State" item is
                    // written; areas added in the API but not yet in EWS are ignored.
                    if (occupancyStateValueItem != null)
                    {
                        _ewsItemManager.DataAdapter.ModifyValueItemValue(occupancyStateValueItem, OccupancyState(area?.OccupancyState));
                    }
                   
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the occupancy status of the area by floor :: {e}");
            }
        }

        // this method is the result we got from EM support - RnD team
        // 0 - Unoccupied, 1-Occupied, -1-Fault: sensors are not reporting data,
        // -2-Initial state: Zone sensor license is disabled, sensors monitoring occupancy status of the zone are disabled
        // -3-Unknown area
        private string OccupancyState(string occupancyVal)
        {
            // Maps the API's numeric occupancy code, passed as a string, to display text. For
            // example, "1" gives "Occupied" and "-3" gives "Unknown area".
            var state = "";
            if (occupancyVal == "0")
            {
                state = "Unoccupied";
            }
            else if (occupancyVal == "1")
            {
                state = "Occupied";
            }
            else if (occupancyVal == "-1")
            {
                state = "Fault; Sensors are not reporting data.";
            }
            else if (occupancyVal == "-2")
            {
                state = "Initial state; Zone Sensor license is disabled. Sensors monitoring occupancy status of the zone are disabled.";
            }
            else if (occupancyVal == "-3")
            {
                state = "Unknown area";
            }
            else
            {
                // Any other code, including null, gives an empty string, so the value item is
                // cleared rather than left unchanged.
                state = "";
            }
            return state;
        }

        // this is the internal job to update the sensor status
        private void UpdateSensorsStateJob()
        {
            try
            {
                Logger.LogDebug(LogCategory.Processor, "Periodic Update of sensors state started");
                // Reads and deserializes the floor list again instead of reusing the copy from
                // UpdateOccupancyStatusJob.
                var processValue = FindOrCreateProcessorValue("PvFloorsList", "Enlighted EM Processor");

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                if (processValue.Value != null)
                {
                    PvFloors floorsToBeUpdatedFromProcessValue = JsonConvert.DeserializeObject<PvFloors>(processValue.Value);

                    if (floorsToBeUpdatedFromProcessValue != null)
                    {
                        UpdateSensorLightLevel(floorsToBeUpdatedFromProcessValue);
                    }
                }

                stopWatch.Stop();
                Logger.LogDebug(LogCategory.Processor, $"Periodic sensor Info updated. TIme taken - {stopWatch.ElapsedMilliseconds} milliseconds");
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the sensors light levels :: {e}");
            }
        }

        //this method will fetch sensor details by floor and update the sensors in EMAPI Adaptor.
        private void UpdateSensorLightLevel(PvFloors floors)
        {
            try
            {
                // Unlike UpdateOccupancyState, no floor is skipped here, and the floor id comes
                // from the same parse of the path.
                foreach (var floor in floors.FloorsPath)
                {
                    // Get the sensors folder for each floor   
                    var floorFromEmEws = _ewsItemManager.DataAdapter.ContainerItems.FirstOrDefault(x => x.AlternateId == floor);

                    var lastIndex = floor.LastIndexOf('/') + 1;
                    var floorId = floor.Substring(lastIndex, floor.Length - lastIndex).Split('-')[1];

                    // Blocks on the async call; if it throws, the outer catch ends the loop for
                    // the remaining floors.
                    var sensorDetailsByFloor = _enlightedEmService.GetSensorDetailsByFloor(floorId).Result;

                    if (sensorDetailsByFloor != null)
                    {
                        // floorFolder may be null; UpdateSensorInfo then finds no sensor
                        // containers but still runs the dim-level paging for this floor id.
                        UpdateSensorInfo(sensorDetailsByFloor, floorFromEmEws, floorId);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the light levels periodically :: {e}");
            }
        }

        // this method will make the sensor details (container item) and will update accordingly in our DA
        private void UpdateSensorInfo(SensorDetailsByFloor sensorDetails,
                                      EwsContainerItem floorFolder,
                                      string floorId)
        {
            try
            {
                // Getting Sensors folder by floor
                List<EwsContainerItem> sensorContainers = new List<EwsContainerItem>();
                // Sensor containers sit two levels below the floor: the floor holds area folders
                // and each area folder holds sensor containers, which are flattened here into one
                // list.
                IList<EwsContainerItem> areaFolders = floorFolder?.ContainerItems;
                if(areaFolders != null)
                {
                    foreach (EwsContainerItem container in areaFolders)
                    {
                        sensorContainers.AddRange(container.ContainerItems);
                    }
                }

                // Each API sensor is matched by its "Sensor Id" value item against the flattened
                // list; the first match wins.
                foreach (SensorDetails sensor in sensorDetails.SensorDetails)
                {
                    var sensorContainerItem = sensorContainers.FirstOrDefault(x => x.ValueItems.FirstOrDefault(e => e.Name == "Sensor Id")?.Value == sensor?.Id);
                    var sensorPowerVal = sensorContainerItem?.ValueItems.FirstOrDefault(x => x.AlternateId == sensorContainerItem.AlternateId + "/Power");
                    var sensorTemperatureVal = sensorContainerItem?.ValueItems.FirstOrDefault(x => x.AlternateId == sensorContainerItem.AlternateId + "/Temperature");
                    var sensorLastCommunicationTimeVal = sensorContainerItem?.ValueItems.FirstOrDefault(x => x.AlternateId == sensorContainerItem.AlternateId + "/Last Communication Time");

                    // Some new entities might be added and old ones can be removed. So performing an empty check
                    if (sensorPowerVal != null && sensorLastCommunicationTimeVal != null && sensorTemperatureVal != null)
                    {
                        // The three values are written only when power, temperature and last
                        // communication time items all exist; strings are parsed with the
                        // invariant culture, so '.' is the decimal separator.
                        _ewsItemManager.DataAdapter.ModifyValueItemValue(sensorPowerVal, Convert.ToDouble(sensor?.Power, CultureInfo.InvariantCulture));
                        _ewsItemManager.DataAdapter.ModifyValueItemValue(sensorTemperatureVal, Convert.ToDouble(sensor?.Temperature, CultureInfo.InvariantCulture));
                        _ewsItemManager.DataAdapter.ModifyValueItemValue(sensorLastCommunicationTimeVal, sensor?.LastCommunicationTime);
                    }
                }

                // Dim levels are updated after the per-sensor values, using the same flattened
                // container list and floor id.
                UpdateSensorsDimLevelByFloor(sensorContainers, floorId);
            }
            catch(Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the sensors info :: {e}");
            }
        }

        //this method will fetch sensor dim levels and update accordingly in our DA
        private void UpdateSensorsDimLevelByFloor(List<EwsContainerItem> sensorContainers,
                                                  string floorId)
        {
            try
            {
                Logger.LogDebug(LogCategory.Processor, $"Update Sensors Dim Level Job Started");
                // Pages are requested from 1 upward until one comes back with no sensors. For
                // example, if pages 1 and 2 hold data and page 3 is empty, three requests are made
                // and the loop ends with pageNum set to -1.
                int pageNum = 1;
                while (pageNum > 0)
                {
                    Logger.LogDebug(LogCategory.Processor, $"For Floor - {floorId} :: Page Number - {pageNum}");
                    var sensorDimLevelByFloor = _enlightedEmService.GetSensorDimLevelsByFloor(floorId, pageNum).Result;
                    // Each page is applied before its count is checked; an empty page changes
                    // nothing.
                    UpdateSensorsDimLevel(sensorContainers, sensorDimLevelByFloor);
                    // A null response makes this line throw; the catch below logs it and ends
                    // paging for this floor only, and the other floors still run.
                    if (sensorDimLevelByFloor.SensorsDimLevels.Count == 0)
                    {
                        pageNum = -1;
                    }
                    else
                    {
                        pageNum++;
                    }
                    Logger.LogDebug(LogCategory.Processor, $"For Floor - {floorId} :: Records - {sensorDimLevelByFloor.Records}");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the sensor dim level by floor - {floorId} :: {e}");
            }
        }

        /// <summary>
        /// Writes the light level of each sensor on one page into its "&lt;container alternate
        /// id&gt;/Light Level" value item.
        /// </summary>
        private void UpdateSensorsDimLevel(List<EwsContainerItem> sensorContainers,
                                           SensorDimLevelByFloor sensorDimLevelByFloor)
        {
            try
            {
                foreach (var sensor in sensorDimLevelByFloor.SensorsDimLevels)
                {
                    // SensorId is compared through its ToString form, because the "Sensor Id"
                    // value item is compared as a string.
                    var sensorContainerItem = sensorContainers.FirstOrDefault(x => x.ValueItems.FirstOrDefault(e => e.Name == "Sensor Id")?.Value == sensor.SensorId.ToString());
                    var dimLevelValueItem = sensorContainerItem?.ValueItems.FirstOrDefault(x => x.AlternateId == sensorContainerItem?.AlternateId + "/Light Level");

                    if (dimLevelValueItem != null)
                    {
                        _ewsItemManager.DataAdapter.ModifyValueItemValue(dimLevelValueItem, Convert.ToDouble(sensor.SensorLightLevel));
                    }
                }
            }
            catch(Exception e)
            {
                Logger.LogError(LogCategory.Processor, $"Failed to update the sensor dim levels :: {e}");
            }
        }
    }
}
