/*
 * Entity Framework based client that turns a call descriptor's data string into a typed request
 * and checks a caller's access against the pairing and settings tables. Callers pass in the
 * database context for each check; the class only keeps the logging and scope factory for
 * subclasses. CheckLogin starts from an access-denied result and upgrades it only when a token
 * matches.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using CYBERO.ComCloud.Models;
using CYBERO.ComCloud.EF.Data;
using CYBERO.ComCloud.EF.Data.Entities;
using CYBERO.ComCloud.EF.Data.Configuration;
using CYBERO.ComCloud.EF.Models;
using CYBERO.Utils;
using CYBERO.ComCloud;

namespace CYBERO.ComCloud.EF
{
	public class EfComCloudClient : BaseComCloudClient
	{
		protected ILogging Logging;
		protected readonly IServiceScopeFactory ScopeFactory;

		public EfComCloudClient(ComCloudClientSettings settings, ILogging logging, IServiceScopeFactory scopeFactory) : base(settings)
		{
			Logging = logging;
			ScopeFactory = scopeFactory;
		}

		#region Common methods

		/// <summary>
		/// Returns null both when deserialization throws, after logging the message as an error,
		/// and when the JSON is the literal null; the raw data string is logged first at verbose
		/// level.
		/// </summary>
		public T? ParseRequest<T>(FunctionCallDescriptor aDescriptor) where T : class
		{
			T? result = null;
			Logging?.WriteLog("Verbose", "EFComCloudClient.ParseRequest", aDescriptor.GetDataString(), LogLevels.Verbose1);
			try
			{
				result = JsonSerializer.Deserialize<T>(aDescriptor.GetDataString());
			}
			catch (Exception e)
			{
				Logging?.WriteLog("Error", "EFComCloudClient.ParseRequest", e.Message, LogLevels.ERROR);
			}
			return result;
		}

		public async Task<ComsLoginResult> CheckLogin(BaseComCloudDbContext aDbContext, FunctionCallDescriptor aDescriptor, Access aAccess)
        {
			// Every early return hands back this access-denied result, including the one for a
			// null access.
			ComsLoginResult result = new ComsLoginResult { Code = CrossPacket.frAccessDenied };
            if (aAccess == null)
            {
				return result;
            }
			// A non-empty access_token takes precedence; local_access_token is only looked at when
			// access_token is empty.
			if (aAccess.access_token != "")
			{
				// The token must match together with the descriptor's source endpoint, so the same
				// token sent from another endpoint is denied.
				ComsPairingDetail? detail = await aDbContext.PairingDetail.AsNoTracking().Where(e => e.AccessToken == aAccess.access_token && e.EndpointToken == aDescriptor.Source).FirstOrDefaultAsync();
				if (detail == null)
				{
					return result;
				}
				ComsPairing? pairing = await aDbContext.Pairing.AsNoTracking().Where(e => e.Id == detail.ComsPairingID).FirstOrDefaultAsync();
				if (pairing == null)
				{
					return result;
				}
				result.Code = CrossPacket.frOK;
				result.FahrerID = pairing.FahrerID;
				result.HasLenkprotokoll = pairing.FlLenkprotokoll != 0;
				result.HasFahrerakte = pairing.FlFahrerakte != 0;
				result.HasZeiterfassung = pairing.FlZeiterfassung != 0;
            }
			else if (aAccess.local_access_token != "")
            {
				ComsSettings? settings = await aDbContext.Settings.AsNoTracking().Where(e => e.Id == 1).FirstOrDefaultAsync();
				if (settings == null)
                {
					return result;
                }
                // The comparison ignores case; a local login gets all three features but no
                // FahrerID.
                if (settings.LocalAccessToken.ToUpper() == aAccess.local_access_token.ToUpper())
                {
					result.Code = CrossPacket.frOK;
					result.LocalLogin = true;
					result.HasLenkprotokoll = true;
					result.HasFahrerakte = true;
					result.HasZeiterfassung = true;
				}
			}
			return result;
        }

        #endregion
    }
}
