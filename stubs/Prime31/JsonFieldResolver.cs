// Stand-in part of Prime31's Json (no Prime31 here): maps a class by all its instance fields, public and private,
// naming an auto-property's hidden field after the property.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Prime31
{
	internal class JsonFieldResolver : DefaultContractResolver
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Newtonsoft's default resolver maps public fields and properties; this one takes every
		/// instance field, private and inherited too, skipping delegates and names a derived class
		/// already took.
		/// </summary>
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			var names = new HashSet<string>();
			for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (var field in type.GetFields(Fields))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType) || !names.Add(NameOf(field)))
						continue;
					members.Add(field);
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			property.PropertyName = NameOf(member);
			property.Readable = true;
			property.Writable = true;
			return property;
		}

		private static string NameOf(MemberInfo member)
		{
			var name = member.Name;
			if (name.StartsWith("<") && name.EndsWith(">k__BackingField"))
				return name.Substring(1, name.IndexOf('>') - 1);
			return name;
		}
	}
}
