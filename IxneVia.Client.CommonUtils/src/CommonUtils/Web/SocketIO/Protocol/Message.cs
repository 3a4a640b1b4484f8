/*
 * Parses one raw socket.io text frame: the first digit is the packet id (0 to 6), any digits right
 * after it form the packet type, and the rest is the data. Create throws InvalidMessageException
 * for null or empty text. It throws UnSupportedMessageStructureException when the first character
 * is not a digit or is 7 or higher.
 */
using System;
using System.Text;

namespace IxneVia.Client.CommonUtils.Web.SocketIO.Protocol
{
    public class Message
    {
        private static Message kInvalidMessage = new Message(PacketId.Unknown, PacketType.NONE);

        private Message(PacketId id, PacketType type, string data = null)
        {
            ID = id;
            Type = type;
            Data = data;
        }

        internal static Message Create(string message)
        {
            if (String.IsNullOrEmpty(message))
            {
                throw new InvalidMessageException("Empty message");
            }

            if (!Char.IsDigit(message[0]))
            {
                throw new UnSupportedMessageStructureException(message);
            }

            int idValue = (int)Char.GetNumericValue(message[0]);
            if (idValue >= 7)
            {
                throw new UnSupportedMessageStructureException(message);
            }

            var id = (PacketId)idValue;
            var type = PacketType.NONE;
            var builder = new StringBuilder();

            for (int i = 1; i < message.Length; ++i)
            {
                var character = message[i];
                if (!Char.IsDigit(character))
                {
                    break;
                }

                builder.Append(character);
            }

            if (builder.Length > 0)
            {
                // Only the first type digit is used, though all leading digits are skipped. For
                // example, "431[1]" gives id 4, type 3 and data "[1]", while "0{}" gives id 0,
                // type NONE and data "{}".
                type = (PacketType)(int)Char.GetNumericValue(builder.ToString(), 0);
            }

            var data = message.Substring(1 + builder.Length);
            
            return new Message(id, type, data);
        }

        public PacketType Type { get; private set; }

        public PacketId ID { get; private set; }

        public string Data { get; private set; }
    }
}
