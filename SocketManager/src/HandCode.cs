namespace SocketManager
{
    /// <summary>
    /// The one byte the server answers to a client's match code.
    /// </summary>
    public enum HandCode : byte
    {
        OK = 0,
        MatchUserFull = 1,
        MatchCodeError = 2,
    }
}
