using System.IO;
using System.Net.Sockets;
using System.Text;

namespace HjSocket.Utils
{
    /// <summary>
    /// The framing both ends of a push use: a session header, then per file its index, DestPath,
    /// length and resume offset, the receiver's answer (offset to start at, Skip or Refused), the
    /// bytes in length-prefixed chunks ended by an empty one, and the receiver's result. A push
    /// stopped part way ends the chunks with Break (the receiver keeps the part file for the
    /// resume) or Cancel (it removes it).
    /// </summary>
    public class Wire
    {
        public const int Port = 8899;
        public const int EndOfSession = -1;
        public const long Skip = -1;
        public const long Refused = -2;
        public const int Break = -1;
        public const int Cancel = -2;

        public readonly BinaryReader Reader;
        public readonly BinaryWriter Writer;

        public Wire(Socket socket)
        {
            var stream = new NetworkStream(socket, true);
            Reader = new BinaryReader(stream, Encoding.UTF8);
            Writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public void Close()
        {
            try { Writer.Close(); } catch { }
        }
    }
}
