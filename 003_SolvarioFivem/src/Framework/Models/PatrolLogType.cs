namespace Solvario.Fivem.Framework.Models
{
    public enum PatrolLogType
    {
        Production,
        Development
    }
}
