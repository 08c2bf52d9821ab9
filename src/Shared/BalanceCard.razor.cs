/*
 * Picks a MudBlazor text color class from the balance of the controller state's last entry:
 * success for zero or more, error when negative.
 */
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public partial class BalanceCard : ElnebexComponent
{
	private const string BalancePositive = "mud-success-text";
	private const string BalanceNegative = "mud-error-text";

	public decimal FundAmount { get; set; } = 10m;

	private string GetBalanceColorClass()
	{
		decimal? balance = Controller.State.LastEntry?.Balance;
		if (balance == null)
		{
			// With no last entry there is no balance, so the result is an empty class rather than
			// either color.
			return string.Empty;
		}
		return balance >= 0.0m ? BalancePositive : BalanceNegative;
	}
}
