namespace CYBERO.Utils
{
	/// <summary>
	/// Der Parser kann durch die registrierten ParseFunctionen beliebig erweitert werden
	/// </summary>
	public class ParseFunctionEntry
	{
		public ParseFunction Fu;
		/// <summary>
		/// Defaults to an empty string, so it is never null initially.
		/// </summary>
		public string Name = "";
	}
}
