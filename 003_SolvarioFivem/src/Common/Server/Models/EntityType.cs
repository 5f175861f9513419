namespace Solvario.Fivem.Common.Server.Models
{
    public enum EntityType
    {
        Unknown = 0,
        Ped = 1,
        Vehicle = 2,
        Prop = 3
    }
}
