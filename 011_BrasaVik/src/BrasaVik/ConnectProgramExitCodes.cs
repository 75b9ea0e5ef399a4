namespace BrasaVik
{
	public static class ConnectProgramExitCodes
	{
		/// <summary>
		/// Values 50–53 report the DRAMEVAN check and 60–62 the AIT_1 check; callers compare raw exit
		/// codes, so values must stay fixed.
		/// </summary>
		public const int EXITCODE_OK = 0;
		public const int EXITCODE_DRAMEVAN_FOUND = 50;
		public const int EXITCODE_DRAMEVAN_NOTFOUND = 51;
		public const int EXITCODE_DRAMEVAN_FOUND_ERROR = 52;
		public const int EXITCODE_UNKNOWN_TYP = 53;

		public const int EXITCODE_AIT_1_FOUND = 60;
		public const int EXITCODE_AIT_1_NOTFOUND = 61;
		public const int EXITCODE_AIT_1_FOUND_ERROR = 62;
	}
}
