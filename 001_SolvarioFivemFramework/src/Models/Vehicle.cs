using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// The id fields on this class and on VehicleRegistration must line up with the JSON the server
    /// returns, since Main builds vehicles from that response.
    /// </summary>
    public class Vehicle
    {
        public int VehicleId { get; set; }
        public string LicensePlate { get; set; }
        public string ModelName { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// Null means not stolen; the portal sets this to the UTC time when a vehicle is saved as
        /// stolen.
        /// </summary>
        public DateTime? StolenAt { get; set; }

        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Null means the vehicle is still active.
        /// </summary>
        public DateTime? DeletedAt { get; set; }

        public int CharacterId { get; set; }
        public Character Character { get; set; }

        public ICollection<VehicleRegistration> Registrations { get; set; }
    }
}
