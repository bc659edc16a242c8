/*
 * Settings row entity; CheckLogin uses the row with Id 1 for local logins.
 */
using System.ComponentModel.DataAnnotations;

namespace CYBERO.ComCloud.EF.Data.Entities
{
	public class ComsSettings
	{
		public int Id { get; set; }
		public string Guid { get; set; } = "";
		public string LocalAccessToken { get; set; } = "";
	}
}
