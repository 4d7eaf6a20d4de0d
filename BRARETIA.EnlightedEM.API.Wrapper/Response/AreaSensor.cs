using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// One sensor of an area, as GetAreaSensors lists it.
    /// </summary>
    public class AreaSensor
    {
        public AreaSensor()
        {
        }

        public AreaSensor(AreaSensor sensor)
        {
            Id = sensor.Id;
        }

        /// <summary>
        /// Globally unique sensor id, which GetSensorDetails and GetSensorEnergyConsumption take.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
