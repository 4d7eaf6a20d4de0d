/*
 * Pulls the floor, area and sensor data from the Enlighted Energy Manager API and mirrors it as
 * folders and read-only value items in the embedded EWS server. Execute_Subclass builds the API
 * service, connects or creates the server through the base class, starts it and sets its options.
 * It then walks the data top-down: CreateEmFloorsList calls CreateAreaList for each floor, and
 * CreateAreaList calls CreateSensorsList for each area. Every API call blocks on its task's
 * Result, so the requests run one after another. The floor folder ids collected during the walk
 * are finally saved as a JSON processor value.
 */
using BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest;
using BRARETIA.EnlightedEM.API.Wrapper.Response;
using BRARETIA.EnlightedEM.API.Wrapper.Services;
using BRARETIA.SmartConnector.EnlightedEMExtension.Model;
using Ews.Common;
using Mongoose.Common;
using Mongoose.Common.Attributes;
using Mongoose.Common.Data;
using Mongoose.Ews.Server.Data;
using Mongoose.Ews.Server.Data.Shared;
using Newtonsoft.Json;
using SxL.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Processor
{
    [ConfigurationDefaults("Enlighted EM Periodic Processor", "Pulls data from Enlighted Energy Manager server systems and puts into processing")]
    public class EnlightedEmPeriodicProcessor : EnlightedEmProcessorBase
    {
        #region Private Members

        /// <summary>
        /// Set anew on each successful run and returned by Execute_Subclass.
        /// </summary>
        private List<Prompt> _prompts;
        /// <summary>
        /// Created at the start of each run; every Create* method below depends on it, so they must
        /// only run after Execute_Subclass has set it.
        /// </summary>
        private EnlightedEmService _enlightedEmService;
        /// <summary>
        /// Filled by CreateEmFloorsList and read by CreatePvFloorsList, which must come after it.
        /// </summary>
        List<string> floorsList;

        #endregion

        protected override IEnumerable<Prompt> Execute_Subclass()
        {
            try
            {
                Logger.LogInfo("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Executing Processor Sub Class");

                // A process-wide setting: the assignment replaces any other enabled protocols with
                // TLS 1.2 alone.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //Initializing Enlighted EM API wrappers
                IEnlightedEmRequest enlightedEmRequest = new EnlightedEmRequest
                {
                    BaseUrl = BaseUrl,
                    Username = Username,
                    ApiKey = ApiKey,
                    ProxyAddress = ProxyAddress,
                    ProxyPortNumber = ProxyPortNumber
                };

                _enlightedEmService = new EnlightedEmService(enlightedEmRequest);

                // Reading IsConnected forces the lazy DataAdapter getter, which may connect to or
                // create the EWS server here.
                if (!IsConnected)
                {
                    return new List<Prompt> { CreateCannotConnectPrompt() };
                }

                if (!DataAdapter.Server.IsRunning)
                {
                    DataAdapter.StartServer();
                }

                // The server options are applied on every run before any data is written.
                EnsureServerParameters();
                CreateEmFloorsList();
                // Reached only if every step above succeeded; any exception skips it and is
                // rethrown below.
                _prompts = new List<Prompt>() { new Prompt { Severity = PromptSeverity.MayContinue, Message = "Processor executed successfully" } };
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Error with end point: { 0}", ex);
                throw;
            }
            Logger.LogInfo("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Processor executed Successfully");
            return _prompts;
        }

        #region Private Methods

        /// <summary>
        /// Reapplies the server options on each run, so the settings made here win over changes
        /// made elsewhere.
        /// </summary>
        private void EnsureServerParameters()
        {
            CheckCancellationToken();
            DataAdapter.ModifyServerIsAutoStart(true); 
            DataAdapter.ModifyServerAllowCookies(true);
            DataAdapter.ModifyServerPageSize(1000);
            DataAdapter.ModifyServerRootContainerItemAlternateId("RootContainer");
            DataAdapter.ModifyServerRootContainerItemDescription("All folders derive from here");
            EnsureSupportedMethods();
        }

        private void EnsureSupportedMethods()
        {
            CheckCancellationToken();
            // Alarm, enum, forcing and hierarchy methods are turned off; browsing, reading values
            // and history, setting values and subscriptions stay on.
            DataAdapter.ModifyServerSupportedMethods(new EwsServerMethods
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
        /// Builds the folder tree Company, Campus, Building and Floor for every floor the API
        /// returns. It fills each floor with value items, descends into its areas and records the
        /// floor's alternate id. Any failure, including one from the area or sensor level, is
        /// logged and rethrown as an ArgumentException carrying the inner text.
        /// </summary>
        public void CreateEmFloorsList()
        {
            try
            {
                Logger.LogInfo(LogCategory.Processor, "BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Creating All Floors Data");

                GetAllFloors floors = _enlightedEmService.GetAllFloors().Result;
                // Reset before the loop so each run's saved list holds only this run's floors.
                floorsList = new List<string>();

                // Only one company record is fetched; floors belonging to other companies get
                // empty company and campus names.
                CompanyDetails company = _enlightedEmService.GetCompanyDetails().Result;

                foreach (FloorDetails floor in floors.FloorDetailsList)
                {
                    string companyName = floor.Company.Equals(company.Id) ? company.Name : "";
                    // Drops a single trailing period; for example "Acme Corp." becomes "Acme
                    // Corp", and "Acme" or "" stay unchanged.
                    companyName = companyName.Length > 0 && companyName[companyName.Length - 1] == '.' ? companyName.Remove(companyName.Length - 1) : companyName;
                    // The company folder sits at the root with no parent, so its alternate id is
                    // just "Company-{id}". An existing folder is reused as found and is not
                    // renamed.
                    EwsContainerItem companyFolder = DataAdapter.ContainerItems.FirstOrDefault(x => x.AlternateId == "Company-" + floor.Company) ??
                            DataAdapter.AddContainerItem($"Company-{floor.Company}", companyName, "", EwsContainerTypeEnum.Folder, null);

                    // Alternate ids chain from the parent; company 7, campus 3, building B1 and
                    // floor 12 give "Company-7/Campus-3", then ".../Building-B1" and
                    // ".../Floor-12".
                    EwsContainerItem campusFolder = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, companyFolder, floor.Campus.Equals(company.Campus.Id) ? company.Campus.Name : "", $"Campus-{floor.Campus}");
                    EwsContainerItem buildingFolder = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, campusFolder, floor.Building, $"Building-{floor.Building}");
                    EwsContainerItem floorFolder = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, buildingFolder, floor.Name, $"Floor-{floor.Id}");

                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Name", floor.Name, "");
                    if (floor.Company.Equals(company.Id))
                    {
                        EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Company", company.Name, "");
                    }
                    if (floor.Campus.Equals(company.Campus.Id))
                    {
                        EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Campus", company.Campus.Name, "");
                    }
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Building", floor.Building, "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Floor Plan Url", floor.FloorPlanUrl, "");
                    // Looks the parent up among the floors in this same response and writes the
                    // text "null" when no floor has that id.
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Parent Floor", floors.FloorDetailsList.FirstOrDefault(x => x.Id.Equals(floor.ParentFloorId))?.Name ?? "null", "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, floorFolder, EwsValueTypeEnum.String, "Description", floor.Description, "");

                    // Areas are handled before the floor is recorded, so an area failure leaves
                    // the floor out of the list.
                    CreateAreaList(floorFolder, floor.Id);
                    // The full path-style alternate id is stored, such as
                    // "Company-7/Campus-3/Building-B1/Floor-12".
                    floorsList.Add(floorFolder.AlternateId);
                }

                // Saves the list only after every floor has been processed.
                CreatePvFloorsList();
                Logger.LogInfo("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - All Floors Data created successfully");

            }
            catch (Exception e)
            {
                Logger.LogError($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch all floors Details - {e}");
                throw new ArgumentException($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch all floors Details - {e}");
            }
        }

        /// <summary>
        /// Creates or updates one folder per area under the given floor folder. Each area costs
        /// four more blocking API calls, for energy, occupancy, outage and sensors, plus two per
        /// sensor.
        /// </summary>
        public void CreateAreaList(EwsContainerItem floorFolder, string floorId)
        {
            try
            {
                Logger.LogDebug("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Creating All Areas Data");
                // The list is used without a null check, unlike the sensor list below.
                List<AreaDetails> list = _enlightedEmService.GetAllAreas(floorId).Result;

                foreach (AreaDetails area in list)
                {
                    EwsContainerItem areaFolder = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, floorFolder, area.Name, $"Area-{area.Id}");

                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.String, "Area Id", area.Id, "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.String, "Name", area.Name, "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.String, "Description", area.Description, "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.Boolean, "Zone Sensor Enable", Convert.ToBoolean(area.ZoneSensorEnable), "");

                    AreaEnergyConsumption energyValue = _enlightedEmService.GetAreaEnergyConsumption(area.Id).Result;
                    // Null or empty gives 0.0. Other text is parsed with the invariant culture, so
                    // "12.5" becomes 12.5 whatever the machine locale; text that does not parse
                    // throws and fails the whole run.
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.Double, "Lighting - Area Energy Consumption", !String.IsNullOrEmpty(energyValue.EnergyLighting) ? Convert.ToDouble(energyValue.EnergyLighting, CultureInfo.InvariantCulture) : 0.0, "Wh");

                    string areaOccupancy = _enlightedEmService.GetAreaOccupancyState(area.Id).Result;
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.String, "Area Occupancy State", areaOccupancy, "");

                    AreaOutage areaOutage = _enlightedEmService.GetAreaOutage(area.Id).Result;

                    // Null or empty gives 0; "8" becomes 8. Non-numeric text throws, which
                    // CreateAreaList catches and wraps.
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.Integer, "Total Sensors", !String.IsNullOrEmpty(areaOutage.TotalSensors) ? Convert.ToInt32(areaOutage.TotalSensors) : 0, "");
                    EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, areaFolder, EwsValueTypeEnum.Integer, "Out Sensors", !String.IsNullOrEmpty(areaOutage.OutSensors) ? Convert.ToInt32(areaOutage.OutSensors) : 0, "");

                    // Sensors are written after the area's own values, so a sensor failure leaves
                    // the area's values already updated.
                    CreateSensorsList(areaFolder, area.Id);
                }

                Logger.LogDebug("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - All Areas Data created successfully");
            }
            catch (Exception e)
            {
                Logger.LogError($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch all areas Details - {e}");
                throw new ArgumentException($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch all areas Details - {e}");
            }
        }

        /// <summary>
        /// Creates or updates one folder per sensor in the area, named by the sensor detail and
        /// keyed "Sensor-{id}".
        /// </summary>
        public void CreateSensorsList(EwsContainerItem areaFolder, string areaId)
        {
            try
            {
                Logger.LogDebug("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Creating sensors data");

                List<AreaSensor> list = _enlightedEmService.GetAreaSensors(areaId).Result;

                // A null sensor list leaves the area without sensor folders and is not treated as
                // an error.
                if (list != null)
                {
                    foreach (AreaSensor areaSensor in list)
                    {
                        // Details and energy are requested per sensor, so an area with 5 sensors
                        // makes 10 more calls.
                        SensorDetails sensorDetail = _enlightedEmService.GetSensorDetails(areaSensor.Id).Result;

                        // A sensor with no details is skipped entirely, including its energy
                        // request.
                        if (sensorDetail != null)
                        {
                            EwsContainerItem sensorFolder = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, areaFolder, sensorDetail.Name, $"Sensor-{sensorDetail.Id}");

                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.String, "Sensor Id", sensorDetail.Id, "");
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.String, "Name", sensorDetail.Name, "");
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.Double, "Power", !String.IsNullOrEmpty(sensorDetail.Power) ? Convert.ToDouble(sensorDetail.Power, CultureInfo.InvariantCulture) : 0.0, "W");
                            // The value is stored as received and labelled °F, with no unit
                            // conversion.
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.Double, "Temperature", !String.IsNullOrEmpty(sensorDetail.Temperature) ? Convert.ToDouble(sensorDetail.Temperature, CultureInfo.InvariantCulture) : 0.0, "°F");
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.Double, "Light Level", !String.IsNullOrEmpty(sensorDetail.LightLevel) ? Convert.ToDouble(sensorDetail.LightLevel, CultureInfo.InvariantCulture) : 0.0, "%");
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.String, "Last Communication Time", sensorDetail.LastCommunicationTime, "");

                            SensorEnergy energyValue = _enlightedEmService.GetSensorEnergyConsumption(areaSensor.Id).Result;
                            // The energy request uses the listed sensor's id, while the folder
                            // uses the detail's id.
                            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, sensorFolder, EwsValueTypeEnum.Double, "Energy Consumption", !String.IsNullOrEmpty(energyValue.SensorEnergyConsumption) ? Convert.ToDouble(energyValue.SensorEnergyConsumption, CultureInfo.InvariantCulture) : 0.0, "Wh");
                        }
                    }
                }

                Logger.LogDebug("BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Sensors Data created successfully");

            }
            catch (Exception e)
            {
                Logger.LogError($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch sensor Details - {e}");
                throw new ArgumentException($"BRARETIA.SmartConnector.EnlightedEMExtension.Processor - Failed to fetch sensor Details - {e}");
            }
        }

        /// <summary>
        /// Stores the collected floor ids as JSON under key "PvFloorsList" in group "Enlighted EM
        /// Processor". For two floors the value looks like
        /// {"FloorsPath":["Company-7/Campus-3/Building-B1/Floor-12","Company-7/Campus-3/Building-B1/Floor-13"]}.
        /// </summary>
        public void CreatePvFloorsList()
        {
            try
            {
                ProcessorValue newProcessorValue = FindOrCreateProcessorValue("PvFloorsList", "Enlighted EM Processor");
                PvFloors floors = new PvFloors
                {
                    FloorsPath = floorsList
                };
                newProcessorValue.Value = JsonConvert.SerializeObject(floors);
                // The Save call is needed because FindOrCreateProcessorValue saves only when it
                // adds a value, not when the value changes.
                ProcessorValueSource.Save();
            }
            catch (Exception e)
            {
                // Logged and rethrown, so the run fails when the floor list is not stored.
                Logger.LogError(LogCategory.Processor, "Failed to create processor values for areas", e);
                throw;
            }
        }

        #endregion
    }
}
