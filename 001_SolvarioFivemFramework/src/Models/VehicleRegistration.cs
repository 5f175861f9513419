using System;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// A value type, so copies taken from Registrations are independent and editing one leaves the
    /// stored entry unchanged.
    /// </summary>
    public struct VehicleRegistration
    {
        public int VehicleRegistrationId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }

        public DateTime RegisteredAt { get; set; }
        public DateTime ExpiresAt { get; set; }

        public int VehicleId { get; set; }
        public int CharacterId { get; set; }
    }
}
