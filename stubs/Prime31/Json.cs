// Stand-in for Prime31's Json (no Prime31 here): JSON over Newtonsoft.Json, decoding to JsonObject, JsonArray,
// string, long, double, bool or null, and mapping classes by their public and private fields.
using System;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class Json
	{
		private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFieldResolver(),
			Converters = { new JsonPlainConverter() },
			DateParseHandling = DateParseHandling.None,
			FloatParseHandling = FloatParseHandling.Double,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		private static readonly JsonSerializer s_serializer = JsonSerializer.Create(s_settings);

		/// <summary>Decodes json text into JsonObject, JsonArray, string, long, double, bool or null (null also when the text is not json).</summary>
		public static object decode(string json)
		{
			if (json == null)
				return null;
			try
			{
				return ToPlain(Parse(json));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static T decode<T>(string json)
		{
			return decodeObject<T>(json);
		}

		/// <summary>Fills a T from json text or from an already decoded value (JsonObject, JsonArray, ...).</summary>
		public static T decodeObject<T>(object jsonObject)
		{
			return (T)decodeObject(jsonObject, typeof(T));
		}

		public static object decodeObject(object jsonObject, Type type)
		{
			if (jsonObject == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			var json = jsonObject as string;
			var token = json != null ? Parse(json) : JToken.FromObject(jsonObject, s_serializer);
			return token.ToObject(type, s_serializer);
		}

		public static string encode(object obj)
		{
			return JsonConvert.SerializeObject(obj, s_settings);
		}

		public static string jsonEncode(object obj)
		{
			return encode(obj);
		}

		internal static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				var token = JToken.ReadFrom(reader);
				if (reader.Read())
					throw new JsonReaderException("Additional text after the json value.");
				return token;
			}
		}

		internal static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var obj = new JsonObject();
					foreach (var pair in (JObject)token)
						obj[pair.Key] = ToPlain(pair.Value);
					return obj;
				case JTokenType.Array:
					var array = new JsonArray();
					foreach (var item in (JArray)token)
						array.Add(ToPlain(item));
					return array;
				case JTokenType.Integer:
					var value = ((JValue)token).Value;
					if (value is BigInteger)
						return (double)(BigInteger)value;
					return Convert.ToInt64(value);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
