/*
 * Sets one repair component's status, a RepairComponentStatus from the DataLayer.Models.Enum
 * namespace, not Enums.
 */
using DataLayer.Models.Enum;

namespace DataLayer.Models.Request.Repair
{
    // A repair component's new status.
    public class RepairComponent_Update
    {
        public int repair_component_id { get; set; }
        public RepairComponentStatus status { get; set; }
    }
}
