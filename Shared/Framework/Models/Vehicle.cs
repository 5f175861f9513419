using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// A vehicle owned by a character, with a registration history.
    /// </summary>
    public class Vehicle
    {
        public int VehicleId { get; set; }

        // Obvious vehicle details
        public string LicensePlate { get; set; }
        public string ModelName { get; set; }
        public string Color { get; set; }

        // When, if, this vehicle is reported stolen.
        public DateTime? StolenAt { get; set; }

        // Meta data for the vehicle record itself.
        public DateTime CreatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }

        // Foreign Keys
        public int CharacterId {  get; set; }

        // EF Navigational keys
        public Character Character { get; set;}
        /// <summary>
        /// Each registration also records its own CharacterId, which can differ from the owner.
        /// </summary>
        public ICollection<Models.VehicleRegistration> Registrations { get; set; }  
    }

    /// <summary>
    /// A value type, so the Registrations collection holds copies.
    /// </summary>
    public struct VehicleRegistration
    {
        public int VehicleRegistrationId {  get; set; }    

        public DateTime CreatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }
        public DateTime RegisteredAt { get; set; }

        public DateTime ExpiresAt { get; set; }

        // Foreign Keys
        public int VehicleId { get; set; }
        public int CharacterId { get; set;}
    }
}
