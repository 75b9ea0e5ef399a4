/*
 * Builds a zip archive in a caller-supplied stream. The constructor wraps that stream in a
 * SharpZipLib ZipOutputStream at compression level 5 on the 0–9 scale. Each AddFileFromStream call
 * appends one entry. Close must come last: it finishes the archive and disposes both the zip
 * stream and the underlying stream.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace BLL.XPSOpt
{
	public class ZipManager
	{
		private Stream outStream;

		private ZipOutputStream zipoutStream;

		public ZipManager(Stream ms)
		{
			outStream = ms;
			zipoutStream = new ZipOutputStream(outStream);
			zipoutStream.SetLevel(5);
		}

		public void AddFileFromStream(string filename, string fullpath, MemoryStream ms)
		{
			// Locking on the shared zip stream serialises concurrent callers, so one entry is
			// fully written and closed before the next begins.
			lock (zipoutStream)
			{
				ZipEntry zipEntry = new ZipEntry(ZipEntry.CleanName(fullpath + "\\" + filename));
				zipEntry.DateTime = System.DateTime.Now;
				zipEntry.Size = ms.Length;
				zipoutStream.PutNextEntry(zipEntry);
				byte[] buffer = new byte[128];
				ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(ms, zipoutStream, buffer);
				((Stream)zipoutStream).Flush();
				zipoutStream.CloseEntry();
			}
		}

		public void Close()
		{
			((ZipOutputStream)zipoutStream).Finish();
			((Stream)zipoutStream).Close();
			((Stream)zipoutStream).Dispose();
			outStream.Close();
			outStream.Dispose();
		}
	}
}
