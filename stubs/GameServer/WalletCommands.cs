// Stand-in of the game's servers: payments and premium. A Google purchase
// arrives as the store's product id (serviceID) and purchase token only, so the check is the token's
// form as the stand-in store issues it (two random GUIDs, 64 hex digits) and a product the catalog's
// "packs" table sells; each token is credited once. Both refusals are "purchaseCancelled", the one
// code on which Wallet stops re-sending.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		/// <summary>A purchase token of the stand-in store: Guid.NewGuid().ToString("N") twice (version 4, RFC variant).</summary>
		private static readonly Regex PurchaseToken = new Regex("^([0-9a-f]{12}4[0-9a-f]{3}[89ab][0-9a-f]{15}){2}$");

		private void AddWalletHandlers()
		{
			mHandlers["common/payment/google.notify"] = GoogleNotify;
			mHandlers["premium.buy"] = PremiumBuy;
		}

		/// <summary>Credits the pack of serviceID once per token; pushes bank.convertNetwork with the amounts and a fresh user.info.</summary>
		private string GoogleNotify(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			string token = Str(args, "token");
			JsonObject pack = mCatalog["packs"][Str(args, "serviceID") ?? string.Empty] as JsonObject;
			// Wallet matches the answer to its purchase by the token.
			reply["token"] = token;
			if (token == null || pack == null || !PurchaseToken.IsMatch(token) || mAccounts.Any(a => a.Payments.Contains(token)))
			{
				return "purchaseCancelled";
			}
			int amountRU = Int(pack, "moneyRU") ?? 0;
			int amountEU = Int(pack, "moneyEU") ?? 0;
			account.Payments.Add(token);
			account.MoneyRU += amountRU;
			account.MoneyEU += amountEU;
			account.HasPayed = true;
			Push(connection, new JsonObject { ["type"] = "bank.convertNetwork", ["errorCode"] = "ok", ["moneyRU"] = amountRU, ["moneyEU"] = amountEU });
			JsonObject info = new JsonObject { ["type"] = "user.info", ["errorCode"] = "ok" };
			UserInfo(connection, new JsonObject(), info);
			Push(connection, info);
			return "ok";
		}

		/// <summary>Whole seconds of premium left, 0 when none.</summary>
		private static int PremiumLeft(Account account)
		{
			return account.PremiumUntil > DateTime.UtcNow ? (int)(account.PremiumUntil.Value - DateTime.UtcNow).TotalSeconds : 0;
		}

		/// <summary>Premium for the catalog's days at its EUR price (a running "premium.price" sale's price instead), added to any left.</summary>
		private string PremiumBuy(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject premium = mCatalog["premium"].AsObject();
			JsonObject sale = Sale("premium.price");
			if (!Pay(account, 0, Int(sale ?? premium, sale != null ? "price" : "priceEU") ?? 0))
			{
				return "notEnoughMoney";
			}
			DateTime from = account.PremiumUntil > DateTime.UtcNow ? account.PremiumUntil.Value : DateTime.UtcNow;
			account.PremiumUntil = from.AddDays((int)premium["days"]);
			reply["premiumLeft"] = PremiumLeft(account);
			reply["isPremium"] = true;
			reply["moneyRU"] = account.MoneyRU;
			reply["moneyEU"] = account.MoneyEU;
			return "ok";
		}
	}
}
