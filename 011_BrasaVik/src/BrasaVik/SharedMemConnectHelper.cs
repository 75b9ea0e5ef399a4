/*
 * Resets the shared block by writing a fresh recipe record whose type is the empty marker, then
 * returns that record. Whatever the caller passes in is discarded.
 */
namespace BrasaVik
{
	public static class SharedMemConnectHelper
	{
		public static ZaldeVan.SharedMemInterop.CInterOpDataRezept Cleanup(ZaldeVan.SharedMemInterop.CInterOpDataRezept iData, ZaldeVan.CSharedMem<ZaldeVan.SharedMemInterop.CInterOpDataRezept> sharedMem)
		{
			iData = new ZaldeVan.SharedMemInterop.CInterOpDataRezept();
			iData.m_nType = ZaldeVan.SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTPOSABFRAGE_EMPTY;
			sharedMem.Write(iData);
			return iData;
		}
	}
}
