/*
 * Gathers per-player state reported by clients, records players who leave, and pushes both to a
 * remote Socket.IO service on a timer. The constructor starts Connect, which reads convars for the
 * API key and target host, builds a reconnecting socket, and attaches logging and an unauthorized
 * handler. UpdatePlayer and OnPlayerDropped fill _players and _droppedPlayers, and MainTick sends
 * them while the socket is connected, then removes the dropped entries it sent. The _stopTrying
 * flag, set on an unauthorized reply, silences later connect, disconnect and error logs.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Livemap.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solvario.Fivem.Common.Models;
using SocketIOClient;

namespace Solvario.Fivem.Livemap.Server
{
    public class Main : ServerCommonScript
    {
        internal SocketIO _socket;
        internal int _lastHours;
        internal int _lastMinutes;
        internal bool _stopTrying;
        internal bool _tickInitialized;
        internal string _lastWeather = "CLEAR";
        internal readonly List<DroppedPlayerInfo> _droppedPlayers = new List<DroppedPlayerInfo>();
        internal readonly Dictionary<string, PlayerData> _players = new Dictionary<string, PlayerData>();

        public Main()
        {
            Connect();
        }

        [Tick]
        internal async Task MainTick()
        {
            // The first run sends nothing; it waits until the next minute begins and is at least
            // 10 seconds old, so updates start aligned. Example: at 14:37:50 the target is minute
            // 38, so it waits until 14:38:10.
            if (!_tickInitialized)
            {
                var minute = DateTime.Now.Minute + 1;
                // Minute 59 wraps to 0, so a start at xx:59 waits for the next hour's first
                // minute.
                if (minute > 59) minute = 0;
                while (DateTime.Now.Minute != minute || DateTime.Now.Second < 10) await Delay(1000);

                _tickInitialized = true;
                return;
            }

            if (_socket != null && _socket.Connected)
            {
                await _socket.EmitAsync("update", new Dictionary<string, dynamic>
                {
                    ["weather"] = _lastWeather,
                    ["hours"] = _lastHours,
                    ["minutes"] = _lastMinutes,
                    ["players"] = _players.Values
                });

                if (_droppedPlayers.Count > 0)
                {
                    // A snapshot is sent and only that many entries are removed from the front, so
                    // drops added during the await stay queued for the next send.
                    var sent = _droppedPlayers.ToArray();
                    await _socket.EmitAsync("drop players", new Dictionary<string, dynamic>
                    {
                        ["players"] = sent
                    });
                    _droppedPlayers.RemoveRange(0, sent.Length);
                }

                // About 2.4 seconds between updates while connected, and twice that while not.
                await Delay(2400);
            }
            else
            {
                await Delay(4800);
            }
        }

        [EventHandler("onResourceStop")]
        internal void OnResourceStop(string name)
        {
            if (name == API.GetCurrentResourceName() && _socket != null)
                try
                {
                    // Disposal is chained to the disconnect task, so the socket is disposed only
                    // after the disconnect finishes.
                    _socket.DisconnectAsync().ContinueWith(t => _socket.Dispose());
                }
                catch (Exception e)
                {
                    Debug.WriteLine("LIVEMAP: Failed to disconnect: " + e);
                }
        }

        [EventHandler("PD:Server:Livemap:PlayerUpdate")]
        internal void UpdatePlayer([FromSource] Player source, string json)
        {
            var state = Json.Parse<PlayerData>(json);

            if (state == null)
            {
                Debug.WriteLine("Provided JSON could not be cast to type PlayerData");
                Debug.WriteLine(json ?? "");
                return;
            }

            // Keyed by the player's handle, so each report replaces the previous one for that
            // player.
            _players[source.Handle] = state;
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player)
        {
            PlayerData data = null;
            if (_players.ContainsKey(player.Handle))
            {
                data = _players[player.Handle];
                _players.Remove(player.Handle);
            }

            // A player who never reported state is sent with userId 0.
            var info = new DroppedPlayerInfo
            {
                userId = data == null ? 0L : data.userId,
                steamId = player.GetSteamId(false),
                discordId = player.GetDiscordId(false)
            };

            _droppedPlayers.Add(info);
        }

        internal async void Connect()
        {
            var apiKey = API.GetConvar("melnorocad_api_key", "");

            // With no key no socket is created, so MainTick always takes its disconnected branch.
            if (apiKey.Length == 0)
            {
                Debug.WriteLine("Cannot initiate connection, missing API key");
                return;
            }

            var isLocal = API.GetConvar("api_local", "false").ToLower() == "true";
            var isBeta = API.GetConvar("api_beta", "false").ToLower() == "true";
            var isStaging = API.GetConvar("api_staging", "false").ToLower() == "true";
            // Local wins over beta, and beta over staging; with none set the live host is used.
            var host = isLocal
                ? "localhost:5000"
                : isBeta
                    ? "beta.mapservice.example:19624"
                    : isStaging
                        ? "staging.mapservice.example:11652"
                        : "live.mapservice.example:26366";
            var serviceName = API.GetConvar("melnorocad_service_name", "");
            // Only the local host uses plain ws; the others use wss.
            var connectingTo = $"{(isLocal ? "ws" : "wss")}://{host}/livemap";
            _socket = new SocketIO(connectingTo, new SocketIOOptions
            {
                EIO = 4,
                Path = "/socket/",
                Query = new Dictionary<string, string>
                {
                    {"apiKey", apiKey},
                    {"serviceName", serviceName}
                },
                Reconnection = true,
                ReconnectionDelay = 2000
            });
            _socket.OnConnected += (sender, e) =>
            {
                if (_stopTrying) return;
                Debug.WriteLine("LIVEMAP: Connected!");
            };
            _socket.OnDisconnected += (sender, e) =>
            {
                if (_stopTrying) return;
                Debug.WriteLine("LIVEMAP: Disconnected: " + e);
            };
            _socket.OnError += (sender, e) =>
            {
                if (_stopTrying) return;
                Debug.WriteLine("LIVEMAP: Error: " + e);
            };
            _socket.On("unauthorized", async (res) =>
            {
                Debug.WriteLine("LIVEMAP: Unauthorized: " + res?.ToString());
                // The message is logged before the check, so a repeat reply is still logged; the
                // handler is then removed and the socket disconnected once.
                if (_stopTrying) return;
                _stopTrying = true;
                try
                {
                    _socket.Off("unauthorized");
                    await _socket.DisconnectAsync();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("LIVEMAP: Failed to connect. An exception was thrown and caught.");
                    Debug.WriteLine(ex.ToString());
                }
            });
            try
            {
                // Connect is async void, so the constructor does not wait for this, and a failure
                // is only logged.
                await _socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("LIVEMAP: Failed to connect. An exception was thrown and caught.");
                Debug.WriteLine(ex.ToString());
            }
        }
    }
}
