using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Common.Core.Serialization;

namespace Common
{
    /// <summary>
    /// Settings in one XML file: each stored object is a child of the root element, written by
    /// XmlSerializer and found again by the root element its type serializes to.
    /// </summary>
    public sealed class SettingsFile : SettingsSaverBase
    {
        private readonly object m_Lock = new object();

        public string FilePath { get; set; }

        public bool AreXmlAttributesAllowed { get; set; }

        /// <summary>
        /// Creates the file's folder and, with createFile, an empty file when there is none.
        /// </summary>
        public void Initialize(bool createFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
            if (createFile && !File.Exists(this.FilePath))
                new XDocument(new XElement("Settings")).Save(this.FilePath);
        }

        /// <summary>
        /// Puts this file in the application resources under key, where the program finds it.
        /// </summary>
        public void AddToResources(object key)
        {
            Application.Current.Resources[key] = this;
        }

        public override object Get(Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            lock (this.m_Lock)
            {
                foreach (XElement element in XDocument.Load(this.FilePath).Root.Elements())
                {
                    using (XmlReader reader = element.CreateReader())
                    {
                        if (serializer.CanDeserialize(reader))
                            return serializer.Deserialize(reader);
                    }
                }
            }
            return null;
        }

        public override bool Set(object value)
        {
            try
            {
                XDocument section = new XDocument();
                using (XmlWriter writer = section.CreateWriter())
                    new XmlSerializer(value.GetType()).Serialize(writer, value);

                lock (this.m_Lock)
                {
                    XDocument file = XDocument.Load(this.FilePath);
                    file.Root.Elements(section.Root.Name).Remove();
                    file.Root.Add(section.Root);
                    file.Save(this.FilePath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
