using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZaldeVan
{
	/// <summary>
	/// A named shared-memory block holding one record of type T, shared by the program and its
	/// connect helper. The records of SharedMemInterop start with m_nVersion, m_nMagic,
	/// m_nIsNotEmpty and m_nType; the reader of a filled record empties it again
	/// (m_nIsNotEmpty = 0), which is what WriteAndWaitOnRead waits for.
	/// </summary>
	public class CSharedMem<T> : IDisposable where T : struct
	{
		private const int OFFSET_ISNOTEMPTY = 8;
		private const int WAITONREAD_TIMEOUT_MS = 15000;
		private const int WAITONREAD_POLL_MS = 50;

		private readonly int _nSize = Marshal.SizeOf(typeof(T));
		private MemoryMappedFile _mmf;
		private MemoryMappedViewAccessor _view;
		private Mutex _mutex;

		/// <summary>
		/// The block's name is baseName_memName. The side that owns the block (the connect helper)
		/// creates it; with bOpenExisting the caller only opens a block the other side has
		/// created, and Read/Write answer false while there is none.
		/// </summary>
		public CSharedMem(string baseName, string memName, bool bOpenExisting)
		{
			string name = baseName + "_" + memName;
			_mutex = new Mutex(false, name + "_Mutex");
			try
			{
				_mmf = bOpenExisting ? MemoryMappedFile.OpenExisting(name) : MemoryMappedFile.CreateOrOpen(name, _nSize);
				_view = _mmf.CreateViewAccessor(0, _nSize);
			}
			catch (System.IO.IOException)
			{
				_mmf = null;
			}
		}

		/// <summary>
		/// Opens the block of a helper that may still be starting (it creates the block only when
		/// it is ready): tries every 150 ms for up to a minute while bWait answers true.
		/// </summary>
		public static CSharedMem<T> OpenExisting(string baseName, string memName, Func<bool> bWait)
		{
			for (int i = 0; ; i++)
			{
				CSharedMem<T> mem = new CSharedMem<T>(baseName, memName, true);
				if (mem._view != null || i == 400 || !bWait())
					return mem;
				mem.Dispose();
				Thread.Sleep(150);
			}
		}

		public bool Read(ref T data)
		{
			if (_view == null)
				return false;
			byte[] buffer = new byte[_nSize];
			_mutex.WaitOne();
			try
			{
				_view.ReadArray(0, buffer, 0, _nSize);
			}
			finally
			{
				_mutex.ReleaseMutex();
			}
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				data = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			}
			finally
			{
				handle.Free();
			}
			return true;
		}

		public bool Write(T data)
		{
			if (_view == null)
				return false;
			byte[] buffer = new byte[_nSize];
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(data, handle.AddrOfPinnedObject(), false);
			}
			finally
			{
				handle.Free();
			}
			_mutex.WaitOne();
			try
			{
				_view.WriteArray(0, buffer, 0, _nSize);
				_view.Flush();
			}
			finally
			{
				_mutex.ReleaseMutex();
			}
			return true;
		}

		/// <summary>
		/// Writes the record, then waits until the other side has read it and emptied the block;
		/// false when the write fails or the other side does not read in time.
		/// </summary>
		public bool WriteAndWaitOnRead(T data)
		{
			if (!Write(data))
				return false;
			for (int waited = 0; waited < WAITONREAD_TIMEOUT_MS; waited += WAITONREAD_POLL_MS)
			{
				if (_view.ReadInt32(OFFSET_ISNOTEMPTY) == 0)
					return true;
				Thread.Sleep(WAITONREAD_POLL_MS);
			}
			return false;
		}

		public void Dispose()
		{
			_view?.Dispose();
			_view = null;
			_mmf?.Dispose();
			_mmf = null;
			_mutex?.Dispose();
			_mutex = null;
		}
	}
}
