/*
 * Entity for one endpoint of a pairing, holding the endpoint and access tokens that CheckLogin
 * matches together.
 */
using System.ComponentModel.DataAnnotations;

namespace CYBERO.ComCloud.EF.Data.Entities
{
	public class ComsPairingDetail
	{
		public int Id { get; set; }
		public int ComsPairingID { get; set; }
		public ComsPairing Pairing { get; set; }
		public string EndpointToken { get; set; } = "";
		public string AccessToken { get; set; } = "";
	}
}
