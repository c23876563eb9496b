/*
 * Declares two parameterless callback types that return nothing.
 */
namespace SocketManager
{
    public delegate void doUpdateConnectedStatus();

    public delegate void doMigrate();
}
