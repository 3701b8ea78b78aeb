/*
 * Json.NET converter that lets values declared as IItem come back as concrete classes. Reading
 * picks a class from the SerializedType string stored in each object and fills it from the JSON.
 * Writing serializes the value declared as IItem. Settings and Serializer are static and built
 * once; they skip nulls, log and swallow errors, and register this converter.
 */
using Finger.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

class ItemConverter : JsonConverter
{
    private static JsonSerializerSettings settings;
    private static JsonSerializer serializer;

    public override bool CanConvert(Type objectType)
    {
        // Matches only the exact interface type, so values declared as concrete classes are
        // serialized without this converter.
        return objectType == typeof(IItem);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        IItem item = null;

        // Loading the object consumes the reader, so Populate later reads from a new reader over
        // the loaded object.
        var obj = JObject.Load(reader);
        var serializedType = obj["SerializedType"]?.Value<string>();

        // Special cases for abstract interface class deserialization
        if (serializedType != null)
        {
            // Matches on full class names, which the tokens' Create methods write into
            // SerializedType. Renaming or moving one of these classes stops saved data from
            // mapping back to it.
            if (serializedType == typeof(ItemToken).FullName)
            {
                item = new ItemToken();
            }
            else if (serializedType == typeof(QuestToken).FullName)
            {
                item = new QuestToken();
            }
            else if (serializedType == typeof(VehicleStatus).FullName)
            {
                item = new VehicleStatus();
            }
            else if (serializedType == typeof(BattlePassItemToken).FullName)
            {
                item = new BattlePassItemToken();
            }
        }
        
        serializer.Populate(obj.CreateReader(), item);
        return item;
    }

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		serializer.Serialize(writer, value, typeof(IItem));
	}

		public static JsonSerializerSettings Settings
    {
        get
        {
            if (settings == null)
            {
                settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                // Each error is logged and marked handled, so deserialization goes on past bad
                // values instead of throwing.
                settings.Error = (sender, args) =>
                {
                    Debug.LogError(args.ErrorContext.Error.Message);
                    args.ErrorContext.Handled = true;
                };
                settings.Converters.Add(new ItemConverter());
            }

            return settings;
        }
    }

    public static JsonSerializer Serializer
    {
        get
        {
            // Created once from Settings and reused after that.
            if(serializer == null)
            {
                serializer = JsonSerializer.Create(Settings);
            }

            return serializer;
        }
    }
}
