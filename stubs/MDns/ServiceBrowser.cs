// Stand-in for the Tmds.MDns service browser, which no package registry serves. A small mDNS
// browser on the loopback interface only: it joins 224.0.0.251 on 127.0.0.1, sends one PTR query
// for the service type, reads the PTR/SRV/TXT/A records of every answer or announcement and raises
// ServiceAdded for each. MDnsWire also builds the answers, for the station stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tmds.MDns
{
    /// <summary>
    /// ServiceBrowser.StartBrowse keeps the type and the caller's context, opens the loopback
    /// socket, starts a background thread on Receive and sends the PTR query. Receive hands each
    /// datagram to MDnsWire.ParseAnswers and skips any that reads past the buffer. Each PTR record
    /// for the browsed type becomes a ServiceAnnouncement, filled in from the SRV, TXT and A
    /// records of the same message. StopBrowse closes the socket, and the resulting exception ends
    /// the loop.
    /// </summary>
    public class ServiceAnnouncement
    {
        public string Instance { get; internal set; }
        public string Hostname { get; internal set; }
        public string Domain { get; internal set; }
        public string Type { get; internal set; }
        public ushort Port { get; internal set; }
        public IList<string> Txt { get; internal set; } = new List<string>();
        public IList<IPAddress> Addresses { get; internal set; } = new List<IPAddress>();
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement) { Announcement = announcement; }

        public ServiceAnnouncement Announcement { get; }
    }

    public class ServiceBrowser
    {
        private Socket socket;
        private string browsedType;
        private SynchronizationContext context;

        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;

        /// <summary>Browses for the type; with useSynchronizationContext the events come on the caller's context.</summary>
        public void StartBrowse(string serviceType, bool useSynchronizationContext)
        {
            browsedType = serviceType;
            context = useSynchronizationContext ? SynchronizationContext.Current : null;
            socket = MDnsWire.OpenLoopbackSocket();
            new Thread(Receive) { IsBackground = true, Name = "mDNS browser" }.Start(socket);
            MDnsWire.Send(socket, MDnsWire.BuildQuery(serviceType));
        }

        public void StopBrowse()
        {
            socket?.Close();
            socket = null;
        }

        private void Receive(object state)
        {
            var receiving = (Socket)state;
            var buffer = new byte[9000];
            while (true)
            {
                int length;
                try
                {
                    length = receiving.Receive(buffer);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                List<MDnsWire.Record> records;
                try
                {
                    records = MDnsWire.ParseAnswers(buffer, length);
                }
                catch (IndexOutOfRangeException)
                {
                    continue;
                }
                foreach (var announcement in MDnsWire.Announcements(records, browsedType))
                {
                    var args = new ServiceAnnouncementEventArgs(announcement);
                    // Every announcement received raises ServiceAdded again, repeats of a known
                    // service included, and there are no ServiceChanged or ServiceRemoved events;
                    // Tmds.MDns keeps track of the services it has seen and raises those other
                    // events when a service changes or goes away.
                    if (context != null) context.Post(_ => ServiceAdded?.Invoke(this, args), null);
                    else ServiceAdded?.Invoke(this, args);
                }
            }
        }
    }

    /// <summary>The few mDNS (DNS message) records the browser reads and the station stand-in writes.</summary>
    public static class MDnsWire
    {
        public const int Port = 5353;
        public static readonly IPAddress Group = IPAddress.Parse("224.0.0.251");
        private const ushort A = 1, PTR = 12, TXT = 16, SRV = 33, IN = 1;

        public class Record
        {
            public string Name;
            public ushort Type;
            public byte[] Message;
            public int DataOffset;
            public int DataLength;
        }

        /// <summary>A UDP socket on port 5353 that takes part in the group on the loopback interface only.</summary>
        public static Socket OpenLoopbackSocket()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, Port));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, IPAddress.Loopback));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
            return socket;
        }

        public static void Send(Socket socket, byte[] message) => socket.SendTo(message, new IPEndPoint(Group, Port));

        public static byte[] BuildQuery(string serviceType)
        {
            var message = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            WriteName(message, serviceType + ".local");
            WriteUShort(message, PTR);
            WriteUShort(message, IN);
            return message.ToArray();
        }

        /// <summary>An answer with the service's PTR, SRV, TXT and A records.</summary>
        public static byte[] BuildAnnouncement(string instance, string serviceType, string host, ushort port, IEnumerable<string> txt, IPAddress address)
        {
            var typeName = serviceType + ".local";
            var instanceName = instance + "." + typeName;
            var hostName = host + ".local";
            var message = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 4, 0, 0, 0, 0 };
            WriteRecord(message, typeName, PTR, data => WriteName(data, instanceName));
            WriteRecord(message, instanceName, SRV, data => { WriteUShort(data, 0); WriteUShort(data, 0); WriteUShort(data, port); WriteName(data, hostName); });
            WriteRecord(message, instanceName, TXT, data =>
            {
                foreach (var entry in txt.Select(Encoding.UTF8.GetBytes)) { data.Add((byte)entry.Length); data.AddRange(entry); }
            });
            WriteRecord(message, hostName, A, data => data.AddRange(address.GetAddressBytes()));
            return message.ToArray();
        }

        /// <summary>True when the message is a query for the PTR records of the service type.</summary>
        public static bool IsQueryFor(byte[] message, int length, string serviceType)
        {
            if (length < 12 || (message[2] & 0x80) != 0) return false;
            int offset = 12;
            for (int i = 0; i < ReadUShort(message, 4); i++)
            {
                var name = ReadName(message, ref offset);
                var type = ReadUShort(message, offset);
                offset += 4;
                if ((type == PTR || type == 255) && string.Equals(name, serviceType + ".local", StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static List<Record> ParseAnswers(byte[] message, int length)
        {
            var records = new List<Record>();
            if (length < 12 || (message[2] & 0x80) == 0) return records;
            int offset = 12;
            for (int i = 0; i < ReadUShort(message, 4); i++)
            {
                ReadName(message, ref offset);
                offset += 4;
            }
            int count = ReadUShort(message, 6) + ReadUShort(message, 8) + ReadUShort(message, 10);
            for (int i = 0; i < count; i++)
            {
                var record = new Record { Name = ReadName(message, ref offset), Type = ReadUShort(message, offset), Message = message };
                record.DataLength = ReadUShort(message, offset + 8);
                record.DataOffset = offset + 10;
                offset = record.DataOffset + record.DataLength;
                if (offset > length) break;
                records.Add(record);
            }
            return records;
        }

        /// <summary>One announcement for each PTR record of the service type, with what the other records tell of it.</summary>
        public static IEnumerable<ServiceAnnouncement> Announcements(List<Record> records, string serviceType)
        {
            var typeName = serviceType + ".local";
            foreach (var ptr in records.Where(r => r.Type == PTR && string.Equals(r.Name, typeName, StringComparison.OrdinalIgnoreCase)))
            {
                int offset = ptr.DataOffset;
                var instanceName = ReadName(ptr.Message, ref offset);
                var announcement = new ServiceAnnouncement { Type = serviceType, Domain = "local", Instance = instanceName.Split('.')[0] };
                foreach (var srv in records.Where(r => r.Type == SRV && r.Name == instanceName))
                {
                    announcement.Port = ReadUShort(srv.Message, srv.DataOffset + 4);
                    int hostOffset = srv.DataOffset + 6;
                    var host = ReadName(srv.Message, ref hostOffset);
                    announcement.Hostname = host.EndsWith(".local") ? host.Substring(0, host.Length - 6) : host;
                    foreach (var a in records.Where(r => r.Type == A && r.Name == host && r.DataLength == 4))
                    {
                        announcement.Addresses.Add(new IPAddress(a.Message.Skip(a.DataOffset).Take(4).ToArray()));
                    }
                }
                foreach (var txt in records.Where(r => r.Type == TXT && r.Name == instanceName))
                {
                    for (int i = txt.DataOffset; i < txt.DataOffset + txt.DataLength; i += 1 + txt.Message[i])
                    {
                        announcement.Txt.Add(Encoding.UTF8.GetString(txt.Message, i + 1, txt.Message[i]));
                    }
                }
                yield return announcement;
            }
        }

        private static void WriteRecord(List<byte> message, string name, ushort type, Action<List<byte>> writeData)
        {
            WriteName(message, name);
            WriteUShort(message, type);
            WriteUShort(message, IN);
            message.AddRange(new byte[] { 0, 0, 0x11, 0x94 });
            var data = new List<byte>();
            writeData(data);
            WriteUShort(message, (ushort)data.Count);
            message.AddRange(data);
        }

        private static void WriteName(List<byte> message, string name)
        {
            foreach (var label in name.Split('.').Select(Encoding.UTF8.GetBytes))
            {
                message.Add((byte)label.Length);
                message.AddRange(label);
            }
            message.Add(0);
        }

        private static void WriteUShort(List<byte> message, ushort value)
        {
            message.Add((byte)(value >> 8));
            message.Add((byte)value);
        }

        private static ushort ReadUShort(byte[] message, int offset) => (ushort)((message[offset] << 8) | message[offset + 1]);

        /// <summary>Reads a name, following compression pointers, and moves offset past it.</summary>
        private static string ReadName(byte[] message, ref int offset)
        {
            var labels = new List<string>();
            int position = offset;
            bool jumped = false;
            for (int hops = 0; hops < 64; hops++)
            {
                int length = message[position];
                if (length == 0)
                {
                    if (!jumped) offset = position + 1;
                    break;
                }
                if ((length & 0xC0) == 0xC0)
                {
                    if (!jumped) offset = position + 2;
                    jumped = true;
                    position = ((length & 0x3F) << 8) | message[position + 1];
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(message, position + 1, length));
                position += 1 + length;
            }
            return string.Join(".", labels);
        }
    }
}
