// A plain stand-in for the host program's setting values, written from what the plug-in calls.
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CamBam.Values
{
    /// <summary>Default comes first: default(CBValue&lt;T&gt;) is a value in default state.</summary>
    public enum CBValueStates { Default, Value, Error }

    public interface ICBValue
    {
        bool IsDefault { get; }
    }

    /// <summary>
    /// A setting: an explicit value, or a default-state value whose Cached the operation fills in.
    /// In XML only an explicit value is written; an empty element reads back as default state.
    /// </summary>
    public struct CBValue<T> : ICBValue, IXmlSerializable
    {
        private T value;
        private T cached;
        private CBValueStates state;

        public CBValue(T value)
        {
            this.value = value;
            cached = value;
            state = CBValueStates.Value;
        }

        public static CBValue<T> Default
        {
            get { return new CBValue<T>(); }
        }

        /// <summary>Setting Value leaves the state as it is.</summary>
        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public T Cached
        {
            get { return cached; }
        }

        public bool IsValue
        {
            get { return state == CBValueStates.Value; }
        }

        public bool IsDefault
        {
            get { return state == CBValueStates.Default; }
        }

        public void SetState(CBValueStates newState)
        {
            state = newState;
        }

        public void SetCache(T newCache)
        {
            cached = newCache;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            string text = reader.ReadElementContentAsString();
            if (text != "")
            {
                this = new CBValue<T>((T) TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text));
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (!IsDefault)
            {
                writer.WriteString(TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
            }
        }
    }
}
