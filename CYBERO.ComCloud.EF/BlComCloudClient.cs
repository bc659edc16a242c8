/*
 * Concrete client that passes its settings, logging and scope factory unchanged to the EF-backed
 * base client and adds nothing else.
 */
using Microsoft.Extensions.DependencyInjection;
using CYBERO.ComCloud;
using CYBERO.ComCloud.EF;
using CYBERO.Utils;

namespace CYBERO.ComCloud.EF
{
	public class BlComCloudClient : EfComCloudClient
	{
		public BlComCloudClient(ComCloudClientSettings settings, ILogging logging, IServiceScopeFactory scopeFactory) : base(settings, logging, scopeFactory)
		{
		}
	}
}
