/*
 * Holds two user-name and password pairs as public static, reassignable strings that the whole
 * process shares.
 */
namespace BrasaVik
{
	public static class ConnectInteropNames
	{
		public static string PrimaryPassword = "<primary-password>";
		public static string PrimaryUser = "primary_user";
		public static string SecondaryPassword = "<secondary-password>";
		public static string SecondaryUser = "secondary_user";
	}
}
