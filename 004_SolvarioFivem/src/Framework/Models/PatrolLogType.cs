namespace Solvario.Fivem.Framework.Models
{
    public enum PatrolLogType
    {
        /// <summary>
        /// Keep these explicit numbers stable if the values are stored or sent.
        /// </summary>
        Production = 0,
        Development = 1
    }
}
