using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BRARETIA.EnlightedEM.API.Wrapper.Response;
using BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest;
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Services
{
    /// <summary>
    /// This is a wrapper over the server's REST endpoints. Each public method maps to one GET and
    /// rethrows any failure as ArgumentException.
    /// </summary>
    public sealed class EnlightedEmService
    {
        readonly IEnlightedEmRequest _enlightedEmRequest;

        public EnlightedEmService(IEnlightedEmRequest emRequest)
        {
            // A request holding the credentials, base URL and optional proxy is required. It is
            // read on every call, so later changes to it affect later requests.
            _enlightedEmRequest = emRequest ?? throw new ArgumentNullException(nameof(emRequest));
        }

        /// <summary>
        /// Every public call goes through this method. It builds a fresh handler and client each
        /// time, signs the request with the current time, and deserializes the body into T.
        /// </summary>
        private async Task<T> SendRequestAsync<T>(string endpoint, HttpMethod action)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                // A proxy is configured only when both the address and the port are set. The two
                // are joined as "address:port" to form the proxy Uri, so the address must include a
                // scheme for the Uri to parse.
                if (!string.IsNullOrEmpty(_enlightedEmRequest.ProxyAddress) && !string.IsNullOrEmpty(_enlightedEmRequest.ProxyPortNumber))
                {
                    var proxy = new WebProxy()
                    {
                        Address = new Uri(_enlightedEmRequest.ProxyAddress + ":" + _enlightedEmRequest.ProxyPortNumber),
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false
                    };
                    handler.Proxy = proxy;
                }
                // Disposing the client also disposes the handler created above, so neither is
                // reused between calls.
                using (HttpClient client = new HttpClient(handler))
                {
                    // The seconds value is read once here because it goes both into the hash and
                    // into the "ts" header. Two separate readings could fall on different seconds,
                    // and then the hash and the header would disagree.
                    long unixTimestampInSeconds = DateTimeOffset.Now.ToUnixTimeSeconds();

                    // The signature is the SHA-1 hex of user name, then key, then timestamp,
                    // concatenated with no separator. The key is never sent on its own; it travels
                    // only inside this hash.
                    string authenticationString = Hash($"{_enlightedEmRequest.Username}{_enlightedEmRequest.ApiKey}{unixTimestampInSeconds}");
                    if (client.DefaultRequestHeaders.Authorization == null)
                    {
                        client.DefaultRequestHeaders.Add("Authorization", authenticationString);
                    }
                    // The header named "ApiKey" carries the user name, not the key. Header names
                    // and values are kept as they stand here.
                    client.DefaultRequestHeaders.Add("ApiKey", _enlightedEmRequest.Username);
                    // This is the same seconds value that went into the hash above, written as a
                    // decimal string.
                    client.DefaultRequestHeaders.Add("ts", unixTimestampInSeconds.ToString());
                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                    HttpRequestMessage request = new HttpRequestMessage(action, endpoint);
                    HttpResponseMessage response = await client.SendAsync(request);
                    // A non-success status throws here. Like any other failure in this method, it
                    // reaches the caller as the wrapped exception below.
                    response.EnsureSuccessStatusCode();
                    // The body is read fully as a string before deserializing. A body of "null"
                    // gives a null T, which the list methods treat as empty.
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                // Every failure, including network, status and JSON errors, is rethrown as
                // UnauthorizedAccessException with the original exception text in the message.
                // Callers of the public methods then see it wrapped again as ArgumentException.
                throw new UnauthorizedAccessException($"Failed to get details from Enlighted EM API - {ex}");
            }
        }

        /// <summary>
        /// Get floor list in your Org.
        /// </summary>
        /// <returns>Returns GetAllFloors interface</returns>
        public async Task<GetAllFloors> GetAllFloors()
        {
            try
            {
                string endpoint = "/ems/api/org/floor/list";
                // Endpoints start with "/", so BaseUrl is expected to have no trailing slash;
                // otherwise the path contains a double slash.
                return await SendRequestAsync<GetAllFloors>(_enlightedEmRequest.BaseUrl + endpoint, HttpMethod.Get);
            }
            catch (Exception ex)
            {
                // The message carries the full text of the inner exception, so the wrapped
                // exception from the send step appears nested inside it.
                throw new ArgumentException($"Failed to get all floors details - {ex}");

            }
        }

        /// <summary>
        /// Get area list in your Org.
        /// </summary>
        /// <param name="floorId">The floorId to get areas for. Get the floorId by using GetAllFloors</param>
        /// <returns>Returns a list of AreaDetails</returns>
        public async Task<List<AreaDetails>> GetAllAreas(string floorId)
        {
            try
            {
                GetAreasResponse response = await SendRequestAsync<GetAreasResponse>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/area/v2/list/{floorId}", HttpMethod.Get);
                List<AreaDetails> areaDetails = new List<AreaDetails>();
                // A null response gives an empty list rather than an exception.
                if (response != null)
                {
                    // The server may return a JSON array or a single object in this field. The raw
                    // text is checked for a leading "[" to choose between list and single-item
                    // deserialization.
                    if (response.Area.ToString().StartsWith("["))
                    {
                        areaDetails = JsonConvert.DeserializeObject<List<AreaDetails>>(response.Area.ToString());
                    }
                    else
                    {
                        var obj = JsonConvert.DeserializeObject<AreaDetails>(response.Area.ToString());
                        // A single object is wrapped in a one-item list, so callers always get a
                        // list.
                        areaDetails.Add(new AreaDetails(obj));
                    }
                }
                return areaDetails;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area details - {ex}");
            }
        }

        /// <summary>
        /// Get Area Energy consumption in your Org.
        /// </summary>
        /// <param name="areaId">The areaId to get energy details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>Returns AreaEnergyConsumption</returns>
        public async Task<AreaEnergyConsumption> GetAreaEnergyConsumption(string areaId)
        {
            try
            {
                return await SendRequestAsync<AreaEnergyConsumption>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/area/v1/energy/{areaId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area details - {ex}");
            }
        }

        /// <summary>
        ///  Retrieve occupancy data for all zones in an area
        /// </summary>
        /// <param name="areaId">The areaId to get occupancy details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>A text describing the occupancy state reported for the area:
        /// 0 gives "Unoccupied", 1 gives "Occupied", -1 gives a fault text, -2 gives an initial state text,
        /// -3 gives "Unknown area"; any other value gives an empty string</returns>
        public async Task<string> GetAreaOccupancyState(string areaId)
        {
            try
            {
                string occupancyState = "";
                AreaOccupancyState response = await SendRequestAsync<AreaOccupancyState>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/area/v1/occ/{areaId}", HttpMethod.Get);
                // The state is compared as a string, so "0" and "1" must match exactly. Any other
                // value, including null, yields an empty string. A null response throws, and the
                // exception is rewrapped below.
                if (response.OccupancyState == "0")
                {
                    occupancyState = "Unoccupied";
                }
                else if (response.OccupancyState == "1")
                {
                    occupancyState = "Occupied";
                }
                else if (response.OccupancyState == "-1")
                {
                    occupancyState = "Fault; Sensors are not reporting data.";
                }
                else if (response.OccupancyState == "-2")
                {
                    occupancyState = "Initial state; Zone Sensor license is disabled. Sensors monitoring occupancy status of the zone are disabled.";
                }
                else if (response.OccupancyState == "-3")
                {
                    occupancyState = "Unknown area";
                }
                else
                {
                    occupancyState = "";
                }
                return occupancyState;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area occupancy state - {ex}");
            }
        }

        /// <summary>
        /// This call determines if systematic outage exists in the area. Sensors in an area may have systematic outage due to various reasons.
        /// For e.g. if Zone Sensors in an area did not receive the area level configuration (driver).
        /// </summary>
        /// <param name="areaId">The areaId to get outage details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>Returns AreaOutage interface</returns>
        public async Task<AreaOutage> GetAreaOutage(string areaId)
        {
            try
            {
                return await SendRequestAsync<AreaOutage>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/area/v1/out/{areaId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area outage - {ex}");
            }
        }

        /// <summary>
        /// Retrieve zone sensor energy consumption average by area. 
        /// This call provides sensor energy consumption data break up for different days (Today, Yesterday, Current Week, Last Week, Current Month, Last Month)
        /// </summary>
        /// <param name="areaId">The areaId to get energy consumption details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>Returns AreaSensorEnergy interface</returns>
        public async Task<AreaSensorEnergy> GetAreaSensorEnergy(string areaId)
        {
            try
            {
                return await SendRequestAsync<AreaSensorEnergy>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/fixture/v1/energy/area/{areaId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area sensor energy consumption - {ex}");
            }
        }

        /// <summary>
        /// Retrieve plugload energy consumption average by area. 
        /// This call provides plugload energy consumption data break up for different days (Today, Yesterday, Current Week, Last Week, Current Month, Last Month)
        /// </summary>
        /// <param name="areaId">The areaId to get energy consumption details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>PlugLoadEnergy interface</returns>
        public async Task<PlugLoadEnergy> GetAreaPlugLoadEnergy(string areaId)
        {
            try
            {
                return await SendRequestAsync<PlugLoadEnergy>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/plugload/v1/energy/area/{areaId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get plug-load energy consumption by area - {ex}");
            }
        }

        /// <summary>
        /// Retrieve sensor details for all sensors in an area 
        /// </summary>
        /// <param name="areaId">The areaId to get sensor details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>Returns a list of AreaSensor</returns>
        public async Task<List<AreaSensor>> GetAreaSensors(string areaId)
        {
            try
            {
                GetFixturesResponse response = await SendRequestAsync<GetFixturesResponse>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/fixture/v1/location/list/area/{areaId}", HttpMethod.Get);
                List<AreaSensor> sensors = new List<AreaSensor>();
                if (response != null)
                {
                    // This follows the same array-or-single-object rule as the area list: a
                    // leading "[" means a list, otherwise one item is wrapped in a list.
                    if (response.Fixtures.ToString().StartsWith("["))
                    {
                        sensors = JsonConvert.DeserializeObject<List<AreaSensor>>(response.Fixtures.ToString());
                    }
                    else
                    {
                        var obj = JsonConvert.DeserializeObject<AreaSensor>(response.Fixtures.ToString());
                        sensors.Add(new AreaSensor(obj));
                    }
                }
                return sensors;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get all sensors for area - {ex}");
            }
        }

        /// <summary>
        /// Retrieve details about a specific sensor
        /// </summary>
        /// <param name="sensorId">The sensorId to get sensor details. Get the sensorId by using GetAreaSensors or GetSensorDetailsByFloor</param>
        /// <returns>Returns SensorDetails interface</returns>
        public async Task<SensorDetails> GetSensorDetails(string sensorId)
        {
            try
            {
                return await SendRequestAsync<SensorDetails>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/sensor/v3/details/{sensorId}", HttpMethod.Get);
            }
            catch (Exception)
            {
                // Unlike the other methods, the inner exception text is not included in this
                // message.
                throw new ArgumentException($"Failed to retrieve sensor details");
            }
        }

        /// <summary>
        /// Retrieve statistics data for all sensors in the floor. 
        /// </summary>
        /// <param name="floorId">The floorId to get sensor details. Get the floorId by using GetAllFloors</param>
        /// <returns>Returns SensorDetailsByFloor interface</returns>
        public async Task<SensorDetailsByFloor> GetSensorDetailsByFloor(string floorId)
        {
            try
            {
                // The query window is the last nine minutes in local time, formatted as
                // yyyyMMddHHmm. For example, at 14:30 the window runs from 14:21 to 14:30, with
                // the date digits in front.
                string fromDate, toDate;
                DateTime date = DateTime.Now;
                date = date.AddMinutes(-9);
                fromDate = date.ToString("yyyyMMddHHmm");
                // DateTime.Now is read a second time for the end of the window. The window can
                // therefore be slightly longer than nine minutes, but never shorter.
                date = DateTime.Now;
                toDate = date.ToString("yyyyMMddHHmm");
                return await SendRequestAsync<SensorDetailsByFloor>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/sensor/v2/stats/floor/{floorId}/{fromDate}/{toDate}", HttpMethod.Get);
            }
            catch (Exception)
            {
                // The inner exception text is dropped here as well.
                throw new ArgumentException($"Failed to retrieve sensor details by floor");
            }
        }

        /// <summary>
        /// Retrieve sensor dim levels for a floor.
        /// </summary>
        /// <param name="floorId">The floorId to get sensor details. Get the floorId by using GetAllFloors</param>
        /// <param name="pageNumber">The page number to retrieve</param>
        /// <returns>Returns SensorDimLevelByFloor interface</returns>
        public async Task<SensorDimLevelByFloor> GetSensorDimLevelsByFloor(string floorId, int pageNumber)
        {
            try
            {
                // The "class=fixtured" filter is fixed. Only the page number varies between calls.
                return await SendRequestAsync<SensorDimLevelByFloor>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/sensor/dimlevel/list/floor/{floorId}?class=fixtured&page={pageNumber}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get the sensor dim level details for Floor - {floorId} :: {ex}");
            }
        }

        /// <summary>
        /// Retrieve energy consumption details for specific sensor. 
        /// This call provides sensor energy consumption data break up for different days (Today, Yesterday, Current Week, Last Week, Current Month, Last Month)
        /// </summary>
        /// <param name="sensorId">The sensorId to get energy consumption. Get the sensorId by using GetAreaSensors or GetSensorDetailsByFloor</param>
        /// <returns>Returns SensorEnergy interface</returns>
        public async Task<SensorEnergy> GetSensorEnergyConsumption(string sensorId)
        {
            try
            {
                return await SendRequestAsync<SensorEnergy>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/fixture/v1/energy/{sensorId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get sensor energy consumption - {ex}");
            }
        }

        /// <summary>
        /// Retrieve occupancy state for all areas in a floor.
        /// </summary>
        /// <param name="floorId">The floorId to get occupancy details. Get the floorId by using GetAllFloors</param>
        /// <returns>A list of AreaOccupancyDetails</returns>
        public async Task<List<AreaOccupancyDetails>> GetAreaOccupancyByFloor(string floorId)
        {
            try
            {
                AreaOccupancyByFloor response = await SendRequestAsync<AreaOccupancyByFloor>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/facility/v1/getOccupancyStateOfFloorAreas/{floorId}", HttpMethod.Get);
                List<AreaOccupancyDetails> areaDetails = new List<AreaOccupancyDetails>();
                if (response != null)
                {
                    // This uses the same array-or-single-object handling as the area list. A null
                    // response yields an empty list.
                    if (response.AreaOccupancyStateList.ToString().StartsWith("["))
                    {
                        areaDetails = JsonConvert.DeserializeObject<List<AreaOccupancyDetails>>(response.AreaOccupancyStateList.ToString());
                    }
                    else
                    {
                        var obj = JsonConvert.DeserializeObject<AreaOccupancyDetails>(response.AreaOccupancyStateList.ToString());
                        areaDetails.Add(new AreaOccupancyDetails(obj));
                    }
                }
                return areaDetails;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get area occupancy details by floor - {ex}");
            }
        }

        /// <summary>
        /// Get plugloads registered to an area.
        /// </summary>
        /// <param name="areaId">The areaId to get plug load details. Get the areaId by using GetAllAreas for the specific floor</param>
        /// <returns>Returns a list of AreaPlugLoads</returns>
        public async Task<List<AreaPlugLoads>> GetAreaPlugLoads(string areaId)
        {
            try
            {
                // The trailing "/1" is a fixed path segment, so this call never varies it.
                PlugLoadResponse response = await SendRequestAsync<PlugLoadResponse>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/plugload/v1/location/list/area/{areaId}/1", HttpMethod.Get);
                List<AreaPlugLoads> plugLoads = new List<AreaPlugLoads>();
                if (response != null)
                {
                    // This uses the same array-or-single-object handling as the area list. A null
                    // response yields an empty list.
                    if (response.PlugLoad.ToString().StartsWith("["))
                    {
                        plugLoads = JsonConvert.DeserializeObject<List<AreaPlugLoads>>(response.PlugLoad.ToString());
                    }
                    else
                    {
                        var obj = JsonConvert.DeserializeObject<AreaPlugLoads>(response.PlugLoad.ToString());
                        plugLoads.Add(new AreaPlugLoads(obj));
                    }
                }
                return plugLoads;
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get plug load for area - {ex}");
            }
        }

        /// <summary>
        /// Get details about a plugload.
        /// </summary>
        /// <param name="plugLoadId">The plugLoadId to get plug load details. Get the plugLoadId by using GetAreaPlugLoads</param>
        /// <returns>Returns PlugLoadDetails interface</returns>
        public async Task<PlugLoadDetails> GetPlugLoadDetails(string plugLoadId)
        {
            try
            {
                return await SendRequestAsync<PlugLoadDetails>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/plugload/v1/details/{plugLoadId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get plugload details - {ex}");
            }
        }

        /// <summary>
        /// Retrieve energy consumption for a specific plugload. 
        /// This call provides plugload energy consumption data break up for different days (Today, Yesterday, Current Week, Last Week, Current Month, Last Month)
        /// </summary>
        /// <param name="plugLoadId">The plugLoadId to get plug load details. Get the plugLoadId by using GetAreaPlugLoads</param>
        /// <returns>Returns PlugLoadEnergy interface</returns>
        public async Task<PlugLoadEnergy> GetPlugLoadEnergy(string plugLoadId)
        {
            try
            {
                return await SendRequestAsync<PlugLoadEnergy>(_enlightedEmRequest.BaseUrl + $"/ems/api/org/plugload/v1/energy/{plugLoadId}", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get plugload energy - {ex}");
            }
        }


        /// <summary>
        /// Get Company details.
        /// </summary>
        /// <returns>Returns CompanyDetails interface</returns>
        public async Task<CompanyDetails> GetCompanyDetails()
        {
            try
            {
                return await SendRequestAsync<CompanyDetails>(_enlightedEmRequest.BaseUrl + "/ems/api/org/company", HttpMethod.Get);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Failed to get company Details - {ex}");
            }
        }

        /// <summary>
        /// Produces lowercase hex of the SHA-1 digest over the UTF-8 bytes. The result is always 40
        /// characters, for example two hex digits for each of the 20 digest bytes.
        /// </summary>
        public static string Hash(string input)
        {
            // "x2" pads each byte to two digits, so byte 0x0A becomes "0a" and not "a". That keeps
            // the output a fixed length.
            return string.Concat(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }


    }
}
