using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WelvoNor.Utilities
{
    /// <summary>
    /// JObject helper methods.
    /// </summary>
    public static class JObjectExtensions
    {
        /// <summary>
        /// Checks if the specified <see cref="JObject"/> contains a null value.
        /// </summary>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <param name="key">The JSON object key.</param>
        /// <returns>A boolean value indicating whether its contained value is null.</returns>
        public static bool IsNull(this JObject obj, string key)
        {
            // A null object reports false rather than null. Every caller shown checks for a null
            // object first, so this branch is not reached from them.
            if (obj == null)
            {
                return false;
            }

            if (key == null)
            {
                // A null key counts as a null value, so the getters return their default without
                // indexing the object.
                return true;
            }

            JToken value = obj[key];
            // A missing key, a JSON null and an undefined token all count as null.
            return value == null || value.Type == JTokenType.Null || value.Type == JTokenType.Undefined;
        }

        /// <summary>
        /// Checks if the <see cref="JObject"/> key exists.
        /// </summary>
        /// <param name="obj">The '<see cref="JObject"/> instance.</param>
        /// <param name="key">The JSON object key.</param>
        /// <returns>A boolean value indicating whether the key exists in the the JObject.</returns>
        public static bool ContainsKey(this JObject obj, string key)
        {
            // A key that is present but holds an explicit JSON null reports false.
            if (obj == null || obj.IsNull(key))
            {
                return false;
            }

            return ((IDictionary<string, JToken>)obj).ContainsKey(key);
        }

        /// <summary>
        /// Converts the <see cref="JObject"/> value specified by the given key to a specified type.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <param name="key">The JSON object key.</param>
        /// <returns>The converted value, or the default value of the type.</returns>
        public static T ValueOrDefault<T>(this JObject obj, string key)
        {
            if (obj == null || obj.IsNull(key))
            {
                return default(T);
            }

            // Conversion failures are swallowed. For example, "abc" read as int yields
            // default(int), which is 0.
            try
            {
                return obj[key].ToObject<T>();
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Converts the <see cref="JObject"/> value specified by the given key to a specified type.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <param name="key">The JSON object key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The converted value, or the default value.</returns>
        public static T ValueOrDefault<T>(this JObject obj, string key, T defaultValue)
        {
            if (obj == null || obj.IsNull(key))
            {
                return defaultValue;
            }

            if (obj.IsNull(key))
            {
                return defaultValue;
            }

            // Conversion failures are swallowed here too, and the caller's default is returned
            // instead.
            try
            {
                return obj[key].ToObject<T>();
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Converts the <see cref="JObject"/> value specified by the given key to a specified type. Performs a case insensitive compare of the propertyName.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <param name="propertyName">The JSON object key. Case insensitive comparison is performed.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The converted value, or the default value.</returns>
        public static T ValueOrDefaultIgnoreCase<T>(this JObject obj, string propertyName, T defaultValue)
        {
            if (null == obj || null == propertyName)
            {
                return defaultValue;
            }

            JToken jToken;
            // The key match ignores case. Unlike ValueOrDefault, conversion exceptions propagate
            // from here, and a JSON null is passed to ToObject instead of producing the default.
            if (obj.TryGetValue(propertyName, StringComparison.OrdinalIgnoreCase, out jToken))
            {
                return jToken.ToObject<T>();
            }

            return defaultValue;
        }

        /// <summary>
        /// Converts the <see cref="JObject"/> value specified by the given key to a string.
        /// </summary>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <param name="key">The JSON object key.</param>
        /// <returns>The string value, or an empty string.</returns>
        public static string ValueOrEmptyString(this JObject obj, string key)
        {
            if (obj == null || obj.IsNull(key))
            {
                return string.Empty;
            }

            // Non-string tokens go through ToObject<string>, so for example the number 5 yields
            // "5".
            return obj.ValueOrDefault<string>(key, string.Empty);
        }

        /// <summary>
        /// The <see cref="JObject"/> keys, if any. Otherwise, returns an empty collection.
        /// </summary>
        /// <param name="obj">The <see cref="JObject"/> instance.</param>
        /// <returns>The keys of the object.</returns>
        public static ICollection<string> Keys(this JObject obj)
        {
            if (obj == null)
            {
                // A null object gets a new, empty collection on each call.
                return new Collection<string>();
            }

            return ((IDictionary<string, JToken>)obj).Keys;
        }
    }
}
