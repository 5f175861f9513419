namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// Holds a named point in the world tied to a department; the three floats make up one
    /// position.
    /// </summary>
    public class SpawnLocation
    {
        public int LocationID { get; set; }
        public int LocationDeptId { get; set; }
        public string LocationName { get; set; }
        public float LocationPositionX { get; set; }
        public float LocationPositionY { get; set; }
        public float LocationPositionZ { get; set; }
    }
}
