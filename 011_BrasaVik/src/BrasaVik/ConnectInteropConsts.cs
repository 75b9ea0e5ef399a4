/*
 * Declares the two magistral type values, 0 and 1, in a nested enum.
 */
namespace BrasaVik
{
	public class ConnectInteropConsts
	{
		public enum MagistralTypEnum
		{
			NichtMagistral = 0,
			Magistral = 1
		}
	}
}
