/*
 * Imports an update package from a zip file. The whole file is read into memory, and
 * CheckZipFileSignature verifies the MSI and CAB inside it against signed hashes from Hashes.txt.
 * Only on "OK" are the same bytes passed to Aufgaben.VerarbeiteProgZip, followed by cleanup of the
 * old update version. ImportFile returns German status text instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using BLL.XPSOpt;

namespace SuchtmittelnachweisService
{
	public static class ImportUpdate
	{
		/// <summary>
		/// RSA public key in .NET XML form; it is passed to Helper.SetKey before the signature
		/// checks.
		/// </summary>
		private static string sPublic = "<RSAKeyValue><Modulus>tIORIDbi8F0hdt5KNu2+YedLN7MyFWsMuLkwdpBTe5UUsXL0XPSIilaAbvMK5wsLP1XGO3HJMFkwEXRdpEB5cmezkTpYPiwBpp4jdvorf+ZRJfWYyg8hmqMluEaVSSvn4AGOJfwNrtPuwmGWgHiX7f+TNEowy5zy6T9LTHl7A8IkMuzFWpC5mWelFvnYqvM25dLzBbcWvtysNRoXeY9sXsXZO5pY96cEt7Jz/zudspVhknXK5NZMezQoPa7QfdXU+fSm6Ms91KfnNgcuANLXlJQa7e81rKV7CSFBHGcJM4HxwnulExvyNzxLUsZ5GrzydbRlwwiny4Gj0cWPBPvSIw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public static string ImportFile(string sFilename)
		{
			try
			{
				// Strips surrounding double quotes from the path before it is read.
				sFilename = sFilename.Trim('"');
				byte[] fileBytes = File.ReadAllBytes(sFilename);
				using MemoryStream fs = new MemoryStream(fileBytes, writable: false);
				string signatureResult = CheckZipFileSignature(fs);
				fs.Close();
				fs.Dispose();
				if (signatureResult != "OK")
				{
					return signatureResult;
				}
				FileInfo fileInfo = new FileInfo(sFilename);
				ServiceMain.ServiceActionResult serviceActionResult = Aufgaben.VerarbeiteProgZip(fileInfo.CreationTime, fileBytes.Length, fileBytes);
				try
				{
					// Cleanup failures are ignored so they cannot change the import result.
					Aufgaben.CleanupOldUpdateVersion();
				}
				catch
				{
				}
				Logging.TryWriteMessage("ImportFile", "sRes.MarkAsCompleted = " + serviceActionResult.MarkAsCompleted + ", sRes.ActionResult = " + serviceActionResult.ActionResult);
				Logging.TryWriteMessage("ImportFile", "  -> Status:  " + serviceActionResult.Status);
				if (serviceActionResult != null && serviceActionResult.ActionResult)
				{
					return "Alles OK!";
				}
				return "Fehler beim Einspielen!";
			}
			catch (Exception ex)
			{
				return "Unbekannter Fehler ... \r\n" + ex.ToString();
			}
		}

		public static string CheckZipFileSignature(Stream fs)
		{
			ZipInManager zipInManager = new ZipInManager(fs, null);
			ZipFileInfo hashFile = zipInManager.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName == "Hashes.txt");
			if (hashFile == null)
			{
				return "Kein Hashfile gefunden!";
			}
			string[] hashes = null;
			using (StreamReader streamReader = new StreamReader(new MemoryStream(hashFile.Content, writable: false)))
			{
				hashes = streamReader.ReadToEnd().Split(new string[1] { "\r\n" }, StringSplitOptions.None);
			}
			// Hashes.txt is split on CRLF: line one holds the MSI signature and line two the CAB
			// signature. A file without at least two lines is rejected.
			if (hashes == null || hashes.Length < 2)
			{
				return "Falsches Hashfile gefunden!";
			}
			Helper.SetKey(sPublic);
			ZipFileInfo msiFile = zipInManager.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName == "AIT2Suchtmittelnachweis.msi");
			ZipFileInfo cabFile = zipInManager.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName == "SMWN1.cab");
			// Both the MSI and the CAB must be present before any signature is checked; the MSI is
			// verified first.
			if (cabFile == null || msiFile == null)
			{
				return "CAB/MSI fehlt!";
			}
			if (!Helper.VerifySignedHash(msiFile.Content, hashes[0]))
			{
				return "MSI-File beschädigt!";
			}
			if (!Helper.VerifySignedHash(cabFile.Content, hashes[1]))
			{
				return "CAB-File beschädigt!";
			}
			return "OK";
		}
	}
}
