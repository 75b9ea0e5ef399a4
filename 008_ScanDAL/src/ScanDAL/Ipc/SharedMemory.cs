using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;

namespace ScanDAL.Ipc
{
    /// <summary>
    /// Hands a serializable object to another process through a named memory-mapped file. The
    /// creator keeps the block alive until it disposes it; the reader opens it by name.
    /// Layout: 4-byte length, then the binary-serialized object.
    /// </summary>
    public class SharedMemory : IDisposable
    {
        private MemoryMappedFile _mmf;

        /// <summary>Creates the block and writes the object into it.</summary>
        public SharedMemory(string name, object obj)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                data = ms.ToArray();
            }
            _mmf = MemoryMappedFile.CreateNew(name, data.Length + 4);
            using (MemoryMappedViewAccessor acc = _mmf.CreateViewAccessor())
            {
                acc.Write(0, data.Length);
                acc.WriteArray(4, data, 0, data.Length);
            }
        }

        /// <summary>Opens a block that another process created.</summary>
        public SharedMemory(string name)
        {
            _mmf = MemoryMappedFile.OpenExisting(name);
        }

        public object GetObject()
        {
            using (MemoryMappedViewAccessor acc = _mmf.CreateViewAccessor())
            {
                byte[] data = new byte[acc.ReadInt32(0)];
                acc.ReadArray(4, data, 0, data.Length);
                using (MemoryStream ms = new MemoryStream(data))
                    return new BinaryFormatter().Deserialize(ms);
            }
        }

        public void Dispose()
        {
            _mmf?.Dispose();
            _mmf = null;
        }
    }
}
