// Stand-in for the agent's secure event library: the record base class and its attributes.
using System;

namespace Torritix.TrustedDevice.Common.Events
{
    public enum EventSeverity
    {
        Information = 0,
        Warning = 1,
    }

    /// <summary>One record of the secure event log; subclasses put their payload in <see cref="Data"/>.</summary>
    public abstract class SecureEventRecord
    {
        public DateTime Timestamp { get; set; }

        public EventSeverity Severity { get; set; }

        public byte[] Data { get; set; } = new byte[0];

        /// <summary>The record's data as text for logging.</summary>
        protected abstract string StringData();

        /// <summary>Fills <see cref="Data"/> from the record's fields.</summary>
        protected internal virtual void SerializeData()
        {
        }

        /// <summary>Fills the record's fields from <see cref="Data"/>.</summary>
        protected internal virtual void DeserializeData()
        {
        }
    }

    /// <summary>Names the provider, component and message id under which a record type is logged.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class EventRecordAttribute : Attribute
    {
        public EventRecordAttribute(string provider, int component, int message)
        {
            Provider = new Guid(provider);
            Component = (ushort)component;
            Message = (ushort)message;
        }

        public Guid Provider { get; }

        public ushort Component { get; }

        public ushort Message { get; }
    }

    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = true)]
    public sealed class ComponentIdAttribute : Attribute
    {
        public ComponentIdAttribute(string provider)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = true)]
    public sealed class MessageIdAttribute : Attribute
    {
        public MessageIdAttribute(string provider, int component)
        {
        }
    }
}
