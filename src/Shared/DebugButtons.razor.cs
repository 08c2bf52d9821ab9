/*
 * Debug actions on the shared controller: toggling between a fixed-key login and logout, and
 * adding an entry whose balance grows by a random amount.
 */
using Elnebex.Lib.Objects.Records;
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public partial class DebugButtons : ElnebexComponent
{
	private void OnToggle()
	{
		if (Controller.State.Persistent.ApiKey == null)
		{
			Controller.LoginWithKey("1234567890");
		}
		else
		{
			Controller.Logout();
		}
		Controller.StateChanged();
	}

	private void OnIncreaseBalance()
	{
		// Next(1000) gives 0 to 999, so a draw of 537 becomes 5.37.
		decimal change = ((decimal)Random.Shared.Next(1000)) / 100;
		decimal balance = Controller.State.LastEntry?.Balance ?? 0;
		long index = Controller.State.LastEntry?.Index ?? -1;
		Controller.TryUpdateEntry(new ElnebexEntry
		{
			Index = index + 1,
			Balance = balance + change,
		});
	}
}
