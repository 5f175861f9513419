/*
 * Settable record of one player's position, heading, vehicle details and identity fields.
 */
namespace Solvario.Fivem.Livemap.Models
{
    public class PlayerData
    {
        public float x { get; set; }
        public float y { get; set; }
        public float z { get; set; }
        public float heading { get; set; }
        public bool inVehicle { get; set; }
        /// <summary>
        /// Vehicle name and plate start empty and class starts at -1, so an instance never given
        /// vehicle data still carries these values.
        /// </summary>
        public string vehicleName { get; set; } = "";
        public string vehiclePlate { get; set; } = "";
        public int vehicleClass { get; set; } = -1;
        /// <summary>
        /// Unlike the vehicle strings, this and the other names default to null.
        /// </summary>
        public string streetName { get; set; }
        public string currentName { get; set; }
        public int serverId { get; set; }
        public long userId { get; set; }
        public int departmentType { get; set; }
        public string userName { get; set; }
        public bool isSupervisor { get; set; }
    }
}
