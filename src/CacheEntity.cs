using System;
using System.Text.Json;

namespace WindowTop {
    /// <summary>
    /// Base for cached objects: setters store a value and persist the cache only when the value
    /// really changed.
    /// </summary>
    public class CacheEntity {
        /// <summary>
        /// set the value and save it to cache
        /// </summary>
        /// <param name="propertyValue">property value</param>
        protected void SetValue<T>(T value, ref T propertyValue) {
            // Null is replaced by a fresh default instance where T has a usable parameterless
            // constructor; otherwise it stays null.
            if (value == null) {
                try {
                    value = Activator.CreateInstance<T>();
                }
                catch { }
            }
            // Unchanged values return early so repeated sets cause no writes; equality uses
            // Equals, so reference types compare by identity unless they override it.
            if ((value == null && propertyValue == null) ||
                (propertyValue != null && propertyValue.Equals(value)))
                return;
            propertyValue = value;
            Cache.Save();
        }
    }
}
