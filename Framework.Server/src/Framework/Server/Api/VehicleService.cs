/*
 * Reads, registers, updates and deletes vehicle records through ApiClient.PerformAsync, and parses
 * non-blank replies into Vehicle with Json.Parse. A blank reply or any exception gives null. The
 * delete ignores its reply and swallows errors.
 */
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Framework.Models;
using System;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Server.Api
{
    public static class VehicleService
    {
        public static async Task<Vehicle> GetVehicleByPlateAsync(string licensePlate)
        {
            try
            {
                // The plate is escaped, so spaces or slashes in it stay one segment of the path.
                string text = await ApiClient.PerformAsync("vehicle/getByPlate/" + Uri.EscapeDataString(licensePlate), "GET");
                if (!string.IsNullOrWhiteSpace(text))
                {
                    Vehicle vehicle = Json.Parse<Vehicle>(text);
                    // A non-blank reply that parses to null yields an empty Vehicle instead, so
                    // null from this method means only a blank reply or a failure.
                    return vehicle ?? new Vehicle();
                }
            }
            catch
            {
            }
            return null;
        }

        public static async Task<Vehicle> RegisterVehicleAsync(string json)
        {
            try
            {
                // The json string is sent as the POST body, and the reply is parsed as the stored
                // vehicle.
                string text = await ApiClient.PerformAsync("vehicle/register", "POST", json);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return Json.Parse<Vehicle>(text);
                }
            }
            catch
            {
            }
            return null;
        }

        public static async Task<Vehicle> UpdateVehicleAsync(int vehicleId, string json)
        {
            try
            {
                // The vehicle id goes into the path and the json text into the PUT body.
                string text = await ApiClient.PerformAsync($"vehicle/update/{vehicleId}", "PUT", json);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return Json.Parse<Vehicle>(text);
                }
            }
            catch
            {
            }
            return null;
        }

        public static async Task DeleteVehicleAsync(int vehicleId)
        {
            try
            {
                // As with the other deletes, the caller cannot tell whether the record was
                // removed.
                await ApiClient.PerformAsync($"vehicle/delete/{vehicleId}", "DELETE");
            }
            catch
            {
            }
        }
    }
}
