/*
 * Small contracts for objects that parse themselves, expose a network or a provider, or persist
 * through a named store file.
 */
using System;
using System.Xml;

namespace MW.Core
{
	public interface IParsable
	{
		void Parse();
	}

	public interface IProtocolable
	{
		MW.Core.Net.Network Network { get; }
	}

	public interface IProvider
	{
		Provider Provider { get; }
	}

	public interface IStorable
	{
		string StoreFileName { get; }

		void Save();

		void Load();
	}

	/// <summary>
	/// Reads and writes an object through XmlTextWriter and XmlTextReader.
	/// </summary>
	public interface IXmlSerializable
	{
		void ToXml(XmlTextWriter writer);

		void FromXml(XmlTextReader reader);
	}
}
