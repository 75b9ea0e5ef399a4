// Stand-in for the SAP web-service host: starts the stand-in server on its own.
// SAPServer.exe <port> <user> <password> [deliveries.xml]
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace SAPServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("SAPServer.exe <port> <user> <password> [deliveries.xml]");
                return;
            }
            string file = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "deliveries.xml");
            using (SAPServer server = new SAPServer(args[1], args[2], int.Parse(args[0])))
            using (FileStream fs = File.OpenRead(file))
            {
                server.Deliveries.AddRange((List<Delivery>)new XmlSerializer(typeof(List<Delivery>), new XmlRootAttribute("Deliveries")).Deserialize(fs));
                server.Start();
                Console.WriteLine("SAP stand-in with " + server.Deliveries.Count + " deliveries at " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
