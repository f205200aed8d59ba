// Stand-in for the Windows Runtime (Windows.Storage): the application's local settings, kept in
// one file beside the running program so that they persist between runs, and byte buffers.
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Text.Json;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static readonly ApplicationData s_Current = new ApplicationData();
        private readonly ApplicationDataContainer m_LocalSettings =
            new ApplicationDataContainer(Path.Combine(global::System.AppContext.BaseDirectory, "LocalSettings.json"));

        public static ApplicationData Current
        {
            get { return s_Current; }
        }

        public ApplicationDataContainer LocalSettings
        {
            get { return m_LocalSettings; }
        }
    }

    public sealed class ApplicationDataContainer
    {
        private readonly PropertySet m_Values;

        internal ApplicationDataContainer(string file)
        {
            m_Values = new PropertySet(file);
        }

        public IPropertySet Values
        {
            get { return m_Values; }
        }
    }

    /// <summary>
    /// A store of string values; every change is written to the file at once.
    /// </summary>
    internal sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
        private readonly string m_File;
        private readonly object m_Lock = new object();

        internal PropertySet(string file)
        {
            m_File = file;
            if (File.Exists(file))
            {
                foreach (var item in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                {
                    base[item.Key] = item.Value;
                }
            }
        }

        private void Save()
        {
            var copy = new Dictionary<string, string>();
            foreach (var item in this)
            {
                // Every value is saved through ToString, and the constructor reads the file back
                // as strings. An int or bool stored in one run therefore comes back as a string in
                // the next, and the value is not checked against the types that the Windows
                // Runtime settings accept. The Windows Runtime keeps each setting's type.
                copy[item.Key] = item.Value == null ? null : item.Value.ToString();
            }
            File.WriteAllText(m_File, JsonSerializer.Serialize(copy));
        }

        public new object this[string key]
        {
            get { lock (m_Lock) { return base[key]; } }
            set { lock (m_Lock) { base[key] = value; Save(); } }
        }

        public new void Add(string key, object value)
        {
            lock (m_Lock) { base.Add(key, value); Save(); }
        }

        public new bool Remove(string key)
        {
            lock (m_Lock)
            {
                bool removed = base.Remove(key);
                if (removed)
                {
                    Save();
                }
                return removed;
            }
        }

        public new void Clear()
        {
            lock (m_Lock) { base.Clear(); Save(); }
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    /// <summary>
    /// A buffer over a byte array.
    /// </summary>
    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; private set; }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }

    public sealed class DataReader
    {
        private readonly byte[] m_Bytes;
        private int m_Position;

        private DataReader(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((ByteBuffer)buffer).Bytes);
        }

        public void ReadBytes(byte[] value)
        {
            global::System.Array.Copy(m_Bytes, m_Position, value, 0, value.Length);
            m_Position += value.Length;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>
    /// Stand-in for the Windows Runtime's buffer interop.
    /// </summary>
    public static class WindowsRuntimeBufferExtensions
    {
        public static Stream AsStream(this global::Windows.Storage.Streams.IBuffer source)
        {
            return new MemoryStream(((global::Windows.Storage.Streams.ByteBuffer)source).Bytes, false);
        }
    }
}
