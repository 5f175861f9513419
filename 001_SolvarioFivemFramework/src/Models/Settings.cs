namespace Solvario.Fivem.Framework.Models
{
    public class Settings
    {
        /// <summary>
        /// ToString reports this flag, so a new setting has to be added there as well to show up in
        /// the dump.
        /// </summary>
        public bool IsCloudSpawningEnabled { get; set; }

        /// <summary>
        /// A static field that is not readonly, so any code can reassign this prefix at runtime.
        /// </summary>
        public static string FRAMEWORK_SETTINGS_CONTEXT = "framework_";

        public override string ToString()
        {
            return string.Format($"Dumping Framework Settings:\n" +
                $"Enable Cloud Spawning: {IsCloudSpawningEnabled}");
        }
    }
}
