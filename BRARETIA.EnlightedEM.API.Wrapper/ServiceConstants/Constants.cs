namespace BRARETIA.EnlightedEM.API.Wrapper.ServiceConstants
{
    /// <summary>
    /// This class contains the constant string values.
    /// EnlightedEM End Points
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Get All Floors under a company. This method gets all the floors and their identifiers.
        ///The method expects no input. Once invoked it accepts subsequent filtering of data.
        ///It is expected to be invoked once and the values cached..
        /// </summary>
        public const string GetAllFloors = "/ems/api/org/floor/list";
        
        /// <summary>
        /// Return the authenticated company details.
        /// The details include company name, address, contact information, and email.
        /// It is expected to be invoked once and the values cached..
        /// </summary>
        public const string CompanyDetails = "/ems/api/org/company";

        /// <summary>
        /// Get All Areas on the given floor.
        /// This method gets all the areas on the given floor.
        /// The method returns list of all areas along with their metadata.
        /// </summary>
        public const string GetAllAreas = "/ems/api/org/area/v2/list/{0}";

        /// <summary>
        /// This method returns the sensor energy, plug load energy and energy consumed.
        /// plug loads and sensors.
        /// </summary>
        public const string GetAreaEnergyConsumption = "/ems/api/org/area/v1/energy/{0}";

        /// <summary>
        /// This method returns the occupancy for the given input area identifier.
        /// </summary>
        public const string OccupancyState = "/ems/api/org/area/v1/occ/{0}";

        /// <summary>
        /// This method expects an area identifier. It returns the outages within the area expressed as ratio.
        /// </summary>
        public const string AreaOutage = "/ems/api/org/area/v1/out/{0}";

        /// <summary>
        /// This method expects an area identifier. It returns the sensor energy within the area.
        /// </summary>
        public const string AreaSensorEnergy = "/ems/api/org/fixture/v1/energy/area/{0}";

        /// <summary>
        /// This method expects an area identifier. It returns the plug load energy within the area.
        /// </summary>
        public const string AreaPlugLoadEnergy = "/ems/api/org/plugload/v1/energy/area/{0}";

        /// <summary>
        /// This method expects an area identifier. It returns the sensors within the area along with their status.
        /// </summary>
        public const string Sensors = "/ems/api/org/fixture/v1/location/list/area/{0}";

        /// <summary>
        /// This method expects an sensor identifier. It returns the current state of the sensor.
        /// </summary>
        public const string SensorDetails = "/ems/api/org/sensor/v3/details/{0}";

        /// <summary>
        /// This method expects an sensor identifier and returns the energy remeasured by the sensor.
        /// </summary>
        public const string SensorEnergy = "/ems/api/org/fixture/v1/energy/{0}";

        /// <summary>
        /// This method expects an area identifier and returns the plug loads within the area along with their status.
        /// </summary>
        public const string AreaPlugLoads = "/ems/api/org/plugload/v1/location/list/area/{0}/1";

        /// <summary>
        /// This method expects an plug load identifier. It returns the current state of the load.
        /// </summary>
        public const string PlugLoadDetails = "/ems/api/org/plugload/v1/details/{0}";

        /// <summary>
        /// This method expects a plug load identifier and returns the energy measured by the device.
        /// </summary>
        public const string PlugLoadEnergy = "/ems/api/org/plugload/v1/energy/{0}";

        /// <summary>
        /// Get Sensor Details By Floor.
        /// This method gets all the SENSOR details.
        /// </summary>
        public const string SensorDetailsByFloor = "/ems/api/org/sensor/v2/stats/floor/{0}/{1}/{2}";

        /// <summary>
        /// Get occupancy state of Areas By Floor
        /// This method gets the occupancy state of all the Areas on the Floor.
        /// </summary>
        public const string AreaOccupancyByFloor = "/ems/api/org/facility/v1/getOccupancyStateOfFloorAreas/{0}";

        /// <summary>
        /// This method expects a Floor Id and returns the list of sensors along with their light levels of the floor.
        /// </summary>
        public const string SensorDimLevelByFloor = "/ems/api/org/sensor/dimlevel/list/floor/{0}?class=fixtured&page={1}";
    }
}
