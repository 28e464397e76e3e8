using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;

namespace Encryption.Aspect.ChangeClientCommunication
{   
    public class ChangeClientCommunicationAspect
    {
        private static TcpClient tcpServer;
        private static StreamWriter swSender;
        private static StreamReader srReceiver;
        private static Boolean ACKSended = false;

        //deze functie initialiseert de communicatie
        private static void Connect()
        {
            Console.Out.WriteLine("Connecting the client aspect");
            XmlDocument xmlDoc = new XmlDocument(); //* create an xml document object.
            xmlDoc.Load("aspect.config"); //* load the XML document from the directory.
            // SelectSingleNode returns null when the node is missing, so a config without ip or
            // port fails here.
            String ip = xmlDoc.SelectSingleNode("//config/ip").InnerText;
            String port = xmlDoc.SelectSingleNode("//config/port").InnerText;
            //client wordt hier aangemaakt
            tcpServer = new TcpClient();
            tcpServer.Connect(IPAddress.Parse(ip), Int32.Parse(port));
            Console.Out.WriteLine("Connected to " + ip + ":" + port);
            //server antwoord met deze sender en receiver
            swSender = new StreamWriter(tcpServer.GetStream());
            srReceiver = new StreamReader(tcpServer.GetStream());
        }




        public static object ChangeCommunication(String ns, String cl, String member, Interfaces.TypeOfMembers type,
          Interfaces.JPoint jp, Interfaces.Time time, Type ResultType, Object ResultVal, Interfaces.Param[] Params,
          Object OBJECT_THIS, Interfaces.IReflection ir)
        {
            if (time == Interfaces.Time.BEFORE)
            {
                // The acknowledgement goes out only once per process because ACKSended is static.
                // It is sent on the intercepted client's own swSender field, found by reflection,
                // before the hooked writer or reader is returned.
                if (!ACKSended)
                {
                    Type myType = OBJECT_THIS.GetType();
                    FieldInfo[] fields = myType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (fields[i].Name.Equals("swSender"))
                        {
                            StreamWriter sender = (StreamWriter)fields[i].GetValue(OBJECT_THIS);
                            sender.WriteLine("\n");
                            sender.Flush();
                            // The flag is set only when a field named swSender exists. Without
                            // one, every BEFORE call searches again.
                            ACKSended = true;
                        }
                    }
                }

                //originele communicatie wordt gehaald
                if (member.Equals("GetSwSender")) {
                    // The connection is opened lazily on the first GetSwSender or GetSrReceiver
                    // call, and that one call sets both swSender and srReceiver, so checking
                    // swSender also covers the reader.
                    if (swSender == null) Connect();
                    return swSender;
                }   

                if (member.Equals("GetSrReceiver"))
                {
                    if (swSender == null) Connect();
                    return srReceiver;
                }
            }
            // Non-BEFORE calls and other members get 1, not a stream.
            return 1;
        }
    }
}
