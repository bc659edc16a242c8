namespace CYBERO.Utils
{
	public class ParseFunctionEntry
	{
		// Funktion die aufgerufen wird
		public ParseFunction Fu;
		/// <summary>
		/// Starts as an empty string, so it is non-null until reassigned.
		/// </summary>
		public string Name = "";
	}
}
