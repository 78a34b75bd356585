using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Alnenix.LGP
{
    /// <summary>
    /// One value of a local group policy file: the registry key and value it sets, its type and
    /// its data as stored in the file.
    /// </summary>
    public class PolEntry
    {
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        internal RegistryValueKind Type { get; set; }
        internal byte[] Data { get; set; }

        public string StringValue
        {
            get
            {
                if (Type == RegistryValueKind.DWord)
                    return BitConverter.ToInt32(Data, 0).ToString();
                return Encoding.Unicode.GetString(Data).TrimEnd('\0');
            }
        }
    }

    /// <summary>
    /// The local group policy file (Registry.pol): "PReg", version 1, then entries written as
    /// [key;value;type;size;data] in UTF-16LE. Key and value names compare case-insensitively.
    /// </summary>
    public class PolFile
    {
        private const uint Signature = 0x67655250;
        private const uint Version = 1;
        private List<PolEntry> _entries = new List<PolEntry>();

        /// <summary>
        /// A copy of the entries, so callers may delete values while they go through it.
        /// </summary>
        public List<PolEntry> Entries
        {
            get { return new List<PolEntry>(_entries); }
        }

        public void SetDWORDValue(string key, string name, int value)
        {
            SetValue(new PolEntry { KeyName = key, ValueName = name, Type = RegistryValueKind.DWord, Data = BitConverter.GetBytes(value) });
        }

        public void SetStringValue(string key, string name, string value)
        {
            SetValue(new PolEntry { KeyName = key, ValueName = name, Type = RegistryValueKind.String, Data = Encoding.Unicode.GetBytes(value + "\0") });
        }

        public string GetStringValue(string key, string name)
        {
            int index = IndexOf(key, name);
            if (index < 0)
                throw new ArgumentOutOfRangeException();
            return _entries[index].StringValue;
        }

        public void DeleteValue(string key, string name)
        {
            int index = IndexOf(key, name);
            if (index >= 0)
                _entries.RemoveAt(index);
        }

        /// <summary>
        /// Adds the file's entries. A value already set here keeps the value set. A missing file
        /// adds nothing.
        /// </summary>
        public void LoadFile(string path)
        {
            if (!File.Exists(path))
                return;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < 8 || reader.ReadUInt32() != Signature || reader.ReadUInt32() != Version)
                    throw new InvalidDataException("Not a PReg version 1 policy file: " + path);

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    PolEntry entry = new PolEntry();
                    reader.ReadUInt16();   // [
                    entry.KeyName = ReadString(reader);
                    entry.ValueName = ReadString(reader);
                    entry.Type = (RegistryValueKind)reader.ReadUInt32();
                    reader.ReadUInt16();   // ;
                    int size = (int)reader.ReadUInt32();
                    reader.ReadUInt16();   // ;
                    entry.Data = reader.ReadBytes(size);
                    reader.ReadUInt16();   // ]

                    if (IndexOf(entry.KeyName, entry.ValueName) < 0)
                        _entries.Add(entry);
                }
            }
        }

        public void SaveFile(string path)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Signature);
                writer.Write(Version);
                foreach (PolEntry entry in _entries)
                {
                    writer.Write(Encoding.Unicode.GetBytes("[" + entry.KeyName + "\0;" + entry.ValueName + "\0;"));
                    writer.Write((uint)entry.Type);
                    writer.Write(Encoding.Unicode.GetBytes(";"));
                    writer.Write((uint)entry.Data.Length);
                    writer.Write(Encoding.Unicode.GetBytes(";"));
                    writer.Write(entry.Data);
                    writer.Write(Encoding.Unicode.GetBytes("]"));
                }
            }
        }

        private void SetValue(PolEntry entry)
        {
            int index = IndexOf(entry.KeyName, entry.ValueName);
            if (index >= 0)
                _entries[index] = entry;
            else
                _entries.Add(entry);
        }

        private int IndexOf(string key, string name)
        {
            return _entries.FindIndex(e => string.Equals(e.KeyName, key, StringComparison.OrdinalIgnoreCase) && string.Equals(e.ValueName, name, StringComparison.OrdinalIgnoreCase));
        }

        // Reads a null-terminated UTF-16LE string and the ';' after it.
        private static string ReadString(BinaryReader reader)
        {
            StringBuilder text = new StringBuilder();
            char c;
            while ((c = (char)reader.ReadUInt16()) != '\0')
                text.Append(c);
            reader.ReadUInt16();
            return text.ToString();
        }
    }
}
