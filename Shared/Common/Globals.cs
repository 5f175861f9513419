namespace Solvario.Fivem.Common
{
    /// <summary>
    /// Shared map bounds along the Y axis.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Minimum Y Coordinate
        /// </summary>
        public const int BC_MIN_Y = 680;
   
        /// <summary>
        /// Maximum Y Coordinate
        /// </summary>
        public const int LS_MAX_Y = 1950;

        
    }
}
