using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Media {
    // Call proxies: each stands for one framework call.

    // Readers
    internal static class SingletonHolder090 { internal static int Invoke(BinaryReader reader) { return reader.ReadInt32(); } }
    internal static class SingletonHolder097 { internal static byte Invoke(BinaryReader reader) { return reader.ReadByte(); } }
    internal static class SingletonHolder045 { internal static uint Invoke(BinaryReader reader) { return reader.ReadUInt32(); } }
    internal static class SharedHolder67 { internal static ushort Invoke(BinaryReader reader) { return reader.ReadUInt16(); } }
    internal static class Int64Io { internal static long Invoke(BinaryReader reader) { return reader.ReadInt64(); } }
    internal static class InstanceHolder007 { internal static byte[] Invoke(BinaryReader reader, int count) { return reader.ReadBytes(count); } }
    internal static class Singleton58 { internal static char[] Invoke(BinaryReader reader, int count) { return reader.ReadChars(count); } }
    internal static class BinaryReaderStream { internal static Stream Invoke(BinaryReader reader) { return reader.BaseStream; } }
    internal static class SingletonHolder119 { internal static BinaryReader Call(Stream stream) { return new BinaryReader(stream); } }

    // Writers
    internal static class InstanceHolder110 { internal static void Invoke(BinaryWriter writer, int value) { writer.Write(value); } }
    internal static class InstanceHolder037 { internal static void Invoke(BinaryWriter writer, uint value) { writer.Write(value); } }
    internal static class SingletonHolder089 { internal static void Invoke(BinaryWriter writer, byte value) { writer.Write(value); } }
    internal static class Int64Writer { internal static void Invoke(BinaryWriter writer, long value) { writer.Write(value); } }
    internal static class UInt16Writer { internal static void Invoke(BinaryWriter writer, ushort value) { writer.Write(value); } }
    internal static class CharArrayWriter { internal static void Invoke(BinaryWriter writer, char[] chars) { writer.Write(chars); } }
    internal static class SingletonHolder077 { internal static void Invoke(BinaryWriter writer, byte[] buffer) { writer.Write(buffer); } }
    internal static class SingletonHolder060 { internal static Stream Invoke(BinaryWriter writer) { return writer.BaseStream; } }
    internal static class DefaultHolder53 { internal static BinaryWriter Call(Stream stream) { return new BinaryWriter(stream); } }

    // Streams
    internal static class DefaultHolder115 { internal static MemoryStream Call() { return new MemoryStream(); } }
    internal static class InstanceHolder048 { internal static byte[] Invoke(MemoryStream stream) { return stream.ToArray(); } }
    internal static class MemoryStreamFactory { internal static MemoryStream Allocate(int capacity) { return new MemoryStream(capacity); } }
    internal static class Singleton42 { internal static int Apply(MemoryStream stream) { return stream.Capacity; } }
    internal static class Singleton62 { internal static long Call(Stream stream) { return stream.Length; } }
    internal static class StreamLengthReader { internal static long Call(Stream stream) { return stream.Position; } }
    internal static class SingletonHolder154 { internal static void Invoke(Stream stream, long position) { stream.Position = position; } }
    internal static class Singleton29 { internal static void Call(Stream stream, long length) { stream.SetLength(length); } }
    internal static class SharedHolder80 { internal static bool Call(Stream stream) { return stream.CanSeek; } }
    internal static class StreamSeeker { internal static long Call(Stream stream, long offset, SeekOrigin origin) { return stream.Seek(offset, origin); } }
    internal static class Singleton87 { internal static int Call(Stream stream, byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); } }
    internal static class SharedHolder150 { internal static void Call(Stream stream, byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); } }
    internal static class StreamFlusher { internal static void Call(Stream stream) { stream.Flush(); } }
    internal static class InstanceHolder024 { internal static void Call(IDisposable disposable) { disposable.Dispose(); } }
    internal static class CommandDisposer { internal static void Invoke(IDisposable disposable) { disposable.Dispose(); } }
    internal static class StreamCopier { internal static void Copy(Stream source, Stream destination, int bufferSize) { source.CopyTo(destination, bufferSize); } }
    internal static class StreamText { internal static string Read(Stream stream) { return new StreamReader(stream).ReadToEnd(); } }

    // Strings and arrays
    internal static class SingletonHolder042 { internal static void Call(Array array) { Array.Reverse(array); } }
    internal static class InstanceHolder092 { internal static string Call(char[] chars) { return new string(chars); } }
    internal static class Singleton12 { internal static char[] Invoke(string value) { return value.ToCharArray(); } }
    internal static class SingletonHolder039 { internal static string Invoke(string value, int totalWidth) { return value.PadRight(totalWidth); } }
    internal static class AsciiEncoder { internal static string Invoke(string value, int startIndex, int length) { return value.Substring(startIndex, length); } }
    internal static class InstanceHolder108 { internal static Encoding Call() { return Encoding.Unicode; } }
    internal static class StringDecoder { internal static string Invoke(Encoding encoding, byte[] bytes) { return encoding.GetString(bytes); } }
    internal static class InstanceHolder047 { internal static byte[] Invoke(Encoding encoding, string value) { return encoding.GetBytes(value); } }
    internal static class InstanceHolder140 { internal static bool Contains(string value, string part) { return value.Contains(part); } }
    internal static class SharedHolder24 { internal static int IndexOf(string value, string part) { return value.IndexOf(part); } }
    internal static class Singleton72 { internal static string Normalize(string value) { return value.ToLowerInvariant(); } }
    internal static class SingletonHolder133 { internal static bool IsNullOrEmpty(string value) { return string.IsNullOrEmpty(value); } }
    internal static class SingletonHolder131 { internal static char[] Call() { return Path.GetInvalidFileNameChars(); } }
    internal static class StringReplacer { internal static string Invoke(string value, char oldChar, char newChar) { return value.Replace(oldChar, newChar); } }
    internal static class Shared42 { internal static string Call(string first, string second) { return string.Concat(first, second); } }

    /// <summary>
    /// Makes a name usable as one part of a file path: every character not allowed in a file
    /// name becomes '_'.
    /// </summary>
    internal static class PathPartFormatter {
        internal static string Call(string name) {
            foreach (char invalid in Path.GetInvalidFileNameChars())
                name = name.Replace(invalid, '_');
            return name;
        }
    }

    // Dates
    internal static class DateTimeAdder { internal static DateTime Call(ref DateTime date, double seconds) { return date.AddSeconds(seconds); } }
    internal static class InstanceHolder072 { internal static TimeSpan Call(DateTime a, DateTime b) { return a - b; } }
    internal static class DefaultHolder30 { internal static double Call(ref TimeSpan span) { return span.TotalSeconds; } }
    internal static class DateTimeProxy { internal static int GetYear(ref DateTime date) { return date.Year; } }
    internal static class DefaultHolder69 { internal static DateTime Call() { return DateTime.Now; } }

    // Types
    internal static class TypeEquality { internal static bool Call(Type enumType, object value) { return Enum.IsDefined(enumType, value); } }
    internal static class Shared50 { internal static Type Call(RuntimeTypeHandle handle) { return Type.GetTypeFromHandle(handle); } }
    internal static class Shared22 { internal static long Invoke(object value) { return Convert.ToInt64(value); } }

    // Collections
    internal static class SharedHolder11 { internal static void Invoke<T>(List<T> list, T item) { list.Add(item); } }
    internal static class SharedHolder145 { internal static int Invoke<T>(List<T> list) { return list.Count; } }
    internal static class SharedHolder76 { internal static T Invoke<T>(List<T> list, int index) { return list[index]; } }
    internal static class SingletonHolder014 { internal static int Invoke<T>(ICollection<T> collection) { return collection.Count; } }
    internal static class InstanceHolder012 { internal static T Invoke<T>(IList<T> list, int index) { return list[index]; } }
    internal static class InstanceHolder105 { internal static bool Invoke<T>(IEqualityComparer<T> comparer, T x, T y) { return comparer.Equals(x, y); } }
    internal static class InstanceHolder082 { internal static Dictionary<long, MediaItem2> Call() { return new Dictionary<long, MediaItem2>(); } }
    internal static class InstanceHolder008 { internal static Dictionary<long, DetailedRecord> Create() { return new Dictionary<long, DetailedRecord>(); } }
    internal static class SingletonHolder041 { internal static Dictionary<long, BinaryRecord> Create() { return new Dictionary<long, BinaryRecord>(); } }
    internal static class Shared15 { internal static Dictionary<long, TextRecord> Create() { return new Dictionary<long, TextRecord>(); } }
    internal static class SingletonHolder064 { internal static Dictionary<long, MetricRecord> Create() { return new Dictionary<long, MetricRecord>(); } }
    internal static class DefaultHolder143 { internal static Dictionary<long, BatchRecord> Create() { return new Dictionary<long, BatchRecord>(); } }
    internal static class SingletonHolder153 { internal static Dictionary<long, DocumentRecord> Create() { return new Dictionary<long, DocumentRecord>(); } }
    internal static class DefaultHolder40 { internal static Dictionary<long, ItemRecord2> Create() { return new Dictionary<long, ItemRecord2>(); } }
    internal static class DefaultHolder103 { internal static Dictionary<long, ItemRecord3> Create() { return new Dictionary<long, ItemRecord3>(); } }
    internal static class LinkMapFactory { internal static Dictionary<long, LinkRecord> Create() { return new Dictionary<long, LinkRecord>(); } }
    internal static class Shared27 { internal static Dictionary<long, NameRecord> Create() { return new Dictionary<long, NameRecord>(); } }
    internal static class TagMapFactory { internal static Dictionary<long, TagRecord> Create() { return new Dictionary<long, TagRecord>(); } }
    internal static class EntryCache { internal static Dictionary<long, PageEntry> Create() { return new Dictionary<long, PageEntry>(); } }
    internal static class DictionaryFactory2 { internal static Dictionary<string, int> Create(int capacity) { return new Dictionary<string, int>(capacity); } }
    internal static class InstanceHolder073 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class BinaryRecordAdder { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SingletonHolder101 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class MetricRecordAdder { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class Singleton34 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SharedHolder147 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class InstanceHolder049 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SingletonHolder099 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SharedHolder127 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class NameMapAdder { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SharedHolder101 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SingletonHolder114 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class EntryCollector { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class Singleton27 { internal static void Invoke<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class SingletonHolder019 { internal static void Add<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, TValue value) { map.Add(key, value); } }
    internal static class InstanceHolder124 { internal static bool TryGetValue<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key, out TValue value) { return map.TryGetValue(key, out value); } }
    internal static class SingletonHolder124 { internal static ReadOnlyCollection<T> Invoke<T>(List<T> list) { return list.AsReadOnly(); } }
    internal static class SingletonHolder136 { internal static ReadOnlyCollection<T> Invoke<T>(List<T> list) { return list.AsReadOnly(); } }
    internal static class SingletonHolder145 { internal static ReadOnlyCollection<T> Invoke<T>(List<T> list) { return list.AsReadOnly(); } }
    internal static class InstanceHolder138 { internal static void Invoke<T>(List<T> list, IEnumerable<T> items) { list.AddRange(items); } }
    internal static class MembershipCheck { internal static bool Invoke<T>(List<T> list, T item) { return list.Contains(item); } }
    internal static class Singleton32 { internal static void Invoke<T>(List<T> list, T item) { list.Add(item); } }
    internal static class ListRemover { internal static bool Invoke<T>(List<T> list, T item) { return list.Remove(item); } }
    internal static class SingletonHolder053 { internal static void Invoke<T>(List<T> list) { list.Clear(); } }

    // ADO.NET
    internal static class SharedHolder48 { internal static DbDataReader Invoke(DbCommand command) { return command.ExecuteReader(); } }
    internal static class SharedHolder05 { internal static bool Invoke(DbDataReader reader) { return reader.Read(); } }
    internal static class OrdinalLookup { internal static int Invoke(DbDataReader reader, string name) { return reader.GetOrdinal(name); } }
    internal static class InstanceHolder071 { internal static object Invoke(DbDataReader reader, int ordinal) { return reader.GetValue(ordinal); } }
    internal static class NullChecker { internal static bool Invoke(DbDataReader reader, int ordinal) { return reader.IsDBNull(ordinal); } }
    internal static class SingletonHolder012 { internal static double Invoke(DbDataReader reader, int ordinal) { return reader.GetDouble(ordinal); } }
    internal static class DefaultHolder28 { internal static SQLiteConnection Create(string connectionString) { return new SQLiteConnection(connectionString); } }
    internal static class ConnectionOpener { internal static void Invoke(DbConnection connection) { connection.Open(); } }
    internal static class SingletonHolder116 { internal static SQLiteCommand Create(string sql, SQLiteConnection connection, SQLiteTransaction transaction) { return new SQLiteCommand(sql, connection, transaction); } }

    // Memory and errors
    internal static class SingletonHolder115 { internal static IntPtr Invoke(int size) { return Marshal.AllocHGlobal(size); } }
    internal static class Shared29 { internal static void Invoke(IntPtr buffer) { Marshal.FreeHGlobal(buffer); } }
    internal static class Shared46 { internal static Exception Invoke() { return new NotSupportedException(); } }
    internal static class InstanceHolder064 { internal static Exception Apply(string paramName) { return new ArgumentNullException(paramName); } }
    internal static class ArgumentExceptionBuilder { internal static Exception Apply(string message, string paramName) { return new ArgumentException(message, paramName); } }
    internal static class SingletonHolder134 { internal static bool Apply(IntPtr a, IntPtr b) { return a != b; } }

    // DeviceSession's private setters
    internal static class Shared26 {
        internal static void Apply(DeviceSession session, DeviceHandle deviceHandle) {
            typeof(DeviceSession).GetProperty("AMDeviceHandle").SetValue(session, deviceHandle);
        }
    }
    internal static class StateArgumentCheck {
        internal static void Apply(DeviceSession session, uint state) {
            typeof(DeviceSession).GetProperty("State").SetValue(session, state);
        }
    }
}

namespace App.Media {
    // Tag helpers
    /// <summary>
    /// Scores from 0 to 10 how readable a text is: the share of its characters that are not
    /// control characters or U+FFFD, the marks a wrong decoding leaves; strict counts '?' among
    /// them too. Empty text scores 0.
    /// </summary>
    internal static class Shared12 {
        internal static int Score(string value, bool strict) {
            if (string.IsNullOrEmpty(value)) {
                return 0;
            }
            int garbled = 0;
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                if (char.IsControl(c) || c == '\uFFFD' || (strict && c == '?')) {
                    garbled++;
                }
            }
            return (value.Length - garbled) * 10 / value.Length;
        }
    }
}
