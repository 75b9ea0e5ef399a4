using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// One SQL Server instance as the SQL Server Browser service (UDP 1434) announces it; Seek is
    /// the fallback of SQLUtils.GetInstances when the enumerator finds nothing.
    /// </summary>
    public class SqlServerInfo
    {
        public string ServerName { get; set; }
        public string InstanceName { get; set; }
        public bool IsClustered { get; set; }
        public string Version { get; set; }

        private const int BROWSER_PORT = 1434;
        private const int WAIT_MS = 3000;

        /// <summary>
        /// Broadcasts the browser request (0x02) and collects the answers that arrive within the
        /// wait time.
        /// </summary>
        public static SqlServerInfo[] Seek()
        {
            var result = new List<SqlServerInfo>();
            using (var udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                udp.Client.ReceiveTimeout = WAIT_MS;
                udp.Send(new byte[] { 0x02 }, 1, new IPEndPoint(IPAddress.Broadcast, BROWSER_PORT));

                var end = DateTime.Now.AddMilliseconds(WAIT_MS);
                while (DateTime.Now < end)
                {
                    byte[] answer;
                    try
                    {
                        var remote = new IPEndPoint(IPAddress.Any, 0);
                        answer = udp.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    // 0x05, length (2 bytes), then "ServerName;X;InstanceName;Y;IsClustered;No;Version;Z;...;;" per instance.
                    if (answer.Length > 3 && answer[0] == 0x05)
                        result.AddRange(Parse(Encoding.ASCII.GetString(answer, 3, answer.Length - 3)));
                }
            }
            return result.ToArray();
        }

        internal static List<SqlServerInfo> Parse(string response)
        {
            var list = new List<SqlServerInfo>();
            foreach (string instance in response.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string[] parts = instance.Split(';');
                for (int i = 0; i + 1 < parts.Length; i += 2)
                    values[parts[i]] = parts[i + 1];

                string v;
                if (!values.TryGetValue("ServerName", out v))
                    continue;
                list.Add(new SqlServerInfo
                {
                    ServerName = v,
                    InstanceName = values.TryGetValue("InstanceName", out v) ? v : "",
                    IsClustered = values.TryGetValue("IsClustered", out v) && v == "Yes",
                    Version = values.TryGetValue("Version", out v) ? v : ""
                });
            }
            return list;
        }
    }
}
