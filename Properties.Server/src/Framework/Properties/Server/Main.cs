/*
 * Tracks which players are inside one of their own properties and runs the knock-and-answer flow
 * that lets other players visit them, with all state held in three collections keyed by server id.
 * An owner must first be registered by the enter event, after a framework callback confirms the
 * property belongs to one of that player's characters. A visitor's entry request then finds that
 * registered instance by character id, records a pending knock and alerts the owner. The owner's
 * answer is checked against that knock before the visitor is sent the property to enter. Exit and
 * disconnect events remove the player's entries.
 */
using CitizenFX.Core;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Framework.Properties.Server
{
    public class Main : ServerCommonScript
    {
        // Invited players is a list of client server ids that can access an instance
        internal List<int> _invitedPlayers = new List<int>();

        // Pending knocks is a server id key with a value of the owner server id, so the owner can accept or reject
        internal Dictionary<int, int> _pendingKnocks = new Dictionary<int, int>();

        // Active property instances, key is owner property server id value is the CharacterProperty entry for the active instance
        internal Dictionary<int, CharacterProperty> _activePropertyInstances = new Dictionary<int, CharacterProperty>();

        /// <summary>
        /// Cleans up after a leaving player both as an owner and as a visitor, so no later knock
        /// can reach or come from their server id.
        /// </summary>
        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player plyr, string reason)
        {
            var playerSid = int.Parse(plyr.Handle);
            if (_activePropertyInstances.ContainsKey(playerSid))
            {
                var instanceEntry = _activePropertyInstances[playerSid];
                var instanceNumber = GetPropertyInstanceNumber(instanceEntry.CharacterPropertyId);
                _activePropertyInstances.Remove(playerSid);
            }

            // Make sure they cant be invited into an instance anymore
            if(_pendingKnocks.ContainsKey(playerSid))
            {
                _pendingKnocks.Remove(playerSid);
            }

            // The matches are copied with ToList first because removing keys from the dictionary
            // while the Where query is still enumerating it would throw an
            // InvalidOperationException.
            var visitorsWaitingForResponseFromOwner = _pendingKnocks.Where(x => x.Value == playerSid).Select(x => x.Key).ToList();
            foreach (var visitorId in visitorsWaitingForResponseFromOwner)
            {
                _pendingKnocks.Remove(visitorId);
            }
        }

        [EventHandler("PD:Server:Properties:EnterProperty")]
        internal void OnEnterProperty([FromSource] Player plyr, string charPropertyJson)
        {
            if (String.IsNullOrEmpty(charPropertyJson))
            {
                return;
            }

            // Deserializes the client's property; an empty string or a failed parse ends the
            // request with nothing stored.
            var toEnter = charPropertyJson.Parse<CharacterProperty>();
            if (toEnter == null)
            {
                return;
            }

            var sid = int.Parse(plyr.Handle);
            // Stored only when the framework lists the property as one of the player's own characters'.
            TriggerServerCallback("PD:Server:CB:GetPlayerCharacters", new Action<string>(json =>
            {
                // Stores the property only when a returned character has the same CharacterId and
                // lists a property with the same CharacterPropertyId; if the parsed list or its
                // Properties is null, the comparison with true fails and nothing is stored.
                if (json.Parse<List<Character>>()?.Any(c => c.CharacterId == toEnter.CharacterId && c.Properties?.Any(p => p.CharacterPropertyId == toEnter.CharacterPropertyId) == true) == true)
                {
                    // The indexer overwrites any earlier entry, so each player has at most one
                    // active instance.
                    _activePropertyInstances[sid] = toEnter;
                }
            }), plyr.Handle);
        }

        [EventHandler("PD:Server:Properties:ExitProperty")]
        internal void OnExitProperty([FromSource] Player plyr)
        {
            var sid = int.Parse(plyr.Handle);
            if (_activePropertyInstances.ContainsKey(sid))
            {
                _activePropertyInstances.Remove(sid);
            }
        }

        [EventHandler("PD:Server:Properties:RequestEntry")]
        internal void OnRequestEntry([FromSource] Player visitor, int targetCharacterId)
        {
            var visitorServerId = int.Parse(visitor.Handle);
            // With no match, FirstOrDefault on a dictionary returns a default pair whose Value is
            // null, which the next check relies on.
            var ownerProperty = _activePropertyInstances.FirstOrDefault(kvp => kvp.Value.CharacterId == targetCharacterId);
            if (ownerProperty.Value == null)
            {
                visitor.TriggerEvent("PD:Client:Properties:EntryRequestResult", false,
                    "The owner is not home at the moment, come back later."
                );
                return;
            }
          
            var ownerServerId = ownerProperty.Key; // The dict key is the owner server id
            var owner = Players[ownerServerId];
            if (owner == null)
            {
                visitor.TriggerEvent("PD:Client:Properties:EntryRequestResult", false,
                    "The owner could not be found."
                );
                return;
            }

            // Keyed by visitor, so a visitor who knocks again replaces the earlier owner they were
            // waiting on.
            _pendingKnocks[visitorServerId] = ownerServerId;
            visitor.TriggerEvent("PD:Client:Properties:EntryRequestResult", true,
                    "You knocked at the door! Waiting for a response from the owner..."
            );
            // The owner's client receives the visitor's server id, which it must send back to
            // answer the knock.
            owner.TriggerEvent("PD:Client:Properties:KnockReceived", visitorServerId, visitor.Name);
        }

        [EventHandler("PD:Server:Properties:RespondToKnock")]
        internal void OnRespondToKnock([FromSource] Player owner, int visitorServerId, bool accepted)
        {
            // The person thats issuing the respond should be owner
            // Lets go grab the visitor they're responding too
            var ownerSid = int.Parse(owner.Handle);
            // Only the owner the knock was recorded against can answer it; an answer for an
            // unknown visitor or from another player is ignored without a reply.
            if (!_pendingKnocks.ContainsKey(visitorServerId) || _pendingKnocks[visitorServerId] != ownerSid)
            {
                return;
            }
            
            var visitor = Players[visitorServerId];
            if (visitor == null)
            {
                // The visitor is no longer connected, so their stale knock is dropped.
                _pendingKnocks.Remove(visitorServerId);
                return;
            }

            try
            {

                // The owner may have exited or dropped since the knock was made; returning here
                // leaves the pending knock in place.
                if (!_activePropertyInstances.ContainsKey(ownerSid))
                {
                    visitor.TriggerEvent(
                        "PD:Client:Properties:KnockResponseError",
                        "The building elevator is down for maintenance"
                    );
                    return;
                }

                var toEnter = _activePropertyInstances[ownerSid];
                if (toEnter == null)
                {
                    visitor.TriggerEvent(
                        "PD:Client:Properties:KnockResponseError",
                        "You slipped on the wet stairs and came back down"
                    );
                    return;
                }

                if(toEnter.Character == null)
                {
                    visitor.TriggerEvent(
                       "PD:Client:Properties:KnockResponseError",
                       "The property owner is currently sleeping"
                   );
                    return;
                }
                
                // The owner's first and last names joined by a single space, sent to the visitor
                // with the answer.
                var ownerName = $"{toEnter.Character.FirstName} {toEnter.Character.LastName}";
                if (accepted)
                {
                    visitor.TriggerEvent(
                        "PD:Client:Properties:KnockResponse",
                        true, ownerName
                    );
                    // The visitor's client receives the same serialized property the owner
                    // registered, so both enter the same property.
                    visitor.TriggerEvent("PD:Client:Properties:EnterProperty", toEnter.Stringify());
                    // The Contains check keeps each visitor in the invited list only once.
                    if (!_invitedPlayers.Contains(visitorServerId))
                    {
                        _invitedPlayers.Add(visitorServerId);
                    }

                    owner.TriggerEvent("PD:Client:Properties:VisitorEntered", visitor.Name);
                }
                else
                {
                    visitor.TriggerEvent(
                       "PD:Client:Properties:KnockResponse",
                       false, ownerName
                   );
                }

                // Reached after either answer, so each knock can be answered only once.
                _pendingKnocks.Remove(visitorServerId);
            }
            catch(Exception e)
            {
                // Errors are written to the debug log and not rethrown, so a failing answer ends
                // without a reply to the visitor.
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Offsets the property id from 1000; for example, characterPropertyId 25 gives instance
        /// 1025, and the same property always maps to the same number.
        /// </summary>
        internal int GetPropertyInstanceNumber(int characterPropertyId)
        {
            // Instance 1000 is our safe space, i.e apartments
            // Add the characterPropertyId to the safe space number, as its unique per property instance and consistent
            return 1000 + characterPropertyId;
        }
    }
}
