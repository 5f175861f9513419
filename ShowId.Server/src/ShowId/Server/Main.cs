using System.Linq;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server;

namespace Solvario.Fivem.ShowId.Server
{
	/// <summary>
	/// Server side of show-ID: the commands that ask a client to show its card, and the relay that
	/// passes a shown card on to its recipient.
	/// </summary>
	public class Main : ServerCommonScript
	{
		[Command("showid")]
		internal void OnShowIdCommand([FromSource] Player player, string[] args)
		{
			player.TriggerEvent("PD:Client:ShowId:Display", GetRecipientId(args));
		}

		[Command("showfakeid")]
		internal void OnShowFakeIdCommand([FromSource] Player player, string[] args)
		{
			player.TriggerEvent("PD:Client:ShowId:DisplayFake", GetRecipientId(args));
		}

		[Command("showbadge")]
		internal void OnShowBadgeCommand([FromSource] Player player, string[] args)
		{
			player.TriggerEvent("PD:Client:ShowId:DisplayBadge", GetRecipientId(args));
		}

		[EventHandler("PD:Server:ShowId:Display")]
		internal void OnDisplay([FromSource] Player player, int recipientId, string license, bool isFake)
		{
			Players[recipientId]?.TriggerEvent("PD:Client:ShowId:DisplayId", license, isFake, int.Parse(player.Handle));
		}

		[EventHandler("PD:Server:ShowId:DisplayBadge")]
		internal void OnDisplayBadge([FromSource] Player player, int recipientId, string badge, bool isFake)
		{
			Players[recipientId]?.TriggerEvent("PD:Client:ShowId:ShowBadge", int.Parse(player.Handle), badge);
		}

		/// <summary>
		/// The player id given after the command, or 0 for the nearest player.
		/// </summary>
		internal static int GetRecipientId(string[] args)
		{
			int.TryParse(args.FirstOrDefault(), out int recipientId);
			return recipientId;
		}
	}
}
