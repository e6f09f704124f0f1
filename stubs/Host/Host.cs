// Stand-in for the host PC program that receives the scanner's records over the raw-data link.
// It is not the real host: it prints each record on standard output and answers as the real
// host would (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Host
{
    internal static class Program
    {
        // Number of fields after the program name, for each program.
        private static readonly Dictionary<string, int> FieldCounts = new Dictionary<string, int>
        {
            { "RO", 4 }, { "PO", 3 }, { "RECEIVING", 3 }, { "INVENTORY", 2 }, { "ADJINV", 3 },
            { "TOOL", 3 }, { "BARCODECONVERSION", 1 }, { "UPDATE", 0 }
        };

        private const byte STX = 2;
        private static readonly HashSet<string> toolsOut = new HashSet<string>();
        private static readonly object outputLock = new object();
        private static string updateFile;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--update")
            {
                updateFile = args[1];
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: Host.exe [--update FILE]");
                return 2;
            }

            string address = Environment.GetEnvironmentVariable("HOST_ADDRESS");
            if (string.IsNullOrEmpty(address))
            {
                address = "localhost:5100";
            }
            int colon = address.LastIndexOf(':');
            string hostName = address.Substring(0, colon);
            int port = int.Parse(address.Substring(colon + 1));
            IPAddress ip;
            if (hostName == "localhost")
            {
                ip = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(hostName, out ip))
            {
                ip = Dns.GetHostAddresses(hostName)[0];
            }

            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Console.Error.WriteLine("Host listening on " + ip + ":" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        // Reads one connection until the scanner closes it.
        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    bool inRecord = false;
                    List<string> fields = new List<string>();
                    List<byte> line = new List<byte>();
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i++)
                        {
                            // An STX always starts a new record; bytes outside a record are ignored.
                            byte b = buffer[i];
                            if (b == STX)
                            {
                                inRecord = true;
                                fields.Clear();
                                line.Clear();
                            }
                            else if (inRecord && b == '\n')
                            {
                                if (line.Count > 0 && line[line.Count - 1] == '\r')
                                {
                                    line.RemoveAt(line.Count - 1);
                                }
                                fields.Add(Encoding.ASCII.GetString(line.ToArray()));
                                line.Clear();
                                inRecord = !TakeField(stream, fields);
                            }
                            else if (inRecord)
                            {
                                line.Add(b);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Host connection error: " + ex.Message);
            }
        }

        // Called after each complete line; returns true when the record is finished (answered
        // or rejected), so that further lines are ignored until the next STX.
        private static bool TakeField(NetworkStream stream, List<string> fields)
        {
            string program = fields[0];
            int count;
            if (!FieldCounts.TryGetValue(program, out count))
            {
                Console.Error.WriteLine("Host: unknown program '" + program + "'");
                Answer(stream, "#?\r");
                return true;
            }
            if (fields.Count < count + 1)
            {
                return false;
            }

            if (program == "UPDATE")
            {
                SendUpdate(stream);
                return true;
            }

            string reply = "##\r";
            if (program == "TOOL")
            {
                lock (toolsOut)
                {
                    string tool = fields[3];
                    if (fields[2] == "2" && !toolsOut.Add(tool))
                    {
                        reply = "#1\r";
                    }
                    else if (fields[2] == "1" && !toolsOut.Remove(tool))
                    {
                        reply = "#2\r";
                    }
                }
            }
            lock (outputLock)
            {
                Console.Out.WriteLine(string.Join("\t", fields));
                Console.Out.Flush();
            }
            Answer(stream, reply);
            return true;
        }

        private static void SendUpdate(NetworkStream stream)
        {
            if (updateFile == null)
            {
                Console.Error.WriteLine("Host: UPDATE asked, but no --update FILE was given");
                Answer(stream, "#?\r");
                return;
            }
            byte[] data = File.ReadAllBytes(updateFile);
            Console.Error.WriteLine("Host: sending update " + updateFile + " (" + data.Length + " bytes)");
            Answer(stream, "#" + Path.GetFileName(updateFile) + "\r#" + data.Length + "\r");
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private static void Answer(NetworkStream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
