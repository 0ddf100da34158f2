/*
 * Wraps one TcpClient connection to send and receive game packets, each made of one packet-type
 * byte from Packets followed by a payload. The Send overloads build that frame with PacketToBytes,
 * which appends either a UTF-8 string ending in a zero byte or the bytes from WriteStruct. Every
 * path ends in Send(byte[]), either on the caller's thread or on a new thread from SendNewThread.
 * On the receiving side Read returns whatever bytes are waiting, and ReadStream wraps them so a
 * reader can pull in more from the connection. ReadStruct and ReadString decode fields in the same
 * layout WriteStruct writes, and one lock orders writes while another orders reads.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using Assets.Scripts.Events;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Assets.Scripts.Network
{
    #region TcpClientEx

    /// <summary>
    /// Keeps the connection together with its per-connection state in public fields: the player
    /// name, a TcpClientFlag value and whether a send is in progress.
    /// </summary>
    internal class TcpClientEx
    {
        public TcpClient TcpClient;

        public TcpClientFlag TcpClientFlag;

        /// <summary>
        /// Set true only while Send(byte[]) is writing inside its lock, and cleared again on both
        /// success and failure.
        /// </summary>
        public bool InSend;

        /// <summary>
        /// Orders writes so that frames from two threads never interleave on the stream.
        /// </summary>
        readonly object _sendLock = new object();

        /// <summary>
        /// Orders calls to Read, which ReadStream may also call while a message is being decoded.
        /// </summary>
        readonly object _readLock = new object();

        public TcpClientEx(TcpClient client)
        {
            TcpClient = client;
        }

        public string PlayerName { get; set; }

        /// <summary>
        /// Any exception while reading Connected, for instance when TcpClient is null, counts as
        /// not connected.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                return TcpClient.Connected;
            }
            catch
            {
                return false;
            }
        }

        #region Send

        public bool Send(byte[] msg)
        {
            // The lock makes each call write its whole frame before another caller, including a
            // SendNewThread thread, can start writing.
            lock (_sendLock)
            {

                InSend = true;
                try
                {
                    // A new BinaryWriter over the connection's stream is made on each call, and
                    // Flush hands the frame to the stream before success is reported.
                    var bw = new BinaryWriter(TcpClient.GetStream());
                    bw.Write(msg, 0, msg.Length);
                    bw.Flush();

                    InSend = false;

                    // ServerTcpManagerEvents.SendMessage is called with the frame only after a
                    // write that threw nothing.
                    ServerTcpManagerEvents.SendMessage(msg);
                    return true;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Send(byte[] msg)" + e);
                }

                // After a logged exception, InSend is cleared here and false is returned.
                InSend = false;

                return false;
            }
        }

        /// <summary>
        /// Sends only the packet-type byte, with no payload; with newThread true it returns true at
        /// once, before the write happens, so the result says nothing about delivery.
        /// </summary>
        public bool Send(Packets packet, bool newThread = false)
        {
            var t = new byte[] { (byte)packet };
            if (newThread)
            {
                SendNewThread(t);

                return true;
            }

            return Send(t);
        }

        /// <summary>
        /// The payload is msg in UTF-8 with a trailing zero byte, so packet p with "hi" goes out as
        /// p, 0x68, 0x69, 0x00.
        /// </summary>
        public bool SendString(Packets packet, string msg, bool newThread = false)
        {
            var res = PacketToBytes(packet, msg);

            if (newThread)
            {
                SendNewThread(res);

                return true;
            }

            return Send(res);
        }

        public bool Send(Packets packet, byte[] msg, bool newThread = false)
        {
            var res = PacketToBytes(packet, msg);

            if (newThread)
            {
                SendNewThread(res);

                return true;
            }

            return Send(res);
        }

        /// <summary>
        /// A string is passed to SendString so that it gets the same zero terminator; any other
        /// value is flattened by WriteStruct, and if that fails the empty array leaves a frame
        /// holding only the packet byte.
        /// </summary>
        public bool Send(Packets packet, object structMessage, bool newThread = false)
        {
            if (structMessage is string)
            {
                return SendString(packet, (string)structMessage, newThread);
            }

            var res = PacketToBytes(packet, WriteStruct(structMessage));

            if (newThread)
            {
                SendNewThread(res);

                return true;
            }

            return Send(res);
        }

        #endregion

        /// <summary>
        /// Puts the packet byte in front of msg; a null msg makes AddRange throw, which is caught
        /// and returns an empty array, so a zero-length frame is sent.
        /// </summary>
        public byte[] PacketToBytes(Packets packet, byte[] msg)
        {
            try
            {
                var bytes = new List<byte>();
                bytes.Add((byte)packet);
                bytes.AddRange(msg);

                return bytes.ToArray();
            }
            catch
            {}

            return new byte[] {};
        }

        /// <summary>
        /// The zero byte appended here is where ReadString stops on the receiving side.
        /// </summary>
        public byte[] PacketToBytes(Packets packet, string msg)
        {
            try
            {
                var bytes = new List<byte>();
                bytes.Add((byte)packet);
                bytes.AddRange(Encoding.UTF8.GetBytes(msg + '\0'));

                return bytes.ToArray();
            }
            catch
            { }

            return new byte[] { };
        }

        /// <summary>
        /// Только структуры !!!
        /// </summary>
        public static byte[] WriteStruct(object structObj)
        {
            // Returns the stream's bytes only when every field was written; on failure the partly
            // written buffer is dropped and an empty array comes back.
            using (var mem = new MemoryStream())
            using (var writer = new BinaryWriter(mem))
                if (WriteStruct(writer, structObj))
                {
                    return mem.ToArray();
                }

            return new byte[] { };
        }

        /// <summary>
        /// Writes each public instance field of structObj in the order GetFields returns them, the
        /// same order ReadStruct reads them in, so both ends need the same type. Strings get one
        /// zero terminator unless they already end in one, and a null string becomes a lone zero
        /// byte. For example, an int 5 followed by "ab" gives the int's four bytes and then 0x61
        /// 0x62 0x00. Any exception makes it return false.
        /// </summary>
        internal static bool WriteStruct(BinaryWriter writer, object structObj)
        {
            try
            {
                var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

                var type = structObj.GetType();

                var itemsInfos = type.GetFields(flags);

                foreach (var item in itemsInfos)
                {
                    var value = item.GetValue(structObj);

                    if (item.FieldType == typeof(string))
                    {
                        var s = (string)value ?? string.Empty;

                        if (!s.EndsWith("\0", StringComparison.Ordinal))
                        {
                            s += '\0';
                        }

                        writer.Write(Encoding.UTF8.GetBytes(s));
                    }
                    else
                    {
                        // A null field gives null here, and writing a null array throws, so
                        // WriteStruct then returns false.
                        writer.Write(ObjectStructToByteArray(value));
                    }
                }
                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }

        #region Serialize

        /// <summary>
        /// Serializes the whole object graph with BinaryFormatter; null input and any failure both
        /// give an empty array, and failures are also logged.
        /// </summary>
        internal static byte[] ObjectToByteArraySerialize(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return new byte[] { };
                }

                var bf = new BinaryFormatter();
                using (var ms = new MemoryStream())
                {
                    bf.Serialize(ms, obj);
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {

                UnityEngine.Debug.LogError("ObjectToByteArraySerialize(Object obj): " + ex);
            }

            return new byte[] { };
        }

        internal static object ByteArrayToObjectDeserialize(byte[] arrBytes)
        {
            try
            {
                using (var memStream = new MemoryStream())
                {
                    // The binder limits which types the formatter may create; a rejected type
                    // throws inside Deserialize, which is caught, so the method returns null.
                    var binForm = new BinaryFormatter { Binder = new ValueTypesBinder() };
                    // The bytes are copied into the stream and the stream is rewound, because
                    // Deserialize reads from the current position.
                    memStream.Write(arrBytes, 0, arrBytes.Length);
                    memStream.Seek(0, SeekOrigin.Begin);

                    var obj = binForm.Deserialize(memStream);
                    return obj;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ByteArrayToObjectDeserialize(byte[] arrBytes): " + ex);
            }

            return null;
        }

        /// <summary>
        /// Lets only primitive values and strings be read from a message.
        /// </summary>
        class ValueTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is looked up by typeName alone; an unknown name gives null and is
                // rejected in the same way as any type that is neither primitive nor string.
                var type = Type.GetType(typeName);
                if (type == null || !(type.IsPrimitive || type == typeof(string)))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }

                return type;
            }
        }
        #endregion

        #region ObjectStructToByteArray

        /// <summary>
        /// Copies a value's marshaled layout into a byte array through a temporary unmanaged
        /// buffer; for a boxed int Marshal.SizeOf is 4, so four bytes come back. Null input or any
        /// marshaling error gives null.
        /// </summary>
        static byte[] ObjectStructToByteArray(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                var size = Marshal.SizeOf(obj);
                var bytes = new byte[size];


                var ptr = Marshal.AllocHGlobal(size);

                try
                {
                    Marshal.StructureToPtr(obj, ptr, true);
                    Marshal.Copy(ptr, bytes, 0, size);
                }
                finally
                {
                    // The buffer is freed in finally, so an exception in StructureToPtr or Copy
                    // does not leave it allocated.
                    Marshal.FreeHGlobal(ptr);
                }

                return bytes;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Does the reverse of WriteStruct, filling each public instance field from the reader in
        /// GetFields order.
        /// </summary>
        public static T ReadStruct<T>(BinaryReader reader) where T : new()
        {
            T read = new T();
            // Fields are set on a boxed copy because FieldInfo.SetValue on an unboxed struct would
            // change only a temporary copy; unboxing on return picks up every write.
            var boxedRead = (object)read;

            var type = typeof(T);

            var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

            var itemsInfos = type.GetFields(flags);

            foreach (var item in itemsInfos)
            {
                object value = ReadType(reader, item.FieldType);
                
                item.SetValue(boxedRead, value);
            }

            read = (T)boxedRead;

            return read;
        }

        /// <summary>
        /// Reads a non-string type as exactly Marshal.SizeOf(type) bytes and rebuilds it with
        /// PtrToStructure, the reverse of ObjectStructToByteArray; a string is read up to its zero
        /// terminator. Any failure, or a null result, gives a new plain object instead of an
        /// exception.
        /// </summary>
        static object ReadType(BinaryReader reader, Type type)
        {
            try
            {
                object value;

                if (Type.GetTypeCode(type) != TypeCode.String)
                {
                    var size = Marshal.SizeOf(type);
                    var ptr = Marshal.AllocHGlobal(size);

                    try
                    {
                        var data = reader.ReadBytes(size);

                        Marshal.Copy(data, 0, ptr, size);
                        value = Marshal.PtrToStructure(ptr, type);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
                else
                {
                    value = ReadString(reader);
                }

                if (value != null)
                {
                    return value;
                }
            }
            catch (Exception)
            {
            }

            return new object();
        }

        /// <summary>
        /// RAW
        /// </summary>
        public static string ReadString(BinaryReader reader)
        {
            try
            {
                var bytes = new List<byte>();
                while (true)
                {
                    var b = reader.ReadByte();
                    if (b == 0)
                    {
                        break;
                    }
                    bytes.Add(b);
                }

                return Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ReadString(BinaryReader reader): " + ex);
                return string.Empty;
            }
        }
        #endregion

        #region SendNewThread

        /// <summary>
        /// Each call starts its own thread and returns true at once; frames sent this way by
        /// separate calls go out in the order their threads take _sendLock, not in call order.
        /// </summary>
        public bool SendNewThread(byte[] msg)
        {
            var thr = new Thread(SendBytesNewThread);
            thr.Start(msg);

            return true;
        }

        /// <summary>
        /// Thread entry point: the argument is the byte array passed to Start, and any exception is
        /// swallowed so the thread ends quietly.
        /// </summary>
        void SendBytesNewThread(object msg)
        {
            try
            {
                Send((byte[])msg);
            }
            catch
            {}
        }

        #endregion

        #region Read

        /// <summary>
        /// Blocks on the first ReadByte until at least one byte arrives, then keeps reading while
        /// DataAvailable reports buffered bytes. One call therefore returns whatever has arrived so
        /// far, which may be part of a packet or several packets. A closed stream or any error
        /// gives an empty array.
        /// </summary>
        public byte[] Read()
        {
            try
            {
                lock (_readLock)
                {
                    var stream = TcpClient.GetStream();
                    if (stream.CanRead)
                    {

                        var reader = new BinaryReader(stream);

                        var message = new List<byte> { reader.ReadByte() };
                        {
                            if (message.Count > 0)
                            {
                                // An error while draining keeps the bytes already read instead of
                                // discarding them.
                                try
                                {
                                    while (stream.DataAvailable)
                                    {
                                        message.Add(reader.ReadByte());
                                    }
                                }
                                catch
                                { }
                                return message.ToArray();
                            }
                        }
                    }
                }
            }
            catch
            {}

            return new byte[] { };
        }

        /// <summary>
        /// The bytes of one read; a packet that goes on past them is completed from the connection.
        /// </summary>
        internal class ReadStream : MemoryStream
        {
            readonly TcpClientEx _client;

            /// <summary>
            /// Loads the first read and rewinds it so decoding starts at its first byte; a null
            /// client turns refilling off, so reading stops at the end of bytes.
            /// </summary>
            public ReadStream(byte[] bytes, TcpClientEx client)
            {
                Write(bytes, 0, bytes.Length);
                Position = 0;
                _client = client;
            }

            /// <summary>
            /// When every byte so far has been consumed, the next Read from the connection is
            /// appended. Position is saved and restored because MemoryStream.Write moves it to the
            /// new end: with Length 5 and Position 5, a 3-byte read gives Length 8 and Position 5.
            /// If Read returns nothing, the base read that follows reports the end of the stream.
            /// </summary>
            void Fill()
            {
                if (_client != null && Position == Length)
                {
                    var position = Position;
                    var more = _client.Read();
                    Write(more, 0, more.Length);
                    Position = position;
                }
            }

            /// <summary>
            /// Every read path calls Fill first, so a BinaryReader over this stream, as used by
            /// ReadString or ReadStruct, can read into bytes that arrive later.
            /// </summary>
            public override int ReadByte()
            {
                Fill();
                return base.ReadByte();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                Fill();
                return base.Read(buffer, offset, count);
            }

            public override int Read(Span<byte> buffer)
            {
                Fill();
                return base.Read(buffer);
            }
        }
        #endregion
    }
    #endregion
}
