// Stand-in for the access-control application that the data-flow advice (AccessControlAspectDataFlow) is woven into:
// an application with a security level that writes and reads its data with a BinaryFormatter.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Node;

namespace AccessControl
{
	public class MainApplication
	{
		public int SecurityLevel { get; set; }

		public void SerializeData(Stream stream, Data data)
		{
			new BinaryFormatter().Serialize(stream, data);
		}

		public Data DeserializeData(Stream stream)
		{
			return (Data)new BinaryFormatter().Deserialize(stream);
		}
	}
}

namespace Node
{
	[Serializable]
	public class Data
	{
		public Data(string information)
		{
			Information = information;
		}

		public string Information { get; private set; }
	}
}
