/*
 * Wraps the floor folder alternate ids that the periodic processor serializes to JSON.
 */
using System.Collections.Generic;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Model
{
    public class PvFloors
    {
        public List<string> FloorsPath {  get; set; }
    }
}
