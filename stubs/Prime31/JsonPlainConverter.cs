// Stand-in part of Prime31's Json (no Prime31 here): reads a value typed `object` as decode() gives it.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	internal class JsonPlainConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return Json.ToPlain(JToken.Load(reader));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
