// Working replacement for the agent's secure event log: records of one provider kept in an
// archive file, without the agent's signing or encryption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.TrustedDevice.Common.Events;
using Torritix.TrustedDevice.Sel.Interfaces;

namespace Torritix.TrustedDevice.Stubs
{
    /// <summary>
    /// Appends each posted record to the archive file as component id, message id, timestamp,
    /// severity and data, and reads them back in posting order as new record objects.
    /// </summary>
    public class SecureEventLog : IEventQueue, IConsumerEventQueue
    {
        private readonly string ArchivePath;
        private readonly Guid Provider;

        public SecureEventLog(string archivePath, string provider)
        {
            ArchivePath = archivePath;
            Provider = new Guid(provider);
        }

        public void Post(SecureEventRecord record)
        {
            EventRecordAttribute id = IdsOf(record.GetType()).FirstOrDefault()
                ?? throw new ArgumentException($"{record.GetType()} has no event record id for provider {Provider}", nameof(record));
            record.Timestamp = DateTime.UtcNow;
            record.SerializeData();

            using (var writer = new BinaryWriter(File.Open(ArchivePath, FileMode.Append, FileAccess.Write)))
            {
                writer.Write(id.Component);
                writer.Write(id.Message);
                writer.Write(record.Timestamp.ToBinary());
                writer.Write((int)record.Severity);
                writer.Write(record.Data.Length);
                writer.Write(record.Data);
            }
        }

        public IEnumerable<SecureEventRecord> Fetch()
        {
            var records = new List<SecureEventRecord>();
            if (!File.Exists(ArchivePath))
            {
                return records;
            }

            using (var reader = new BinaryReader(File.OpenRead(ArchivePath)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    ushort component = reader.ReadUInt16();
                    ushort message = reader.ReadUInt16();
                    Type type = RecordTypes().FirstOrDefault(t => IdsOf(t).Any(a => a.Component == component && a.Message == message))
                        ?? throw new InvalidDataException($"No event record type for provider {Provider}, component {component}, message {message}");
                    var record = (SecureEventRecord)Activator.CreateInstance(type);
                    record.Timestamp = DateTime.FromBinary(reader.ReadInt64());
                    record.Severity = (EventSeverity)reader.ReadInt32();
                    record.Data = reader.ReadBytes(reader.ReadInt32());
                    record.DeserializeData();
                    records.Add(record);
                }
            }

            return records;
        }

        private IEnumerable<EventRecordAttribute> IdsOf(Type type) =>
            type.GetCustomAttributes<EventRecordAttribute>().Where(a => a.Provider == Provider);

        private static IEnumerable<Type> RecordTypes() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => !t.IsAbstract && typeof(SecureEventRecord).IsAssignableFrom(t));

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t is not null);
            }
        }
    }
}
