/*
 * Maps message types to small integer ids and converts messages to and from packets. ToPacket
 * writes the type's id and then the serialized body, and ToMessage reads the id back to choose the
 * type to deserialize. Ids are handed out in the order types are added, starting at 1, and 0 means
 * an unregistered type. Version and VersionResponse are registered first and so take ids 1 and 2.
 * Subclasses add their own types and call Finish to derive ProtocolVersion, which two ends compare
 * through the version messages.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Melvezo
{
    public class MessageProtocol
    {
        //--------
        // Public Types
        //--------
        [Serializable]
        public class Version : MessageBase
        {
            public string Name;
            public int Number;
        }

        [Serializable]
        public class VersionResponse : MessageBase
        {
            public bool Matched;
            public string Name;
        }


        //--------
        // Public Variables
        //--------
        public IEnumerable<Type> MessageTypes
        {
            get { return typeToId.Keys; }
        }

        public int ProtocolVersion
        {
            get { return protocolVersion; }
            private set { protocolVersion = value; }
        }


        //--------
        // Private Variables
        //--------
        private int protocolVersion;
        /// <summary>
        /// Starts at 1 so that 0 can mean not registered.
        /// </summary>
        private int nextId = 1;
        private Dictionary<int, Type> idToType = new Dictionary<int, Type>();
        private Dictionary<Type, int> typeToId = new Dictionary<Type, int>();


        //--------
        // Constructor / Destructor
        //--------
        public MessageProtocol()
        {
            Add<Version>();
            Add<VersionResponse>();
        }


        //--------
        // Public Methods
        //--------
        public int ToId(Type type)
        {
            return typeToId.GetOrDefault(type);
        }

        public Type ToType(int id)
        {
            return idToType.GetOrDefault(id);
        }

        public Version GetVersionMessage()
        {
            // Name is the runtime class name, so each subclass reports its own name.
            return new Version { Name = GetType().Name, Number = ProtocolVersion };
        }

        public VersionResponse GetVersionResponse(Version version)
        {
            // Matched is true only when the peer's number equals this side's ProtocolVersion.
            return new VersionResponse { Matched = version.Number == ProtocolVersion, Name = GetType().Name };
        }

        public Packet ToPacket(MessageBase message)
        {
            int id = ToId(message.GetType());
            // An unregistered type yields null rather than a packet.
            if (id == 0)
            return null;

            Packet packet = DebugSystem.packetPool.Spawn(128);
            packet.Writer.Write(id);
            GameSystem.Serializer.Serialize(packet.Writer, message);
            return packet;
        }

        public MessageBase ToMessage(Packet packet)
        {
            int id = packet.Reader.ReadInt32();
            Type type = ToType(id);
            if (type == null)
            {
                // An unknown id is logged and gives null, with the reader already past the id.
                Debug.LogError("MessageProtocol.ToMessage(): InvalidTypeId: " + id);
                return null;
            }

            return GameSystem.Serializer.Deserialize(packet.Reader, type);
        }


        //--------
        // Protected Methods
        //--------
        protected int Add<T>()
        {
            return Add(typeof(T));
        }

        protected int Add(Type type)
        {
            // A duplicate type returns -1 without using up an id.
            if (typeToId.GetOrDefault(type) != 0)
            {
                Debug.LogError("MessageProtocol.Add(): Already Added: " + type.FullName);
                return -1;
            }

            int id = nextId++;
            idToType.Add(id, type);
            typeToId.Add(type, id);
            return id;
        }

        /// <summary>
        /// Call this after the last Add, because types added later are not counted; until then
        /// ProtocolVersion is 0. Starting from 1, it multiplies in every character code of each
        /// type's full name and then adds that type's id, wrapping on overflow in an unchecked
        /// build. A lone entry named AB with id 3 would give 1 × 65 × 66 + 3 = 4293.
        /// </summary>
        protected void Finish()
        {
            ProtocolVersion = 1;
            foreach (KeyValuePair<Type, int> pair in typeToId)
            {
                string name = pair.Key.FullName;
                for (int i = 0; i < name.Length; ++i)
                ProtocolVersion *= name[i];

                ProtocolVersion += pair.Value;
            }
        }


        //--------
        // Private Methods
        //--------
        private string DumpString(byte[] bytes)
        {
            // Writes the length, a colon, then each byte in decimal followed by a space; {1, 200}
            // gives 2: 1 200 with a trailing space.
            var builder = new StringBuilder();
            builder.Append(bytes.Length + ": ");
            for (int i = 0; i < bytes.Length; ++i)
            {
                builder.Append(bytes[i]);
                builder.Append(' ');
            }
            return builder.ToString();
        }
    }
}
