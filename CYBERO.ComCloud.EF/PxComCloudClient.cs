using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using CYBERO.ComCloud;
using CYBERO.ComCloud.Models;
using CYBERO.ComCloud.EF.Data;
using CYBERO.ComCloud.EF.Data.Entities;
using CYBERO.ComCloud.EF.Data.Configuration;
using CYBERO.ComCloud.EF.Models;
using CYBERO.Utils;

namespace CYBERO.ComCloud.EF
{
	/// <summary>
	/// Sends notifications to every paired app endpoint of a driver, except one excluded endpoint.
	/// </summary>
	public class PxComCloudClient : EfComCloudClient
	{
		public PxComCloudClient(ComCloudClientSettings settings, ILogging logging, IServiceScopeFactory scopeFactory) : base(settings, logging, scopeFactory)
		{
		}

		/// <summary>
		/// Sends a fahrer app notification but with fire&amp;forget
		/// </summary>
		/// <param name="aFahrerID">The driver ID</param>
		/// <param name="aExcludedEndpoint">Don't send this message to this endpoint</param>
		/// <param name="aFuName">Target function name</param>
		/// <param name="aData">Notification message</param>
		public async Task SendFahrerAppNotificationA(BaseComCloudDbContext aDbContext, int aFahrerID, string aExcludedEndpoint, string aFuName, string aData)
		{
			// Read-only query that loads Details eagerly; the loop needs them, and nothing here
			// writes back to the context.
			List<ComsPairing> pairings = await aDbContext.Pairing.AsNoTracking().Where(e => e.FahrerID == aFahrerID).Include(e => e.Details).ToListAsync();
			foreach (ComsPairing pairing in pairings)
			{
				foreach (ComsPairingDetail detail in pairing.Details)
				{
					// Exclusion is by exact, case-sensitive string match on the endpoint token.
					if (detail.EndpointToken != aExcludedEndpoint)
					{
						// Each call is awaited before the next, so endpoints are called in order
						// and an exception stops the remaining calls.
						await _connection.CallOnEndpointA(detail.EndpointToken, aFuName, aData);
					}
				}
			}
		}

		/// <summary>
		/// Sends a fahrer app notification
		/// </summary>
		/// <param name="aFahrerID">The driver ID</param>
		/// <param name="aExcludedEndpoint">Don't send this message to this endpoint</param>
		/// <param name="aFuName">Target function name</param>
		/// <param name="aData">Notification message</param>
		public async Task SendFahrerAppNotification(BaseComCloudDbContext aDbContext, int aFahrerID, string aExcludedEndpoint, string aFuName, string aData)
		{
			List<ComsPairing> pairings = await aDbContext.Pairing.AsNoTracking().Where(e => e.FahrerID == aFahrerID).Include(e => e.Details).ToListAsync();
			foreach (ComsPairing pairing in pairings)
			{
				foreach (ComsPairingDetail detail in pairing.Details)
				{
					if (detail.EndpointToken != aExcludedEndpoint)
					{
						// Same loop as the A variant, but it calls CallOnEndpoint; calls still run
						// one after another.
						await _connection.CallOnEndpoint(detail.EndpointToken, aFuName, aData);
					}
				}
			}
		}
	}
}
