/*
 * Holds framework-wide settings and the spawn points listed for each department.
 */
namespace Solvario.Fivem.Framework.Models
{
    public class Settings
    {
        /// <summary>
        /// This field is static, so it is shared by all instances and left out when Json.NET writes
        /// an instance.
        /// </summary>
        public static string FRAMEWORK_SETTINGS_CONTEXT = "framework_";
        public bool IsCloudSpawningEnabled { get; set; }    

        public override string ToString()
        {
            // The result spans two lines, for example "Dumping Framework Settings:" followed by
            // "Enable Cloud Spawning: True".
            return $"Dumping Framework Settings:\nEnable Cloud Spawning: {IsCloudSpawningEnabled}";
        }
    }

    public class SpawnLocation
    {
        public int LocationID {  get; set; }    

        /// <summary>
        /// LocationDeptId is the department this spawn point belongs to.
        /// </summary>
        public int LocationDeptId { get; set; }

        public string LocationName {  get; set; }

        public float LocationPositionX { get; set; }

        public float LocationPositionY { get; set; }

        public float LocationPositionZ { get; set; }
    }
}
