using CitizenFX.Core;

namespace Solvario.Fivem.Framework.Common
{
    public class BankLocation
    {
        public string BankType { get; set; }

        public Vector3 BankPosition { get; set; }
    }
}
