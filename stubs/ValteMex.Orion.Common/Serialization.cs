// Stand-in for the maker's ValteMex.Orion.Common serialization helpers, on DataContractSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace ValteMex.Orion.Common
{
	public static class SerializationHelper
	{
		public static void ToXmlStream<T>(T value, IEnumerable<Type> knownTypes, bool indent, Stream stream)
		{
			var serializer = new DataContractSerializer(typeof(T), knownTypes);
			using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = indent, CloseOutput = false }))
			{
				serializer.WriteObject(writer, value);
			}
		}

		public static T FromXmlStream<T>(Stream stream, IEnumerable<Type> knownTypes)
		{
			var serializer = new DataContractSerializer(typeof(T), knownTypes);
			return (T)serializer.ReadObject(stream);
		}
	}

	/// <summary>
	/// Serializes data contracts to XML text. Types that the declared contract does not know
	/// are written under their full name and assembly, so that they can be read back.
	/// </summary>
	public static class ContractSerializer
	{
		public static string ToXmlString<T>(T value)
		{
			using (var text = new StringWriter())
			{
				using (var writer = XmlWriter.Create(text))
				{
					CreateSerializer(typeof(T)).WriteObject(writer, value);
				}
				return text.ToString();
			}
		}

		public static T FromXmlString<T>(string xml)
		{
			using (var reader = XmlReader.Create(new StringReader(xml)))
			{
				return (T)CreateSerializer(typeof(T)).ReadObject(reader);
			}
		}

		private static DataContractSerializer CreateSerializer(Type type)
		{
			return new DataContractSerializer(type, new DataContractSerializerSettings { DataContractResolver = new TypeNameResolver() });
		}

		private class TypeNameResolver : DataContractResolver
		{
			public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
			{
				if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
					return true;

				var dictionary = new XmlDictionary();
				typeName = dictionary.Add(type.FullName);
				typeNamespace = dictionary.Add(type.Assembly.FullName);
				return true;
			}

			public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
			{
				return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null)
					?? Type.GetType(typeName + ", " + typeNamespace);
			}
		}
	}
}
