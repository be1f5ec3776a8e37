/*
 * Converts between JSON and .NET objects. Writing is handed to TinyJson's JSONWriter. Reading
 * parses text into a JsonToken tree and then walks it with reflection, filling an existing object
 * recursively. Array and object tokens create nested instances: arrays are sized to the token
 * count, and other types use their parameterless constructor. Scalar tokens are read as bool,
 * DateTime, decimal, long or string, then coerced to the target member type by ChangeType, which
 * also handles nullable types, enums, base64 byte[] and two JSON date text forms.
 */
using System;
using TinyJson;
using System.IO;
using System.Linq;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;


namespace Prism.Utilities
{
    public static class JsonUtility
    {
        delegate object ObjectActivator();


        static Dictionary<Type, ObjectActivator> activators = new Dictionary<Type, ObjectActivator>();


        /// <summary>
        /// The text becomes a token tree that is applied to a fresh T. T must suit the top-level
        /// token: a list type such as List&lt;X&gt; for a JSON array (arrays have no parameterless
        /// constructor), and a class or dictionary for a JSON object.
        /// </summary>
        public static T Deserialize<T>(string data)
            where T : new()
        {
            var item = new T();
            var token = data.FromJsonToToken<T>();
            Deserialize(item, token);

            return item;
        }

        public static T Deserialize<T>(byte[] data)
            where T : new()
        {
            return Deserialize<T>(new MemoryStream(data));
        }

        public static T Deserialize<T>(Stream stream)
            where T : new()
        {
            // Disposing the reader also closes the stream passed in, so the caller can't read it
            // afterwards.
            using (var reader = new StreamReader(stream))
            {
                return Deserialize<T>(reader.ReadToEnd());
            }
        }

        public static string Serialize(object obj)
        {
            return global::TinyJson.JSONWriter.ToJson(obj);
        }

        public static void Serialize(Stream stream, object obj)
        {
            // The writer closes the stream once the JSON is written, so the stream can't be used
            // again by the caller.
            using (var writer = new StreamWriter(stream))
            {
                var data = JSONWriter.ToJson(obj);
                writer.Write(data);
            }
        }

        /// <summary>
        /// Fills an existing object in place from a token. An array token needs item to be an
        /// IList, arrays included. An object token needs item to be either an IDictionary or an
        /// object populated through its properties.
        /// </summary>
        public static void Deserialize(object item, JsonToken token)
        {
            switch (token.Type)
            {
                case JsonTokenType.Array:
                    var tokens = token.Children;

                    // An empty JSON array leaves item untouched, so no cast or element-type lookup
                    // happens and any non-list item passes silently.
                    if (tokens.Count() > 0)
                    {
                        var list = (IList)item;
                        var listType = GetListType(list);


                        for (var i = 0; i < tokens.Count(); i++)
                        {
                            var itemToken = tokens[i];

                            // Nested objects and arrays are created new for each element and
                            // filled recursively before being stored. Scalars are converted
                            // directly to the element type.
                            if (itemToken.Type == JsonTokenType.Object
                             || itemToken.Type == JsonTokenType.Array)
                            {
                                var itemInstance = GetOrCreateInstance(listType, itemToken);
                                Deserialize(itemInstance, itemToken);
                                // For arrays the element is assigned at index i. Growable lists
                                // append instead, so existing items stay and the new ones follow
                                // them.
                                AddOrSet(list, listType, itemInstance, i);
                            }
                            else
                            {
                                AddOrSet(list, listType, Deserialize(itemToken), i);
                            }
                        }
                    }
                    break;
                case JsonTokenType.Object:
                    var dictionary = token.Dictionary;
                    var type = item.GetType();

                    // Dictionary targets receive every key; any other type gets only the keys that
                    // match a public property's [JsonProperty] name or, failing that, its own name
                    // exactly.
                    if (item is IDictionary dict)
                    {
                        // Value type comes from the dictionary's IDictionary<,> interface and is
                        // used only to convert scalar values.
                        var valueType = GetDictionaryValueType(dict);

                        foreach (var key in dictionary.Keys)
                        {
                            var itemToken = token.SelectToken(key);

                            // A JSON null is stored under its key as null. Add throws if the
                            // target already holds a key, so the dictionary should start empty.
                            if (itemToken.Type == JsonTokenType.Null)
                            {
                                dict.Add(key, null);
                            }
                            else
                            {
                                if (itemToken.Type == JsonTokenType.Object
                                 || itemToken.Type == JsonTokenType.Array)
                                {
                                    // Nested values are created from the dictionary's second
                                    // generic argument, e.g. Dictionary<string, List<int>> makes a
                                    // new List<int>.
                                    var itemInstance = GetOrCreateInstance(type, dict, itemToken);
                                    Deserialize(itemInstance, itemToken);
                                    dict.Add(key, itemInstance);
                                }
                                else
                                {
                                    AddOrSet(dict, valueType, key, Deserialize(itemToken));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var key in dictionary.Keys)
                        {
                            var itemToken = token.SelectToken(key);

                            // Null values are skipped, so the property keeps its current value
                            // instead of being cleared.
                            if (itemToken.Type != JsonTokenType.Null)
                            {
                                var property = type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == key)
                                    ?? type.GetProperty(key);

                                if (property != null)
                                {
                                    if (itemToken.Type == JsonTokenType.Object
                                     || itemToken.Type == JsonTokenType.Array)
                                    {
                                        // Nested objects and arrays are filled through
                                        // GetOrCreateInstance, which either assigns a new instance
                                        // or reuses the current one.
                                        Deserialize(
                                            GetOrCreateInstance(property, item, itemToken),
                                            itemToken);
                                    }
                                    else if (property.CanWrite)
                                    {
                                        // Scalars are written only when the property has a setter,
                                        // so read-only scalar properties keep their values.
                                        Set(item, property, Deserialize(itemToken));
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    // Scalar tokens at the top level end here. Scalars are handled only as array
                    // elements or member values, through the private overload below.
                    throw new NotSupportedException($"JToken.Type {token.Type} is not supported.");
            }
        }

        /// <summary>
        /// Turns a scalar token into a boxed .NET value, which ChangeType later converts to the
        /// member type.
        /// </summary>
        static object Deserialize(JsonToken token)
        {
            switch (token.Type)
            {
                case JsonTokenType.Boolean:
                    return token.Value<bool>();
                case JsonTokenType.DateTime:
                    return token.Value<DateTime>();
                case JsonTokenType.Double:
                    // JSON decimals are read as decimal, so amounts of money keep every digit
                    // before conversion to the target type.
                    return token.Value<decimal>();
                case JsonTokenType.Integer:
                    // Integers come back as long and JSON decimals as decimal. Narrowing to int,
                    // double and similar types happens in ChangeType, which throws when a value
                    // doesn't fit.
                    return token.Value<long>();
                case JsonTokenType.String:
                    return token.Value<string>();
                case JsonTokenType.Null:
                    return null;
                default:
                    throw new NotSupportedException($"JsonTokenType {token.Type} is not supported.");
            }
        }

        /// <summary>
        /// A writable property gets a freshly created instance assigned before filling. A read-only
        /// property is filled in place through its getter, so its value must already be non-null.
        /// </summary>
        static object GetOrCreateInstance(PropertyInfo property, object item, JsonToken token)
        {
            if (property.CanWrite)
            {
                var value = GetOrCreateInstance(property.PropertyType, token);
                property.SetValue(item, value);

                return value;
            }
            else
            {
                return property.GetValue(item);
            }
        }

        /// <summary>
        /// Reads the value type from the dictionary type's own generic arguments. Only a type with
        /// exactly two generic arguments works; a non-generic subclass or one with a different
        /// count throws.
        /// </summary>
        static object GetOrCreateInstance(Type type, IDictionary dict, JsonToken token)
        {
            var genericArguments = type.GetGenericArguments();

            if (genericArguments.Length == 2)
            {
                return GetOrCreateInstance(genericArguments[1], token);
            }

            throw new NotSupportedException("IDictionary<> not supported.");
        }

        static object GetOrCreateInstance(Type type, JsonToken token)
        {
            if (type.IsArray)
            {
                // Arrays are preallocated to the token's element count so that AddOrSet's
                // fixed-size branch can assign by index.
                return Array.CreateInstance(type.GetElementType(), token.Count);
            }

            // Every other type needs a public parameterless constructor.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Non-generic dictionaries such as Hashtable implement only IDictionary, so they fail
        /// here.
        /// </summary>
        static Type GetDictionaryValueType(IDictionary dict)
        {
            foreach (var type in dict.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return type.GenericTypeArguments[1];
                }
            }

            throw new NotSupportedException("Dictionary does not implement IDictionary<>");
        }

        /// <summary>
        /// Arrays report their element type directly. Other lists must implement IList&lt;&gt;, and
        /// the first such interface found decides the element type.
        /// </summary>
        static Type GetListType(IList list)
        {
            var type = list.GetType();

            if (type.IsArray)
            {
                return type.GetElementType();
            }

            foreach (var interfaceType in type.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return interfaceType.GenericTypeArguments[0];
                }
            }

            throw new NotSupportedException("List does not implement IList<>");
        }

        static IEnumerable GetListEnumerator(object value, Type type)
        {
            if (type.IsArray)
            {
                return (IEnumerable)value;
            }

            foreach (var interfaceType in type.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return (IEnumerable)value;
                }
            }

            return null;
        }


        static void AddOrSet(IDictionary dict, Type dictValueType, string key, object item)
        {
            dict.Add(key, ChangeType(dictValueType, item));
        }

        static void AddOrSet(IList list, Type listType, object item, int index)
        {
            // Fixed-size lists, meaning the preallocated arrays, are written at the element's
            // index. Other lists append.
            if (list.IsFixedSize)
            {
                list[index] = ChangeType(listType, item);
            }
            else
            {
                list.Add(ChangeType(listType, item));
            }
        }

        static void Set(object item, PropertyInfo property, object value)
        {
            property.SetValue(
                item,
                ChangeType(property.PropertyType, value));
        }

        static object ChangeType(Type type, object value)
        {
            // A Nullable<X> target is converted as X, and the boxed X can then be assigned to the
            // nullable member.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GenericTypeArguments[0];
            }

            if (type.IsEnum)
            {
                // An enum arrives as its number or as its name.
                return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            }
            else if (type == typeof(byte[]))
            {
                // A byte[] member is expected as base64 text. Any other token type fails on the
                // string cast.
                return Convert.FromBase64String((string)value);
            }
            else if (type == typeof(DateTime))
            {
                // A DateTime token is already a date; only text is parsed below.
                if (value is DateTime dateValue)
                    return dateValue;

                // Any value that is neither a DateTime nor a string fails this cast. Accepted text
                // is either the /Date(...)/ form or ISO 8601.
                var json = (string)value;
                // Support .NET style JSON date format: /Date(1420070400000-0800)/
                if (json.StartsWith("/Date(") && json.EndsWith(")/"))
                {
                    // Drop fixed .NET tokens
                    json = json.Substring("/Date(".Length, json.Length - "/Date()/".Length);

                    // Check for offset. !Assumes ISO 8601 offsets (4 digits required)!
                    var offsetIndex = json.IndexOf('+', 1);
                    // The search starts at index 1 so that the minus sign of a negative
                    // millisecond count isn't taken for an offset. Example: "-1000" finds no sign
                    // after the first character and is parsed whole.
                    if (offsetIndex == -1)
                        offsetIndex = json.IndexOf('-', 1);

                    // Truncate offset if it exists
                    if (offsetIndex != -1)
                        json = json.Substring(0, offsetIndex);
                    // The date is UTC
                    if (long.TryParse(
                        json, 
                        NumberStyles.AllowLeadingSign, 
                        CultureInfo.InvariantCulture, 
                        out long ticks))
                    {
                        // Milliseconds are scaled to ticks at 10,000 per millisecond and shifted
                        // by a fixed tick offset. Example: a body of 1000+0100 keeps "1000", which
                        // gives 10,000,000 ticks plus the offset. The dropped offset is never
                        // applied.
                        var utcTicks = (ticks * TimeSpan.TicksPerMillisecond) + 621355968000000000;
                        var dateTime = new DateTime(utcTicks, DateTimeKind.Utc);

                        return dateTime;
                    }
                }
                else if (DateTime.TryParseExact(
                     json, 
                     "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", 
                     CultureInfo.InvariantCulture, 
                     DateTimeStyles.RoundtripKind, 
                     out DateTime date))
                {
                    // This branch covers ISO 8601 text with up to seven fraction digits.
                    // RoundtripKind makes a trailing Z Utc, converts an explicit offset to Local,
                    // and leaves no zone Unspecified.
                    return date;
                }

                // Text in neither form ends here, as does a /Date()/ body whose number doesn't
                // parse.
                throw new Exception("Date format not supported.");
            }

            // Every other target goes through Convert.ChangeType, which converts a long into an
            // int member, for example. It throws on overflow, and on null when the target is a
            // value type.
            return Convert.ChangeType(value, type);
        }
    }
}
