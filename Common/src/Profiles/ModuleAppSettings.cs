/*
 * A module derives from this class to describe itself to the host: it supplies its id, settings
 * object and callbacks, and registers whether each setting is general or per user by calling
 * AddConfigSettings. Names can be gathered with PropertiesFor<T>().Property(s =>
 * s.Preset).GetNames(), which takes them from property expressions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq.Expressions;

namespace Mars.Common.Profiles
{
    /// <summary>
    /// A module's settings as the program that hosts the module sees them: its id, its settings
    /// object, the registered setting names and the callbacks for profile notifications.
    /// </summary>
    public abstract class ModuleAppSettings
    {
        /// <summary>
        /// Maps a setting name to how the host keeps it.
        /// </summary>
        private readonly Dictionary<string, SettingsType> configSettings = new Dictionary<string, SettingsType>();

        public abstract string ModuleId { get; }

        public abstract ApplicationSettingsBase ModuleSettings { get; }

        public abstract Action<string> ProfileChangedCallback { get; }

        public abstract Action<string> ProfileUpdatedCallback { get; }

        public abstract Action ProfileSavingCallback { get; }

        public abstract Action LatestProfileModifiedCallback { get; }

        public IDictionary<string, SettingsType> ConfigSettings
        {
            // A read-only view over the same dictionary, so names registered later show in it too.
            get { return new ReadOnlyDictionary<string, SettingsType>(configSettings); }
        }

        protected void AddConfigSettings(IEnumerable<string> names, SettingsType settingsType)
        {
            // A name registered twice keeps the later type.
            foreach (var name in names)
                configSettings[name] = settingsType;
        }

        protected static PropertyNames<T> PropertiesFor<T>()
        {
            return new PropertyNames<T>();
        }

        protected class PropertyNames<T>
        {
            private readonly List<string> names = new List<string>();

            public PropertyNames<T> Property<TValue>(Expression<Func<T, TValue>> property)
            {
                // The lambda must be a plain member access such as s => s.Preset; any other body,
                // such as a method call, makes this cast throw InvalidCastException.
                names.Add(((MemberExpression)property.Body).Member.Name);
                // Returns this so calls can be chained.
                return this;
            }

            public string[] GetNames()
            {
                return names.ToArray();
            }
        }
    }
}
