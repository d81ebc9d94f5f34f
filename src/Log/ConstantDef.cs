namespace BelneLia.SLM.SLMCommute.Log
{
	/// <summary>
	/// The message and category texts of the trace log.
	/// </summary>
	public static class ConstantDef
	{
		public const string ENTER = "ENTER";
		public const string EXIT = "EXIT";
		public const string VERBOSE = "VERBOSE";
		public const string INFO = "INFO";
		public const string ERRORSTR = "ERROR";
	}
}
