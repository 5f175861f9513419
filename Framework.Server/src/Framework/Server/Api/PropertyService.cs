/*
 * Reads property records, address lists and ownerships from the API, and creates and deletes
 * ownerships. Each method sends one request through ApiClient.PerformAsync and parses the reply
 * with Json.Parse. Every exception is caught and turned into null, or into false for the delete.
 * The methods share no state, so any of them may be called on its own.
 */
using Solvario.Fivem.Common.Server.Models;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;
using CitizenFX.Core;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Server.Api
{
    public static class PropertyService
    {
        /// <summary>
        /// Returns a List rather than an ICollection, unlike the other list readers here, so
        /// callers can index into it directly.
        /// </summary>
        public static async Task<List<CharacterProperty>> GetOwnershipsByAddress(int addressId)
        {
            try
            {
                string text = await ApiClient.PerformAsync($"property/ownerships/byAddress/{addressId}", "GET");
                return Json.Parse<List<CharacterProperty>>(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes no arguments and returns the whole set the endpoint replies with, unfiltered.
        /// </summary>
        public static async Task<ICollection<Property>> GetProperties()
        {
            try
            {
                string text = await ApiClient.PerformAsync("property/getProperties", "GET");
                return Json.Parse<ICollection<Property>>(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as GetProperties, but against the address list endpoint.
        /// </summary>
        public static async Task<ICollection<PropertyAddress>> GetPropertyAddresses()
        {
            try
            {
                string text = await ApiClient.PerformAsync("property/getAddresses", "GET");
                return Json.Parse<ICollection<PropertyAddress>>(text);
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ICollection<CharacterProperty>> GetCharacterProperties(int characterId)
        {
            try
            {
                string text = await ApiClient.PerformAsync($"property/ownerships/ownedBy/{characterId}", "GET");
                return Json.Parse<ICollection<CharacterProperty>>(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The ownership id goes into the path, and the reply is parsed as a single record.
        /// </summary>
        public static async Task<CharacterProperty> GetPropertyOwnershipById(int ownershipId)
        {
            try
            {
                string text = await ApiClient.PerformAsync($"property/ownerships/{ownershipId}", "GET");
                return Json.Parse<CharacterProperty>(text);
            }
            catch
            {
                return null;
            }
        }

        public static async Task<CharacterProperty> CreatePropertyOwnership(string json)
        {
            try
            {
                string text = await ApiClient.PerformAsync("property/ownership", "POST", json);
                // A blank reply becomes null here without reaching Json.Parse, which only this
                // creator and none of the readers checks for.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return Json.Parse<CharacterProperty>(text);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True once the API has deleted the ownership; a missing ownership id and a network
        /// failure both give false.
        /// </summary>
        public static async Task<bool> DeletePropertyOwnership(int ownershipId)
        {
            try
            {
                // Success is judged only by the reply being non-null; its content is not read, so
                // an empty reply still yields true.
                return await ApiClient.PerformAsync($"property/ownership/{ownershipId}", "DELETE") != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
