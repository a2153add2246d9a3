/*
 * Keeps one on/off state per feature type in a static dictionary shared by all threads. A state is
 * read from appSettings the first time it is asked for, and Set overwrites it and calls the
 * feature's ReInit. Temporarily records the current state in a Switcher; Activate or Deactivate
 * then change it, and Dispose puts the recorded state back.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;

namespace SelroTro.Ogolne.FeatureSwitch
{
    /// <summary>
    /// Feature flags, read from the appSettings key "Feature.&lt;name of the feature class&gt;"
    /// ("true"/"T"/"1" is on; missing is off) and switchable at run time.
    /// </summary>
    public static class FeatureSwitch
    {
        private static readonly ConcurrentDictionary<Type, bool> States = new ConcurrentDictionary<Type, bool>();

        public static bool IsActive<T>() where T : FeatureBase, new()
        {
            // The config value is cached on first use, so later appSettings edits are not seen;
            // only Set replaces it.
            return States.GetOrAdd(typeof(T), t => ReadConfig(t.Name));
        }

        public static void Set<T>(bool isActive) where T : FeatureBase, new()
        {
            // Stored before ReInit runs, so IsActive already returns the new value while ReInit
            // executes.
            States[typeof(T)] = isActive;
            new T().ReInit(isActive);
        }

        /// <summary>Switches the feature until the returned object is disposed, then restores it.</summary>
        public static Switcher<T> Temporarily<T>() where T : FeatureBase, new()
        {
            // Only records the state; nothing changes until Activate or Deactivate is called.
            return new Switcher<T>(IsActive<T>());
        }

        private static bool ReadConfig(string name)
        {
            var value = ConfigurationManager.AppSettings["Feature." + name];
            if (string.IsNullOrWhiteSpace(value)) return false;
            value = value.Trim().ToUpperInvariant();
            // Unlike string.ToBool, "Y" counts as off here; " t " gives true after trimming and
            // upper-casing.
            return value == "TRUE" || value == "T" || value == "1";
        }

        public sealed class Switcher<T> : IDisposable where T : FeatureBase, new()
        {
            private readonly bool _previous;

            internal Switcher(bool previous)
            {
                _previous = previous;
            }

            public Switcher<T> Activate()
            {
                Set<T>(true);
                return this;
            }

            public Switcher<T> Deactivate()
            {
                Set<T>(false);
                return this;
            }

            public void Dispose()
            {
                // Restores through Set, so ReInit runs again even when the state never changed.
                Set<T>(_previous);
            }
        }
    }
}
