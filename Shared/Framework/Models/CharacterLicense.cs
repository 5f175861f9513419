/*
 * Records one license held by the character given by CharacterId, with issue and expiry times.
 * RevokedAt, SuspendedAt and DeletedAt are nullable, so null means no such time is recorded, and
 * DisplayId is a string kept apart from the numeric LicenseId.
 */
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.Framework.Models
{
    public class CharacterLicense
    {
        public int LicenseId { get; set; }

        public string LicenseType { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime ExpiresAt { get; set; }

        public DateTime? RevokedAt { get; set; }

        public DateTime? SuspendedAt { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }  

        public int CharacterId { get; set; }

        public string DisplayId { get; set; }
    }
}
