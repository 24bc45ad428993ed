// Stand-in for the RFID read/write processor: not part of the product. It keeps the state of a
// device (heads, tags, memory) and computes each answer from it and from the request it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>One tag in the field of a head.</summary>
    public sealed class T_StandInTag
    {
        public byte[] User = new byte[T_StandInDevice.USER_MEMORY_SIZE];
        public byte[] Epc, Tid, TypeAndSerial;
        public byte[] KillPassword = new byte[8];

        /// <summary>Set by SetLock: writes to the user memory get a NAK (memory locked).</summary>
        public bool Locked;

        public T_StandInTag(int head, int index)
        {
            Epc = new byte[] { 0xE2, 0x00, 0x30, 0x41, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, (byte)head, (byte)index };
            Tid = new byte[] { 0xE2, 0x80, 0x11, 0x05, 0x20, 0x00, (byte)head, (byte)index };
            TypeAndSerial = Encoding.ASCII.GetBytes($"TYPE{head}SN{index:D4}");
        }
    }

    /// <summary>One read/write head; Tags is empty when no tag is in its field.</summary>
    public sealed class T_StandInHead
    {
        public readonly List<T_StandInTag> Tags = new List<T_StandInTag>();

        /// <summary>The tag that Select chose; the head's commands go to it until Unselect.</summary>
        public T_StandInTag Selected;

        public int RssiL, RssiQ;

        /// <summary>The head's parameters by ID; an ID not held here gets a NAK (parameter error).</summary>
        public readonly Dictionary<int, byte[]> Parameters = new Dictionary<int, byte[]>
        {
            [0x0002] = new byte[] { 4 },
            [0x1001] = Encoding.ASCII.GetBytes("20"),
            [0x1003] = new byte[] { 0 },
            [0x1007] = Encoding.ASCII.GetBytes("user"),
        };

        /// <summary>Set by SetCustomParameter.</summary>
        public int CustomParameter;

        /// <summary>The 21 characters of T_HeadParameters, the two of the antenna power.</summary>
        public byte[] HeadParameters, AntennaPower = Encoding.ASCII.GetBytes("20");

        public T_StandInTag Tag => Selected ?? (Tags.Count > 0 ? Tags[0] : null);
    }

    /// <summary>
    /// Serves the command port (and port+10, the data channel) on 127.0.0.1. Each read from a
    /// connection is one request frame and is answered by one write.
    /// </summary>
    public sealed class T_StandInDevice : IDisposable
    {
        public const int USER_MEMORY_SIZE = 2048;
        public const int PACKET_SIZE = 128;
        public const byte STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15;

        public int Port { get; private set; }

        /// <summary>Frames received, connections accepted and connections open, for callers that check traffic.</summary>
        public int FramesReceived, Accepted, OpenConnections;

        public string Version = "Stand-in RFID processor V1.0\r\nHead 1: BIS VL\r\nHead 2: BIS VM\r\nHead 3: BIS VU\r\nHead 4: BIS C\r\n";

        /// <summary>Heads 1 to 4; index 0 is unused.</summary>
        public readonly T_StandInHead[] Heads = new T_StandInHead[5];

        private TcpListener commandListener, dataListener;
        private readonly List<Socket> connections = new List<Socket>();
        private readonly List<Socket> commandConnections = new List<Socket>();
        private readonly object stateLock = new object();

        public T_StandInDevice()
        {
            for (int i = 1; i <= 4; i++)
            {
                Heads[i] = new T_StandInHead { RssiL = 40 + i, RssiQ = 60 + i, HeadParameters = Ascii($"{i}00010000000000000000") };
                Heads[i].Tags.Add(new T_StandInTag(i, 0));
            }
        }

        /// <summary>Listens on PORT and PORT+10; with 0, on a free pair of ports.</summary>
        public void Start(int port = 0)
        {
            while (true)
            {
                commandListener = new TcpListener(IPAddress.Loopback, port);
                commandListener.Start();
                Port = ((IPEndPoint)commandListener.LocalEndpoint).Port;
                try
                {
                    dataListener = new TcpListener(IPAddress.Loopback, Port + 10);
                    dataListener.Start();
                    break;
                }
                catch (SocketException) when (port == 0)
                {
                    commandListener.Stop();
                }
            }
            Socket commandServer = commandListener.Server, dataServer = dataListener.Server;
            new Thread(() => AcceptLoop(commandServer, dataServer)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            commandListener?.Stop();
            dataListener?.Stop();
            serial?.Dispose();
            lock (connections)
            {
                foreach (Socket s in connections)
                {
                    // Shut down first, so the peer sees an orderly close (a zero-byte read).
                    try { s.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
                    s.Close();
                }
                connections.Clear();
            }
        }

        /// <summary>
        /// Sends a frame on every command connection while no command runs, as a device does in
        /// its asynchronous mode.
        /// </summary>
        public void SendUnsolicited(byte[] frame)
        {
            lock (connections)
                foreach (Socket s in commandConnections) s.Send(frame);
        }

        /// <summary>
        /// Accepts on both ports in one thread, the command port first when both are ready: a client
        /// connects its command socket before its data socket, so the numbers keep the client's order.
        /// </summary>
        private void AcceptLoop(Socket commandServer, Socket dataServer)
        {
            try
            {
                while (true)
                {
                    var ready = new List<Socket> { commandServer, dataServer };
                    Socket.Select(ready, null, null, -1);
                    List<Socket> own = ready.Contains(commandServer) ? commandConnections : new List<Socket>();
                    Socket socket = (own == commandConnections ? commandServer : dataServer).Accept();
                    socket.NoDelay = true;
                    int sequence;
                    lock (connections)
                    {
                        connections.Add(socket); own.Add(socket); sequence = ++Accepted; OpenConnections++;
                        if (own != commandConnections) dataChannel = (sequence, reply => socket.Send(reply));
                    }
                    new Thread(() => Serve(socket, own, sequence)) { IsBackground = true }.Start();
                }
            }
            // Dispose stops the listeners, also before the first accept: that ends the loop.
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(Socket socket, List<Socket> own, int sequence)
        {
            var session = new T_Session { Send = reply => socket.Send(reply), Sequence = sequence };
            try
            {
                Loop(buffer => socket.Receive(buffer), session, own != commandConnections);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            lock (connections) { connections.Remove(socket); own.Remove(socket); OpenConnections--; }
            socket.Close();
        }

        /// <summary>Serves the other end of a serial line (a pseudo-terminal) at path, as the device's serial port.</summary>
        public void StartSerial(string path)
        {
            serial = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            var session = new T_Session { Send = reply => { serial.Write(reply, 0, reply.Length); serial.Flush(); } };
            new Thread(() =>
            {
                try { Loop(buffer => serial.Read(buffer, 0, buffer.Length), session, false); }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        private FileStream serial;

        /// <summary>Each read is one frame; a data-channel frame is the data of an out-of-band universal write.</summary>
        private void Loop(Func<byte[], int> receive, T_Session session, bool dataChannel)
        {
            byte[] buffer = new byte[65536];
            int n;
            while ((n = receive(buffer)) > 0)
            {
                byte[] frame = Slice(buffer, 0, n);
                byte[] reply = null;
                lock (stateLock)
                {
                    FramesReceived++;
                    if (!dataChannel) reply = Handle(session, frame);
                    else if (outOfBandWrite != null) { outOfBandWrite(frame); outOfBandWrite = null; }
                }
                if (reply != null) session.Send(reply);
            }
        }

        /// <summary>What a connection remembers between the phases of one command.</summary>
        private sealed class T_Session
        {
            /// <summary>Takes the next phase's frame (from its 02 on, BCC removed).</summary>
            public Func<byte[], byte[]> Pending;

            /// <summary>Takes the next frame as it came, with no BCC: the data of a universal write.</summary>
            public Func<byte[], byte[]> RawPending;

            public Action<byte[]> Send;

            /// <summary>The order in which the connection was accepted.</summary>
            public int Sequence;
        }

        /// <summary>The latest data-channel connection; what takes the data of an out-of-band write.</summary>
        private (int Sequence, Action<byte[]> Send) dataChannel;
        private Action<byte[]> outOfBandWrite;

        /// <summary>
        /// Sends on the data channel that the session's client opened after its command
        /// connection, waiting a little for its accept; false when there is none.
        /// </summary>
        private bool SendOnDataChannel(T_Session session, byte[] data)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (connections)
                    if (dataChannel.Sequence > session.Sequence)
                    {
                        dataChannel.Send(data);
                        return true;
                    }
                Thread.Sleep(10);
            }
            return false;
        }

        #region framing
        public static byte Bcc(byte[] data, int count)
        {
            byte bcc = 0;
            for (int i = 0; i < count; i++) bcc ^= data[i];
            return bcc;
        }

        public static byte[] WithBcc(byte[] data)
        {
            byte[] frame = new byte[data.Length + 1];
            Array.Copy(data, frame, data.Length);
            frame[data.Length] = Bcc(data, data.Length);
            return frame;
        }

        public static byte[] Ack() => new byte[] { ACK, (byte)'0' };

        public static byte[] Nak(char code) => new byte[] { NAK, (byte)code };

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        private static int Dec(byte[] body, int offset, int length) =>
            int.Parse(Encoding.ASCII.GetString(body, offset, length));

        private static int Hex(byte[] body, int offset, int length) =>
            Convert.ToInt32(Encoding.ASCII.GetString(body, offset, length), 16);

        private static byte[] Concat(params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }
        #endregion framing

        private byte[] Handle(T_Session session, byte[] frame)
        {
            Func<byte[], byte[]> pending = session.Pending, raw = session.RawPending;
            session.Pending = session.RawPending = null;
            try
            {
                if (raw != null) return raw(frame);

                // A lone STX asks for the next phase of a read; it carries no BCC.
                if (frame.Length == 1 && frame[0] == STX)
                    return pending != null ? pending(frame) : Nak('7');

                if (frame.Length < 2 || Bcc(frame, frame.Length - 1) != frame[frame.Length - 1])
                    return Nak('8');

                byte[] body = Slice(frame, 0, frame.Length - 1);
                if (body[0] == STX)
                    return pending != null ? pending(body) : Nak('7');

                return Command(session, body);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // A request too short or with fields out of form is a protocol error.
                return Nak('7');
            }
        }

        private byte[] Command(T_Session session, byte[] body)
        {
            switch ((char)body[0])
            {
                case 'V':
                    return WithBcc(Ascii(Version));
                case 'L':
                    return ReadUserData(session, body);
                case 'P':
                case 'Z':
                    return WriteUserData(session, body);
                case 'H':
                    return ReadUserDataExt(session, body);
                case 'F':
                case '&':
                    return WriteUserDataExt(session, body);
                case 'C':
                    return WriteConstant(session, body);
                case 'c':
                    return Copy(session, body);
                case 'O':
                    return ReadId(session, body, tag => tag.Epc, true);
                case 'y':
                    return ReadId(session, body, tag => tag.Tid, false);
                case 'A':
                    return ReadId(session, body, tag => tag.TypeAndSerial, true);
                case 'v':
                    return WriteEpc(session, body);
                case 'z':
                    return Select(body);
                case 'n':
                    return Unselect(body);
                case 'k':
                    return Kill(session, body);
                case 'l':
                    return Lock(session, body);
                case 'd':
                    return SetDisplayOutput(session, body);
                case 'r':
                    return GetRssi(session, body);
                case 'N':
                    return GetNumberOfTags(session, body);
                case 'M':
                    return GetMultipleTags(session, body, false);
                case ',':
                    return GetMultipleTags(session, body, true);
                case 'S':
                    return CheckSynchron(body);
                case 'U':
                    return GetTagTypeAndId();
                case 'I':
                    return ReadUserDataBulk(session, body, false);
                case '>':
                    return ReadUserDataBulk(session, body, true);
                case 'G':
                    return ReadParameter(body);
                case 'E':
                    return WriteParameter(body);
                case '$':
                    return SetHeadValue(session, body, h => h.CustomParameter = body[2] - '0');
                case 'p':
                    return SetHeadValue(session, body, h => h.AntennaPower = Slice(body, 2, 2));
                case 'o':
                    return GetHeadValue(session, body, h => h.AntennaPower);
                case 'h':
                    return SetHeadValue(session, body, h => h.HeadParameters = Slice(body, 1, 21));
                case 't':
                    return GetHeadValue(session, body, h => h.HeadParameters);
                case 'f':
                    return SetValue(session, () => DeviceParameters = Slice(body, 1, 7));
                case 'T':
                    return GetValue(session, () => DeviceParameters);
                case 'j':
                    return SetValue(session, () => NetParameters = Slice(body, 1, 25));
                case 'm':
                    return GetValue(session, () => NetParameters);
                case 'W':
                    return Selection(body, true);
                case 'R':
                    return Selection(body, false);
                case 'g':
                    return SetValue(session, () => IoLinkConfig = Slice(body, 1, 40));
                case '#':
                    return GetValue(session, () => IoLinkConfig);
                case 'X':
                    return IoLinkSyncWrite(session, body);
                case 'Y':
                    return IoLinkSyncRead(session, body);
                case 'e':
                    return IoLinkAsyncWrite(session, body);
                case 'i':
                    return IoLinkAsyncRead(session, body);
                case '/':
                    return SetValue(session, () => IoLinkPins[body[1] - '0'] = body[2] - '0');
                case '*':
                    return GetValue(session, () => Ascii($"{IoLinkPins[body[1] - '0']}"));
                case '-':
                    return Universal(session, body);
                case 'w':
                    return WriteUserDataBulk(session, body, false);
                case '<':
                    return WriteUserDataBulk(session, body, true);
                default:
                    return Nak('7');
            }
        }

        /// <summary>
        /// The tag on a head whose user memory holds address..address+length, or the NAK that
        /// refuses it: protocol error for a head the device lacks or a range outside the memory,
        /// no tag for an empty field.
        /// </summary>
        private byte[] Check(int head, int address, int length, out T_StandInTag tag)
        {
            tag = null;
            if (head < 1 || head > 4) return Nak('7');
            if ((tag = Heads[head].Tag) == null) return Nak('1');
            if (address < 0 || length < 0 || address + length > tag.User.Length) return Nak('7');
            return null;
        }

        /// <summary>Checks the D6 address, D6 length, head digit and bank 'U' header at offset.</summary>
        private byte[] CheckHeader(byte[] body, int offset, out T_StandInTag tag, out int address, out int length)
        {
            address = Dec(body, offset, 6);
            length = Dec(body, offset + 6, 6);
            if (body.Length > offset + 13 && body[offset + 13] != 'U') { tag = null; return Nak('7'); }
            return Check(body[offset + 12] - '0', address, length, out tag);
        }

        private byte[] ReadUserData(T_Session session, byte[] body)
        {
            byte[] nak = CheckHeader(body, 1, out T_StandInTag tag, out int address, out int length);
            if (nak != null) return nak;
            session.Pending = next => WithBcc(Slice(tag.User, address, length));
            return Ack();
        }

        /// <summary>P and InitCRC Z: the data follows the STX of phase 2.</summary>
        private byte[] WriteUserData(T_Session session, byte[] body)
        {
            byte[] nak = CheckHeader(body, 1, out T_StandInTag tag, out int address, out int length);
            if (nak != null) return nak;
            session.Pending = next =>
            {
                if (next.Length - 1 != length) return Nak('4');
                return Store(tag, address, next, 1, length);
            };
            return Ack();
        }

        /// <summary>Ext reads: packets of PACKET_SIZE bytes, 06 while more follow, 04 for the last.</summary>
        private byte[] ReadUserDataExt(T_Session session, byte[] body)
        {
            byte[] nak = CheckHeader(body, 1, out T_StandInTag tag, out int address, out int length);
            if (nak != null) return nak;
            int count = Math.Max(1, (length + PACKET_SIZE - 1) / PACKET_SIZE);
            ArmPackets(session, count, (index, marker) =>
            {
                int offset = (index - 1) * PACKET_SIZE, n = Math.Min(PACKET_SIZE, length - offset);
                return Concat(new[] { marker }, Ascii($"{count:D3}{index:D3}{n:D6}"), Slice(tag.User, address + offset, n));
            });
            return Ack();
        }

        /// <summary>
        /// Arms one packet for each 02 that follows: packet(index from 1, marker 06 while more
        /// follow and 04 for the last) gives its bytes, which go out with a BCC.
        /// </summary>
        private static void ArmPackets(T_Session session, int count, Func<int, byte, byte[]> packet)
        {
            int index = 0;
            Func<byte[], byte[]> next = null;
            next = frame =>
            {
                index++;
                if (index < count) session.Pending = next;
                return WithBcc(packet(index, index < count ? ACK : EOT));
            };
            session.Pending = next;
        }

        /// <summary>Ext writes (F, InitCRCExt &): each phase 2 frame is STX, D6 count and that many bytes.</summary>
        private byte[] WriteUserDataExt(T_Session session, byte[] body)
        {
            byte[] nak = CheckHeader(body, 1, out T_StandInTag tag, out int address, out int length);
            if (nak != null) return nak;
            int written = 0;
            Func<byte[], byte[]> chunk = null;
            chunk = next =>
            {
                int n = Dec(next, 1, 6);
                if (next.Length != 7 + n || written + n > length) return Nak('4');
                byte[] reply = Store(tag, address + written, next, 7, n);
                written += n;
                if (written < length) session.Pending = chunk;
                return reply;
            };
            session.Pending = chunk;
            return Ack();
        }

        private byte[] WriteConstant(T_Session session, byte[] body)
        {
            byte[] nak = CheckHeader(body, 1, out T_StandInTag tag, out int address, out int length);
            if (nak != null) return nak;
            session.Pending = next =>
            {
                if (next.Length != 2) return Nak('4');
                return Store(tag, address, Enumerable.Repeat(next[1], length).ToArray(), 0, length);
            };
            return Ack();
        }

        /// <summary>c: D6 source, D6 target, D6 length, source head, target head, 'U'.</summary>
        private byte[] Copy(T_Session session, byte[] body)
        {
            int source = Dec(body, 1, 6), target = Dec(body, 7, 6), length = Dec(body, 13, 6);
            T_StandInTag to = null;
            byte[] nak = Check(body[19] - '0', source, length, out T_StandInTag from)
                         ?? Check(body[20] - '0', target, length, out to);
            if (nak != null) return nak;
            session.Pending = next => Store(to, target, Slice(from.User, source, length), 0, length);
            return Ack();
        }

        /// <summary>The tag on the head named by the digit at offset, or the NAK that refuses it.</summary>
        private byte[] HeadTag(byte[] body, int offset, out T_StandInTag tag) => Check(body[offset] - '0', 0, 0, out tag);

        /// <summary>O, y and A: phase 2 answers 06, the head digit, [D2 length,] the bytes.</summary>
        private byte[] ReadId(T_Session session, byte[] body, Func<T_StandInTag, byte[]> id, bool withLength)
        {
            byte[] nak = HeadTag(body, 1, out T_StandInTag tag);
            if (nak != null) return nak;
            session.Pending = next => WithBcc(Concat(new[] { ACK, body[1] }, withLength ? Ascii($"{id(tag).Length:D2}") : new byte[0], id(tag)));
            return Ack();
        }

        private byte[] WriteEpc(T_Session session, byte[] body)
        {
            byte[] nak = HeadTag(body, 1, out T_StandInTag tag);
            if (nak != null) return nak;
            int length = Dec(body, 2, 2);
            session.Pending = next =>
            {
                if (next.Length - 1 != length) return Nak('4');
                tag.Epc = Slice(next, 1, length);
                return Ack();
            };
            return Ack();
        }

        /// <summary>
        /// z: head, E/T, a 64-byte block (length in byte 0, the ID right-aligned), D6 address, D6
        /// length, data. A tag on the head with that EPC or TID becomes the selected one.
        /// </summary>
        private byte[] Select(byte[] body)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4 || body.Length < 3 + 64 + 12) return Nak('7');
            int length = body[3];
            byte[] id = Slice(body, 3 + Math.Max(2, 64 - length), Math.Min(length, 62));
            T_StandInTag found = Heads[head].Tags.Find(t => SameBytes(body[2] == 'T' ? t.Tid : t.Epc, id));
            if (found == null) return Nak('1');
            Heads[head].Selected = found;
            return Ack();
        }

        private byte[] Unselect(byte[] body)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4) return Nak('7');
            Heads[head].Selected = null;
            return Ack();
        }

        /// <summary>k: head and four 2-byte password parts; the tag whose kill password they match is killed.</summary>
        private byte[] Kill(T_Session session, byte[] body)
        {
            byte[] nak = HeadTag(body, 1, out T_StandInTag tag);
            if (nak != null) return nak;
            if (!SameBytes(Slice(body, 2, body.Length - 2), tag.KillPassword)) return Nak('g');
            int head = body[1] - '0';
            session.Pending = next =>
            {
                Heads[head].Tags.Remove(tag);
                if (Heads[head].Selected == tag) Heads[head].Selected = null;
                return Ack();
            };
            return Ack();
        }

        /// <summary>l: head, mask, action (high then low bytes); the user memory is locked where both have bits set.</summary>
        private byte[] Lock(T_Session session, byte[] body)
        {
            byte[] nak = HeadTag(body, 1, out T_StandInTag tag);
            if (nak != null) return nak;
            int half = (body.Length - 2) / 2;
            if (half == 0 || half * 2 != body.Length - 2) return Nak('7');
            bool locks = false;
            for (int i = 0; i < half; i++) locks |= (body[2 + i] & body[2 + half + i]) != 0;
            session.Pending = next =>
            {
                tag.Locked = locks;
                return Ack();
            };
            return Ack();
        }

        /// <summary>The text that SetDisplayOutput showed last.</summary>
        public byte[] Display;

        private byte[] SetDisplayOutput(T_Session session, byte[] body)
        {
            int length = Dec(body, 1, 2);
            session.Pending = next =>
            {
                if (next.Length - 1 != length) return Nak('7');
                Display = Slice(next, 1, length);
                return Ack();
            };
            return Ack();
        }

        /// <summary>r: head, D3 type; phase 2 answers 06, the head digit, D3 L and D3 Q.</summary>
        private byte[] GetRssi(T_Session session, byte[] body)
        {
            byte[] nak = HeadTag(body, 1, out T_StandInTag tag);
            if (nak != null) return nak;
            T_StandInHead head = Heads[body[1] - '0'];
            session.Pending = next => WithBcc(Concat(new[] { ACK, body[1] }, Ascii($"{head.RssiL:D3}{head.RssiQ:D3}")));
            return Ack();
        }

        /// <summary>Tags per packet of the tag lists and bytes per packet of the bulk reads.</summary>
        public const int TAGS_PER_PACKET = 2, BULK_PACKET_SIZE = 100;

        private readonly DateTime started = DateTime.UtcNow;

        private byte[] GetNumberOfTags(T_Session session, byte[] body)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4) return Nak('7');
            session.Pending = next => WithBcc(Concat(new[] { ACK, body[1] }, Ascii($"{Heads[head].Tags.Count:D3}")));
            return Ack();
        }

        /// <summary>
        /// M and ',': head, E/T, D3 max, subset. The header answers 06 h E/T D3 count D2 block
        /// size; then each 02 gets a packet of records (count digit, separator, the block with
        /// the ID length first and the ID right-aligned; Ext adds PC, XPC1, XPC2, RSSI, time).
        /// </summary>
        private byte[] GetMultipleTags(T_Session session, byte[] body, bool ext)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4) return Nak('7');
            bool epc = body[2] == 'E';
            List<T_StandInTag> tags = Heads[head].Tags.GetRange(0, Math.Min(Heads[head].Tags.Count, Dec(body, 3, 3)));
            if (tags.Count == 0) return Nak('1');
            int block = tags.Max(t => (epc ? t.Epc : t.Tid).Length) + 1;
            int packets = (tags.Count + TAGS_PER_PACKET - 1) / TAGS_PER_PACKET;
            ArmPackets(session, packets, (index, marker) =>
            {
                var records = new MemoryStream();
                foreach (T_StandInTag tag in tags.Skip((index - 1) * TAGS_PER_PACKET).Take(TAGS_PER_PACKET))
                {
                    byte[] id = epc ? tag.Epc : tag.Tid, field = new byte[block];
                    field[0] = (byte)id.Length;
                    Array.Copy(id, 0, field, block - id.Length, id.Length);
                    records.Write(Concat(Ascii("1 "), field));
                    if (ext)
                        records.Write(Concat(new byte[] { (byte)(tag.Epc.Length / 2 << 3), 0, 0, 0, 0, 0 },
                            Ascii($"{Heads[head].RssiL:D3}{(long)(DateTime.UtcNow - started).TotalMilliseconds % 1000000000:D9}")));
                }
                byte[] data = records.ToArray();
                return Concat(new[] { marker }, ext ? new byte[0] : new[] { body[1] }, Ascii($"{packets:D3}{index:D3}{data.Length:D6}"), data);
            });
            return WithBcc(Concat(new[] { ACK, body[1], body[2] }, Ascii($"{tags.Count:D3}{block:D2}")));
        }

        /// <summary>
        /// S: head, E/T, D3 max; one reply: read number, 4-byte length, "0" and the head digit,
        /// E/T, D3 count, record length "64", and per tag a status, a start block and 64 bytes
        /// (D2 ID length first, the ID right-aligned).
        /// </summary>
        private byte[] CheckSynchron(byte[] body)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4) return Nak('7');
            bool epc = body[2] == 'E';
            var records = new MemoryStream();
            List<T_StandInTag> tags = Heads[head].Tags.GetRange(0, Math.Min(Heads[head].Tags.Count, Dec(body, 3, 3)));
            foreach (T_StandInTag tag in tags)
            {
                byte[] id = epc ? tag.Epc : tag.Tid, record = new byte[64];
                Ascii($"{id.Length:D2}").CopyTo(record, 0);
                id.CopyTo(record, 64 - id.Length);
                records.Write(Concat(new byte[] { 0, 0 }, record));
            }
            byte[] rest = Concat(new[] { (byte)'0', body[1], body[2] }, Ascii($"{tags.Count:D3}64"), records.ToArray());
            return WithBcc(Concat(new byte[] { (byte)'1', 0, 0, (byte)(rest.Length >> 8), (byte)rest.Length }, rest));
        }

        /// <summary>
        /// U: per head its status digit, head type digit, D2 data carrier type and ID (the EPC
        /// of a VU head's tag, the TID of any other), as T_TagList_CLMU reads it.
        /// </summary>
        private byte[] GetTagTypeAndId()
        {
            var reply = new MemoryStream();
            for (int head = 1; head <= 4; head++)
            {
                T_StandInTag tag = Heads[head].Tag;
                int type = HeadTypes[head];
                byte[] id = tag == null ? new byte[type == 4 ? 12 : 8] : type == 4 ? tag.Epc : tag.Tid;
                reply.Write(Concat(Ascii($"{(tag == null ? 1 : 0)}{type}{(tag == null ? 0 : DataCarrierTypes[head]):D2}"), id));
            }
            return WithBcc(reply.ToArray());
        }

        /// <summary>Head types as the version text names them (VL, VM, VU, C) and their tags' carrier types.</summary>
        private static readonly int[] HeadTypes = { 0, 2, 3, 4, 1 }, DataCarrierTypes = { 0, 1, 5, 0, 4 };

        /// <summary>
        /// Bulk headers: head, D6 address, D6 length, subset, D3 max (and a bank for Ext). The tags
        /// of the head that the command reaches, or the NAK that refuses it.
        /// </summary>
        private byte[] BulkTags(byte[] body, bool ext, out List<T_StandInTag> tags, out int address, out int length)
        {
            int head = body[1] - '0', end = body.Length - (ext ? 1 : 0);
            address = Dec(body, 2, 6);
            length = Dec(body, 8, 6);
            tags = null;
            if (head < 1 || head > 4 || (ext && body[end] != 'U')) return Nak('7');
            tags = Heads[head].Tags.GetRange(0, Math.Min(Heads[head].Tags.Count, Dec(body, end - 3, 3)));
            if (tags.Count == 0) return Nak('1');
            return address + length > USER_MEMORY_SIZE ? Nak('7') : null;
        }

        /// <summary>
        /// I and '>': the header answers 06 h D3 tags (Ext: the ID byte count, one raw byte and a
        /// pad) D6 total; then each 02 gets a packet 06/04 h D3 count D3 index D4 length data.
        /// The data is each tag's range in turn (Ext: each tag's EPC, then its range).
        /// </summary>
        private byte[] ReadUserDataBulk(T_Session session, byte[] body, bool ext)
        {
            byte[] nak = BulkTags(body, ext, out List<T_StandInTag> tags, out int address, out int length);
            if (nak != null) return nak;
            int idLength = ext ? tags[0].Epc.Length : 0;
            byte[] all = Concat(tags.Select(t => Concat(ext ? t.Epc : new byte[0], Slice(t.User, address, length))).ToArray());
            int packets = Math.Max(1, (all.Length + BULK_PACKET_SIZE - 1) / BULK_PACKET_SIZE);
            ArmPackets(session, packets, (index, marker) =>
            {
                byte[] data = all.Skip((index - 1) * BULK_PACKET_SIZE).Take(BULK_PACKET_SIZE).ToArray();
                return Concat(new[] { marker, body[1] }, Ascii($"{packets:D3}{index:D3}{data.Length:D4}"), data);
            });
            return WithBcc(Concat(new[] { ACK, body[1] }, Ascii($"{tags.Count:D3}"), ext ? new[] { (byte)idLength, (byte)'0' } : new byte[0], Ascii($"{all.Length:D6}")));
        }

        /// <summary>
        /// w and '&lt;': the header gets an ACK; 02 D6 n data writes the data into every tag and
        /// answers 06 h D3 tags D4 written (Ext: the ID byte count and a pad) and 'F' for done.
        /// </summary>
        private byte[] WriteUserDataBulk(T_Session session, byte[] body, bool ext)
        {
            byte[] nak = BulkTags(body, ext, out List<T_StandInTag> tags, out int address, out int length);
            if (nak != null) return nak;
            session.Pending = next =>
            {
                int n = Dec(next, 1, 6);
                if (next.Length != 7 + n || n > length) return Nak('4');
                int written = 0;
                foreach (T_StandInTag tag in tags)
                    if (Store(tag, address, next, 7, n)[0] == ACK) written++;
                return WithBcc(Concat(new[] { ACK, body[1] }, Ascii($"{tags.Count:D3}{written:D4}"),
                    ext ? new[] { (byte)tags[0].Epc.Length, (byte)'0' } : new byte[0], Ascii("F")));
            };
            return Ack();
        }

        /// <summary>Accounts that a UHF login (parameter 0x1007: name, 0x01, password) accepts.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>
        {
            ["user"] = "user", ["expert"] = "expert", ["admin"] = "admin",
        };

        /// <summary>The device parameters (two flag characters, multimode and heads 1 to 4), the 25 of T_NetParameters.</summary>
        public byte[] DeviceParameters = Encoding.ASCII.GetBytes("0011111"), NetParameters = Encoding.ASCII.GetBytes("7f000001ff0000007f0000010");

        /// <summary>G: head, X4 ID; answers 06 '0' head D2 length X4 ID data.</summary>
        private byte[] ReadParameter(byte[] body)
        {
            int head = body[1] - '0', id = Hex(body, 2, 4);
            if (head < 1 || head > 4) return Nak('7');
            if (!Heads[head].Parameters.TryGetValue(id, out byte[] value)) return Nak('i');
            return WithBcc(Concat(new[] { ACK, (byte)'0', body[1] }, Ascii($"{value.Length:D2}{id:X4}"), value));
        }

        /// <summary>E: head, D2 length, X4 ID, data. Writing 0x1007 logs in: a wrong account logs out.</summary>
        private byte[] WriteParameter(byte[] body)
        {
            int head = body[1] - '0', length = Dec(body, 2, 2), id = Hex(body, 4, 4);
            if (head < 1 || head > 4 || body.Length != 8 + length) return Nak('7');
            if (!Heads[head].Parameters.ContainsKey(id)) return Nak('i');
            byte[] value = Slice(body, 8, length);
            if (id == 0x1007)
            {
                string[] login = Encoding.ASCII.GetString(value).Split('\x01');
                value = login.Length == 2 && Accounts.TryGetValue(login[0], out string pw) && pw == login[1] ? Ascii(login[0]) : new byte[0];
            }
            Heads[head].Parameters[id] = value;
            return Ack();
        }

        /// <summary>Two-phase sets: the header carries the value, which is kept when the 02 comes.</summary>
        private byte[] SetValue(T_Session session, Action set)
        {
            session.Pending = next => { set(); return Ack(); };
            return Ack();
        }

        /// <summary>Two-phase gets: phase 2 answers 06 and the value.</summary>
        private byte[] GetValue(T_Session session, Func<byte[]> get)
        {
            session.Pending = next => WithBcc(Concat(new[] { ACK }, get()));
            return Ack();
        }

        private byte[] SetHeadValue(T_Session session, byte[] body, Action<T_StandInHead> set)
        {
            int head = body[1] - '0';
            return head < 1 || head > 4 ? Nak('7') : SetValue(session, () => set(Heads[head]));
        }

        private byte[] GetHeadValue(T_Session session, byte[] body, Func<T_StandInHead, byte[]> get)
        {
            int head = body[1] - '0';
            return head < 1 || head > 4 ? Nak('7') : GetValue(session, () => get(Heads[head]));
        }

        /// <summary>
        /// W and R: head, E/T, the 64-byte ID block (ID right-aligned), data type E/T/U, D6
        /// address, D6 length (W: the data). The tag whose ID ends the block is written or read;
        /// R answers 06, D4 length of the rest, R, head, E/T, the block, the type, address,
        /// length and data.
        /// </summary>
        private byte[] Selection(byte[] body, bool write)
        {
            int head = body[1] - '0';
            if (head < 1 || head > 4 || body.Length < 3 + 64 + 13) return Nak('7');
            byte[] block = Slice(body, 3, 64);
            T_StandInTag tag = Heads[head].Tags.Find(t =>
            {
                byte[] id = body[2] == 'T' ? t.Tid : t.Epc;
                return SameBytes(Slice(block, 64 - id.Length, id.Length), id) && block.Skip(2).Take(62 - id.Length).All(b => b == 0);
            });
            if (tag == null) return Nak('1');
            byte[] memory = body[67] == 'E' ? tag.Epc : body[67] == 'T' ? tag.Tid : tag.User;
            int address = Dec(body, 68, 6), length = Dec(body, 74, 6);
            if (address + length > memory.Length) return Nak('7');
            if (write)
            {
                if (body.Length != 80 + length) return Nak('4');
                if (body[67] == 'T') return Nak('a');
                return body[67] == 'U' ? Store(tag, address, body, 80, length) : Put(body, 80, memory, address, length);
            }
            byte[] rest = Concat(Slice(body, 0, 80), Slice(memory, address, length));
            return WithBcc(Concat(new[] { ACK }, Ascii($"{rest.Length:D4}"), rest));
        }

        private static byte[] Put(byte[] source, int offset, byte[] target, int address, int length)
        {
            Array.Copy(source, offset, target, address, length);
            return Ack();
        }

        /// <summary>
        /// Universal commands: '-', L (list) / R (read) / W (write), head, D3 count, channel ('1'
        /// out of band: the data goes on the data channel), acknowledge F, A or N. In band the
        /// reply is raw: [06 '0'] data [FULL: 04 (list: D3 count) BCC]. A write takes its data
        /// in the next frame (on the data channel when out of band) and stores it as the tag's
        /// text, 0-terminated, at user address 0; FULL acknowledges it. A read returns that text,
        /// a list the EPCs of the head's tags in hex, one a line.
        /// </summary>
        private byte[] Universal(T_Session session, byte[] body)
        {
            int head = body[2] - '0', count = Dec(body, 3, 3);
            bool outOfBand = body[6] == '1';
            char ack = (char)body[7];
            byte[] refuse = ack == 'N' ? null : Nak('1');
            if (head < 1 || head > 4) return ack == 'N' ? null : Nak('7');
            T_StandInTag tag = Heads[head].Tag;
            byte[] data;
            switch ((char)body[1])
            {
                case 'W':
                    if (tag == null) return refuse;
                    Func<byte[], byte[]> write = text =>
                    {
                        byte[] reply = Store(tag, 0, Concat(text, new byte[1]), 0, text.Length + 1);
                        return ack == 'F' || reply[0] == NAK ? reply : null;
                    };
                    if (outOfBand) outOfBandWrite = text => { byte[] reply = write(text); if (reply != null) session.Send(reply); };
                    else session.RawPending = write;
                    return ack == 'N' ? null : Ack();
                case 'R':
                    if (tag == null) return refuse;
                    data = tag.User.TakeWhile(b => b != 0).ToArray();
                    break;
                case 'L':
                    data = Ascii(string.Join("\r\n", Heads[head].Tags.Take(count).Select(t => Convert.ToHexString(t.Epc))));
                    break;
                default:
                    return Nak('7');
            }
            if (outOfBand && SendOnDataChannel(session, data))
                return ack == 'N' ? null : Ack();
            if (ack == 'N') return data;
            if (ack == 'A') return Concat(Ack(), data);
            return WithBcc(Concat(Ack(), data, new[] { EOT }, body[1] == 'L' ? Ascii($"{Math.Min(count, Heads[head].Tags.Count):D3}") : new byte[0]));
        }

        #region IO-Link
        /// <summary>The IO-Link device: its configuration, process data, data memory, indexed parameters and pins.</summary>
        public byte[] IoLinkConfig = new byte[40], IoLinkProcessData = new byte[2000], IoLinkMemory = new byte[0x20000];
        public readonly Dictionary<(int, int), byte[]> IoLinkParameters = new Dictionary<(int, int), byte[]> { [(0x10, 0)] = Encoding.ASCII.GetBytes("STAND-IN") };
        public readonly int[] IoLinkPins = new int[10];

        /// <summary>A wrapped transfer in progress: direction, address, length, bytes done, last TI bit.</summary>
        private sealed class T_Wrap
        {
            public bool Write;
            public int Address, Length, Position, Ti;
        }

        private T_Wrap wrap;
        private byte wrapStatus;

        /// <summary>X: D3 address, D3 length; phase 2 carries the data into the process data.</summary>
        private byte[] IoLinkSyncWrite(T_Session session, byte[] body)
        {
            int address = Dec(body, 1, 3), length = Dec(body, 4, 3);
            if (address + length > IoLinkProcessData.Length) return Nak('7');
            session.Pending = next =>
            {
                if (next.Length - 1 != length) return Nak('4');
                Array.Copy(next, 1, IoLinkProcessData, address, length);
                if (address == 0 && length >= 6) WrapRound(length);
                return Ack();
            };
            return Ack();
        }

        /// <summary>Y: D3 address, D3 length; phase 2 answers 06, D2 length and the process data.</summary>
        private byte[] IoLinkSyncRead(T_Session session, byte[] body)
        {
            int address = Dec(body, 1, 3), length = Dec(body, 4, 3);
            if (length > 99 || address + length > IoLinkProcessData.Length) return Nak('7');
            session.Pending = next => WithBcc(Concat(new[] { ACK }, Ascii($"{length:D2}"), Slice(IoLinkProcessData, address, length)));
            return Ack();
        }

        /// <summary>
        /// The device's side of a wrapped transfer in the buffer at process data 0: byte 0 is the
        /// control byte (bit 0 transfer on, TI 0x40 toggled by the client each round), the last
        /// byte repeats it and the bytes between carry the data. A start buffer holds the
        /// direction (1 read, 2 write), address and length (little-endian) in bytes 1 to 5. The
        /// device answers each start or TI change by toggling TO (0x20) in the status byte that it
        /// puts at process data 0; for a read it puts the next chunk behind it.
        /// </summary>
        private void WrapRound(int bufferLength)
        {
            byte[] pd = IoLinkProcessData;
            int control = pd[0];
            if ((control & 0x01) == 0)
            {
                wrap = null;
                return;
            }
            if (wrap == null)
                wrap = new T_Wrap { Write = pd[1] == 0x02, Address = pd[2] | pd[3] << 8, Length = pd[4] | pd[5] << 8, Ti = control & 0x40 };
            else if ((control & 0x40) != wrap.Ti)
            {
                int n = Math.Min(bufferLength - 2, wrap.Length - wrap.Position);
                if (wrap.Write) Array.Copy(pd, 1, IoLinkMemory, wrap.Address + wrap.Position, n);
                wrap.Position += n;
                wrap.Ti = control & 0x40;
            }
            else return;
            if (!wrap.Write)
                Array.Copy(IoLinkMemory, wrap.Address + wrap.Position, pd, 1, Math.Min(bufferLength - 2, wrap.Length - wrap.Position));
            wrapStatus ^= 0x20;
            pd[0] = wrapStatus;
        }

        /// <summary>e: X4 index, X4 subindex, D3 length; phase 2 carries the data.</summary>
        private byte[] IoLinkAsyncWrite(T_Session session, byte[] body)
        {
            var key = (Hex(body, 1, 4), Hex(body, 5, 4));
            int length = Dec(body, 9, 3);
            if (length > 99) return Nak('7');
            session.Pending = next =>
            {
                if (next.Length - 1 != length) return Nak('4');
                IoLinkParameters[key] = Slice(next, 1, length);
                return Ack();
            };
            return Ack();
        }

        /// <summary>i: X4 index, X4 subindex; phase 2 answers 06, D2 length and the data.</summary>
        private byte[] IoLinkAsyncRead(T_Session session, byte[] body)
        {
            var key = (Hex(body, 1, 4), Hex(body, 5, 4));
            if (!IoLinkParameters.TryGetValue(key, out byte[] value)) return Nak('i');
            session.Pending = next => WithBcc(Concat(new[] { ACK }, Ascii($"{value.Length:D2}"), value));
            return Ack();
        }
        #endregion IO-Link

        private static bool SameBytes(byte[] a, byte[] b) => a.AsSpan().SequenceEqual(b);

        /// <summary>Writes length bytes of data from offset into the tag's user memory at address.</summary>
        private byte[] Store(T_StandInTag tag, int address, byte[] data, int offset, int length)
        {
            if (tag.Locked) return Nak('h');
            Array.Copy(data, offset, tag.User, address, length);
            return Ack();
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, offset, part, 0, length);
            return part;
        }
    }
}
