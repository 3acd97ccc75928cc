/*
 * ApplicationSettingsBase calls GetPropertyValues to read and SetPropertyValues to save. Both read
 * the module's XML file first: a root settings element that holds setting elements, each with a
 * name attribute and the serialized value as its text. A save merges the changed values into what
 * was loaded and rewrites the whole file, so entries under names the settings class no longer
 * declares are kept.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mars.Common.Wiring;

namespace Mars.Common.Profiles
{
    /// <summary>
    /// Keeps one module's settings in a file of its own in AppInfo.SettingsDir, each value
    /// serialized as its setting asks. The file is read on every load, so a fresh settings object
    /// sees what was saved last.
    /// </summary>
    public class CoreSettingsProvider : SettingsProvider
    {
        private readonly string moduleId;

        public CoreSettingsProvider(string moduleId)
        {
            this.moduleId = moduleId;
        }

        public override string ApplicationName
        {
            get { return moduleId; }
            // Assignments are ignored, so the name always stays the module id.
            set { }
        }

        private string FilePath
        {
            // A module id of Foo gives Foo.config in AppInfo.SettingsDir.
            get { return Path.Combine(AppInfo.SettingsDir, moduleId + ".config"); }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // ProviderBase.Initialize throws on a null or empty name, so the module id stands in
            // for one.
            base.Initialize(string.IsNullOrEmpty(name) ? moduleId : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var saved = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                string serialized;
                if (saved.TryGetValue(property.Name, out serialized))
                {
                    // The base deserializes this text on first read, by the property's
                    // SerializeAs; a property with no saved entry keeps its declared default.
                    value.SerializedValue = serialized;
                    // Not dirty, so a value that was only loaded does not count as changed.
                    value.IsDirty = false;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            var saved = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                // A value that was neither set nor read keeps what the file holds.
                if (!value.IsDirty && !value.Deserialized)
                    continue;
                value.IsDirty = false;
                var serialized = value.SerializedValue as string;
                // A value that serializes to null has its entry removed, so the next load falls
                // back to the default.
                if (serialized == null)
                    saved.Remove(value.Name);
                else
                    saved[value.Name] = serialized;
            }

            // The folder may not exist on the first save, and Save would fail without it.
            Directory.CreateDirectory(AppInfo.SettingsDir);
            new XElement("settings",
                saved.Select(e => new XElement("setting", new XAttribute("name", e.Key), e.Value)))
                .Save(FilePath);
        }

        private Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            // Two setting elements with one name, or one without a name attribute, make
            // ToDictionary throw.
            return XElement.Load(FilePath).Elements("setting")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }
    }
}
