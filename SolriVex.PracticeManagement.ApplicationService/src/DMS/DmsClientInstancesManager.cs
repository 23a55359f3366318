/*
 * Keeps one DmsClient per server mnemonic in a process-wide concurrent dictionary and builds a
 * client from FoliosStorageManager settings when one is missing. The folio, file-association and
 * in-document-search lookups each turn a settings record into a mnemonic and then call GetClient,
 * so they all share the same cache. On the first cache miss, a database debug option is applied to
 * HTTP response disposal.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.DMS
{
	public static class DmsClientInstancesManager
	{
		public static List<DmsClient> GetClientsForInDocumentSearching()
		{
			var foliosStorgaeManager = new FoliosStorageManager();

			var dmsServiceSettingsList = foliosStorgaeManager.DmsGetClientsForInDocumentSearching();

			var dmsServiceClientList = new List<DmsClient>();

			foreach (var configData in dmsServiceSettingsList)
			{
				// Mnemonics with no settings give null and are skipped, so the list can be shorter
				// than the settings list.
				var client = GetClient(configData.Mnemonic);

				if (client != null)
				{
					dmsServiceClientList.Add(client);
				}
			}

			return dmsServiceClientList;
		}

		/// <summary>
		/// Returns the cached client for the mnemonic, or builds a new one from current
		/// settings.
		/// </summary>
		public static DmsClient GetClient(string serverMnemonic)
		{
			DmsClient dmsClient;

			// A cached client is returned as is; only RegisterClient can replace it.
			if (_clientInstances.TryGetValue(serverMnemonic, out dmsClient))
			{
				return dmsClient;
			}

			var foliosStorgaeManager = new FoliosStorageManager();

			var dmsServiceSettings = foliosStorgaeManager.DmsGetClientByMnemonic(serverMnemonic);

			// Called before the null check, so an unknown mnemonic also triggers the one-time
			// setup.
			ConfigureHttpResponseDisposal();

			if (dmsServiceSettings != null)
			{
				dmsClient = new DmsClient(dmsServiceSettings.ServiceUrl, dmsServiceSettings.Mnemonic);

				// Concurrent misses may each build a client; the last one registered stays cached.
				RegisterClient(serverMnemonic, dmsClient);
			}

			// Null when no settings exist; nothing is cached, so the next call queries storage
			// again.
			return dmsClient;
		}

		private static readonly object _httpResponseDisposalLock = new object();
		private static bool _httpResponseDisposalInitialised;
		private static readonly ConcurrentDictionary<string, DmsClient> _clientInstances = new ConcurrentDictionary<string, DmsClient>();

		private static void ConfigureHttpResponseDisposal()
		{
			lock (_httpResponseDisposalLock)
			{
				if (_httpResponseDisposalInitialised)
				{
					return;
				}

				// Set before reading the options, so later callers return at once.
				_httpResponseDisposalInitialised = true;

				var debugOptions = ExtensibleParameter.FromDatabase<DebugOptions>("dummyUser");

				// Without an override, ContinueWithDisposeEnabled keeps its current value.
				if (debugOptions.DmsHttpResponseDisposeOverride.HasValue)
				{
					HttpResponseTaskExtensions.ContinueWithDisposeEnabled = debugOptions.DmsHttpResponseDisposeOverride.Value;
				}
			}
		}
		public static DmsClient GetClientForFolio(int folioId)
		{
			var foliosStorgaeManager = new FoliosStorageManager();
			var dmsServiceSettings = foliosStorgaeManager.DmsGetClientForFolio(folioId, DmsClient.Globals.DefaultServer);

			if (dmsServiceSettings != null)
			{
				return GetClient(dmsServiceSettings.Mnemonic);
			}

			return null;
		}

		public static DmsClient GetClientForFileAssociation(string fileInd, int fileNo)
		{
			var foliosStorgaeManager = new FoliosStorageManager();
			var dmsServiceSettings = foliosStorgaeManager.DmsGetClientByFileAssociation(fileInd, fileNo, DmsClient.Globals.DefaultServer);

			if (dmsServiceSettings != null)
			{
				return GetClient(dmsServiceSettings.Mnemonic);
			}

			return null;
		}

		public static void RegisterClient(string serverMnemonic, DmsClient client)
		{
			// Replaces any existing entry for the mnemonic.
			_clientInstances.AddOrUpdate(serverMnemonic, client, (k, c) => client);
		}
	}
}
