namespace Solvario.Fivem.Common.Server.Models
{
    public enum EntityType // https://runtime.fivem.net/doc/reference/server-api/natives.html#_0x8DEB3D41160630B5
    {
        Unknown = 0,
        Ped = 1,
        Vehicle = 2,
        Prop = 3
    }
}
