namespace Solvario.Fivem.Common.Server.Models
{
    public enum EntityType
    {
        Unknown,
        Ped,
        Vehicle,
        Prop
    }
}
