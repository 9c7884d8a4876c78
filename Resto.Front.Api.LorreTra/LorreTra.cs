using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.LorreTra.Properties;
using System;
using System.Collections.Generic;
using System.IO;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// The plug-in the host constructs: registers the payment processor and holds the state the
	/// processor shares.
	/// </summary>
	public class LorreTra : IFrontPlugin
	{
		public static OfflineStorage<SbpData> Storage { get; private set; }
		public static CashLinksStorage CashLinksStorage { get; private set; }
		/// <summary>
		/// The cash link chosen in CollectData for Pay
		/// </summary>
		public static string CashLinkNumber { get; set; }
		public static bool use_fz54 { get; set; }
		public static IScreen CurrentScreen { get; private set; }

		private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

		public LorreTra()
		{
			var folder = Path.GetDirectoryName(typeof(LorreTra).Assembly.Location);
			Storage = new OfflineStorage<SbpData>(Path.Combine(folder, "sbp_storage.json"));
			CashLinksStorage = new CashLinksStorage(Path.Combine(folder, "cash_links.json"));
			use_fz54 = Settings.Default.use_fz54;
			_subscriptions.Add(PluginContext.Notifications.ScreenChanged.Subscribe(screen => CurrentScreen = screen));
			_subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(new TaltatoPaymentProcessor()));
		}

		public void Dispose()
		{
			_subscriptions.ForEach(a => a.Dispose());
		}
	}
}
