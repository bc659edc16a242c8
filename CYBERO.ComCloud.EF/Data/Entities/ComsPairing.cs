/*
 * Entity for one pairing row: app type, pairing token, a FahrerID, three integer flags that
 * CheckLogin treats as true when non-zero, and its detail rows.
 */
using System.ComponentModel.DataAnnotations;

namespace CYBERO.ComCloud.EF.Data.Entities
{
	public class ComsPairing
	{
		public int Id { get; set; }
		public int MobileAppType { get; set; }
		public string PairingToken { get; set; } = "";
		public int FahrerID { get; set; }
		public int FlLenkprotokoll { get; set; }
		public int FlFahrerakte { get; set; }
		public int FlZeiterfassung { get; set; }
		public ICollection<ComsPairingDetail> Details { get; set; } = new List<ComsPairingDetail>();
	}
}
