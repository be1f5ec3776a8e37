// Stand-in for TinyJson, the JSON library the bill-pay model library (002_Prism/src/Prism/Utilities/JsonUtility.cs,
// Models/Fee.cs, Models/ExpirationDate.cs, Models/Requests/Mixpanel*.cs) is written against; it is not served here.
// Only the members those callers use: a token tree read from JSON text, a writer, and [JsonProperty] names.
// Parsing and writing are handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace TinyJson
{
    public enum JsonTokenType
    {
        Array,
        Object,
        Null,
        Boolean,
        DateTime,
        Double,
        Integer,
        String
    }

    /// <summary>
    /// One value of a parsed JSON document. JSON has no date type, so dates arrive as String tokens.
    /// </summary>
    public sealed class JsonToken
    {
        readonly JsonElement element;
        List<JsonToken> children;
        Dictionary<string, JsonToken> dictionary;

        public JsonToken(JsonElement element)
        {
            this.element = element;
            Type = GetType(element);
        }

        public JsonTokenType Type { get; }

        /// <summary>The items of an array, or the values of an object in document order.</summary>
        public IList<JsonToken> Children
        {
            get
            {
                if (children == null)
                {
                    children = new List<JsonToken>();

                    if (Type == JsonTokenType.Array)
                    {
                        foreach (var item in element.EnumerateArray())
                            children.Add(new JsonToken(item));
                    }
                    else if (Type == JsonTokenType.Object)
                    {
                        children.AddRange(Dictionary.Values);
                    }
                }

                return children;
            }
        }

        /// <summary>The members of an object by key; empty for any other token. A repeated key keeps its last value.</summary>
        public IDictionary<string, JsonToken> Dictionary
        {
            get
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<string, JsonToken>();

                    if (Type == JsonTokenType.Object)
                    {
                        foreach (var property in element.EnumerateObject())
                            dictionary[property.Name] = new JsonToken(property.Value);
                    }
                }

                return dictionary;
            }
        }

        public int Count => Type == JsonTokenType.Object ? Dictionary.Count : Children.Count;

        /// <summary>The value under key, or null when the object has no such key.</summary>
        public JsonToken SelectToken(string key) => Dictionary.TryGetValue(key, out var token) ? token : null;

        public T Value<T>() => element.Deserialize<T>();

        public override string ToString() => element.GetRawText();

        static JsonTokenType GetType(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Array:
                    return JsonTokenType.Array;
                case JsonValueKind.Object:
                    return JsonTokenType.Object;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return JsonTokenType.Boolean;
                case JsonValueKind.String:
                    return JsonTokenType.String;
                case JsonValueKind.Number:
                    var raw = element.GetRawText();
                    return raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out _)
                        ? JsonTokenType.Integer
                        : JsonTokenType.Double;
                default:
                    return JsonTokenType.Null;
            }
        }
    }

    public static class JsonParser
    {
        /// <summary>Parses JSON text into a token tree; T names the type the caller will fill and is not needed here.</summary>
        public static JsonToken FromJsonToToken<T>(this string json)
        {
            using (var document = JsonDocument.Parse(json))
            {
                return new JsonToken(document.RootElement.Clone());
            }
        }
    }

    public static class JSONWriter
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseJsonPropertyNames } }
        };

        public static string ToJson(object item)
        {
            return item == null ? "null" : JsonSerializer.Serialize(item, item.GetType(), Options);
        }

        static void UseJsonPropertyNames(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
                return;

            foreach (var property in typeInfo.Properties)
            {
                var attribute = (property.AttributeProvider as MemberInfo)?.GetCustomAttribute<JsonPropertyAttribute>();

                if (!string.IsNullOrEmpty(attribute?.PropertyName))
                    property.Name = attribute.PropertyName;
            }
        }
    }

    /// <summary>Names the JSON key a property is written and read under.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonPropertyAttribute : Attribute
    {
        public JsonPropertyAttribute() { }

        public JsonPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }
}
