using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HjSocket.Info;
using HjSocket.Utils;

namespace HjSocket
{
    /// <summary>
    /// Moves files between the two computers over TCP. new TransFile() is the receiver on the new
    /// computer and listens at once; new TransFile(serverIp) is the sender on the old computer.
    /// Callbacks come from transfer threads.
    /// </summary>
    public class TransFile
    {
        public delegate void ProgressInfo(long totalSize, long curCompletedLength, long curFlow);
        public delegate void TransResInfo(TransResType res, SendFileData file, int index, FileResourceInfo resume);
        public delegate void TransFinish(TransFinishType type);
        public delegate void RevFileName(string name);

        /// <summary>About once a second on both sides while a push runs; curFlow is the bytes of that second.</summary>
        public ProgressInfo OnProgressInfo;
        /// <summary>Sender: the result of each file, by its index in the pushed list.</summary>
        public TransResInfo OnTransResInfo;
        /// <summary>Sender: the end of a push, or of a cancel.</summary>
        public TransFinish OnTransFinish;
        /// <summary>Receiver: the name of each file as it starts arriving.</summary>
        public RevFileName OnRevFileName;

        /// <summary>
        /// The receiver's buffer is this size too, so no chunk may be larger than ChunkSize.
        /// </summary>
        private const int ChunkSize = 64 * 1024;
        /// <summary>
        /// Data goes to dest + ".hjpart" and is moved to dest only when complete, so an unfinished
        /// file never sits under its final name.
        /// </summary>
        private const string PartSuffix = ".hjpart";

        private readonly string serverIp;
        private Socket listener;
        private Socket current;
        private Thread pushThread;
        /// <summary>
        /// Read by the push, ticker and accept threads, hence volatile.
        /// </summary>
        private volatile bool cancel;
        private AskCloseType closeType;
        private volatile bool stopped;
        /// <summary>
        /// Bytes of the current file the receiver holds, 0 between files; a reconnect or cancel
        /// takes it as the resume offset.
        /// </summary>
        private long sendingAt;
        private long totalSize;
        private long completed;
        private long flow;

        public TransFile()
        {
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // ReuseAddress lets a new receiver bind Wire.Port right after an earlier one closed.
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Bind(new IPEndPoint(IPAddress.Any, Wire.Port));
            listener.Listen(2);
            // Sessions are received inline in AcceptLoop, so one sender is served at a time.
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public TransFile(string serverIp)
        {
            this.serverIp = serverIp;
        }

        /// <summary>
        /// Closing the listener makes Accept throw, which ends AcceptLoop; closing current breaks a
        /// running receive.
        /// </summary>
        public void stopServer()
        {
            stopped = true;
            try { listener?.Close(); } catch { }
            try { current?.Close(); } catch { }
        }

        /// <summary>
        /// Both flags are set so Push ends without result or finish callbacks.
        /// </summary>
        public void stopClient()
        {
            stopped = true;
            cancel = true;
            try { current?.Close(); } catch { }
        }

        /// <summary>
        /// With no push running the finish is reported here; otherwise Push reports it when its
        /// thread ends.
        /// </summary>
        public void DoCancel(AskCloseType type)
        {
            closeType = type;
            cancel = true;
            if (pushThread == null || !pushThread.IsAlive)
            {
                OnTransFinish?.Invoke(TransFinishType.CANCEL);
            }
        }

        /// <summary>
        /// Sends the files on another thread and returns at once. Entries whose DestPath is "" are
        /// already done; a resume entry continues the file at its index.
        /// </summary>
        public void pushMultiFileEx(List<SendFileData> files, FileDealType deal, long totalSize, long hasSendSize, int reserved, FileResourceInfo[] resume)
        {
            cancel = false;
            this.totalSize = totalSize;
            // Progress starts at hasSendSize, so bytes sent in earlier sessions count toward
            // totalSize.
            completed = hasSendSize;
            flow = 0;
            // A copy, so changes to the caller's list do not reach the running push.
            var list = new List<SendFileData>(files);
            var offsets = new Dictionary<int, long>();
            foreach (var info in resume ?? new FileResourceInfo[0])
            {
                // Offsets are keyed by file index; a later entry for the same index wins.
                offsets[info.index] = info.HasSendLength;
            }
            pushThread = new Thread(() => Push(list, deal, hasSendSize, offsets)) { IsBackground = true };
            pushThread.Start();
        }

        private void Push(List<SendFileData> files, FileDealType deal, long hasSendSize, Dictionary<int, long> offsets)
        {
            bool pushing = true;
            var ticker = StartTicker(() => pushing);
            int index = 0;
            // Only a lost link goes round again; index is kept, so the new session starts at the
            // file that broke.
            while (!cancel && !stopped)
            {
                Wire wire = null;
                // An exception after cancel or stop, such as from closing current, ends the loop
                // without a retry.
                try
                {
                    wire = Connect();
                    // Session header in the order Receive reads it: total size, completed bytes,
                    // same-name rule.
                    wire.Writer.Write(totalSize);
                    wire.Writer.Write(Interlocked.Read(ref completed));
                    wire.Writer.Write((int)deal);
                    for (; index < files.Count && !cancel; index++)
                    {
                        if (string.IsNullOrEmpty(files[index].DestPath)) continue;
                        offsets.TryGetValue(index, out long offset);
                        // SendOne returns false only when a cancel stopped the file.
                        if (!SendOne(wire, files[index], index, offset)) break;
                    }
                    if (!cancel)
                    {
                        // EndOfSession goes in the index slot; the read waits for the receiver's
                        // acknowledgement before the link closes.
                        wire.Writer.Write(Wire.EndOfSession);
                        wire.Writer.Flush();
                        wire.Reader.ReadBoolean();
                    }
                    break;
                }
                catch (Exception) when (!cancel && !stopped)
                {
                    // link lost: the ticks go on at zero flow until the caller gives up; a
                    // reconnect goes on with the file where it reached
                    offsets[index] = sendingAt;
                    // Two seconds between reconnect attempts.
                    Thread.Sleep(2000);
                }
                catch (Exception)
                {
                }
                finally
                {
                    wire?.Close();
                }
            }
            pushing = false;
            // Joined first, so no tick from the ticker arrives after the final one.
            ticker.Join();
            // After stopClient no result or finish is reported.
            if (stopped) return;
            // A cancel part way through a file reports NEXT with its resume point, which the
            // caller can pass back in resume.
            if (cancel && index < files.Count && sendingAt > 0)
            {
                OnTransResInfo?.Invoke(TransResType.NEXT, files[index], index, new FileResourceInfo { index = index, HasSendLength = sendingAt });
            }
            // Final tick with the end state and the flow left since the last tick.
            Tick();
            OnTransFinish?.Invoke(cancel ? TransFinishType.CANCEL : TransFinishType.SUC);
        }

        private Wire Connect()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(new IPEndPoint(IPAddress.Parse(serverIp), Wire.Port));
            // 30 s receive timeout: a receiver that stops answering raises an exception and so a
            // reconnect.
            socket.ReceiveTimeout = 30000;
            // Kept so stopClient can close it and break a blocked call.
            current = socket;
            return new Wire(socket);
        }

        /// <summary>
        /// Sends one file and reports its result; false when a cancel stopped it part way
        /// (sendingAt then holds the bytes the receiver has).
        /// </summary>
        private bool SendOne(Wire wire, SendFileData file, int index, long offset)
        {
            FileStream source;
            try
            {
                // The share flags let files that other programs have open for writing or deleting
                // still be read.
                source = new FileStream(file.SrcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (Exception)
            {
                // An unreadable source fails only this file; the push goes on.
                Report(TransResType.FAIL, file, index);
                return true;
            }
            using (source)
            {
                long length = source.Length;
                wire.Writer.Write(index);
                wire.Writer.Write(file.DestPath);
                wire.Writer.Write(length);
                // Clamped to the current length, so a resume at 900 of a file now 500 bytes long
                // sends nothing more.
                offset = Math.Min(offset, length);
                wire.Writer.Write(offset);
                wire.Writer.Flush();
                sendingAt = offset;
                // The receiver answers Skip, Refused (both negative), or where it continues, which
                // can be below offset when its part file is shorter.
                long start = wire.Reader.ReadInt64();
                if (start < 0)
                {
                    // A skipped file's remainder counts as completed, so progress still reaches
                    // totalSize.
                    if (start == Wire.Skip) Interlocked.Add(ref completed, length - offset);
                    sendingAt = 0;
                    Report(start == Wire.Skip ? TransResType.SUC : TransResType.FAIL, file, index);
                    return true;
                }
                // Corrects progress when the receiver continues earlier: offset 1000 and start 600
                // subtract 400.
                Interlocked.Add(ref completed, start - offset);
                sendingAt = start;
                source.Position = start;
                byte[] buffer = new byte[ChunkSize];
                while (sendingAt < length)
                {
                    if (cancel)
                    {
                        // Cancel makes the receiver delete the part file; Break keeps it for a
                        // resume.
                        wire.Writer.Write(closeType == AskCloseType.CANCEL ? Wire.Cancel : Wire.Break);
                        wire.Writer.Flush();
                        return false;
                    }
                    // Never reads past the length taken at open, so a growing file sends only its
                    // first length bytes.
                    int n = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length - sendingAt));
                    // A source that ends early stops here; the sendingAt == length check then
                    // reports FAIL.
                    if (n <= 0) break;
                    wire.Writer.Write(n);
                    wire.Writer.Write(buffer, 0, n);
                    sendingAt += n;
                    Interlocked.Add(ref completed, n);
                    Interlocked.Add(ref flow, n);
                }
                // A chunk length of 0 ends the file; the receiver answers whether it placed it.
                wire.Writer.Write(0);
                wire.Writer.Flush();
                bool ok = wire.Reader.ReadBoolean() && sendingAt == length;
                sendingAt = 0;
                Report(ok ? TransResType.SUC : TransResType.FAIL, file, index);
                return true;
            }
        }

        private void Report(TransResType res, SendFileData file, int index)
        {
            // No results once stopped.
            if (!stopped) OnTransResInfo?.Invoke(res, file, index, null);
        }

        /// <summary>
        /// Ticks about once a second, checking every 100 ms, so it ends within about 100 ms after
        /// running turns false.
        /// </summary>
        private Thread StartTicker(Func<bool> running)
        {
            var thread = new Thread(() =>
            {
                while (!stopped)
                {
                    for (int i = 0; i < 10 && running() && !stopped; i++) Thread.Sleep(100);
                    if (!running() || stopped) return;
                    Tick();
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        private void Tick()
        {
            // Exchange resets flow, so each tick reports only the bytes since the previous one.
            OnProgressInfo?.Invoke(totalSize, Interlocked.Read(ref completed), Interlocked.Exchange(ref flow, 0));
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                Socket socket;
                try
                {
                    // Throws once stopServer closes the listener, which ends the loop.
                    socket = listener.Accept();
                }
                catch (Exception)
                {
                    return;
                }
                current = socket;
                try
                {
                    // A lost link ends just this session; the sender reconnects and the next
                    // accept serves it.
                    Receive(new Wire(socket));
                }
                catch (Exception)
                {
                }
                finally
                {
                    try { socket.Close(); } catch { }
                }
            }
        }

        private void Receive(Wire wire)
        {
            bool sessionOpen = true;
            // Header in the order Push writes it.
            totalSize = wire.Reader.ReadInt64();
            // Taken from the sender, so both sides show the same progress.
            completed = wire.Reader.ReadInt64();
            var deal = (FileDealType)wire.Reader.ReadInt32();
            var ticker = StartTicker(() => sessionOpen);
            try
            {
                while (true)
                {
                    int index = wire.Reader.ReadInt32();
                    // EndOfSession: the sender is done and waits for this true.
                    if (index == Wire.EndOfSession)
                    {
                        wire.Writer.Write(true);
                        wire.Writer.Flush();
                        return;
                    }
                    string dest = wire.Reader.ReadString();
                    long length = wire.Reader.ReadInt64();
                    long offset = wire.Reader.ReadInt64();
                    ReceiveOne(wire, dest, length, offset, deal);
                }
            }
            finally
            {
                sessionOpen = false;
                // Joined before the last tick, so none follows it.
                ticker.Join();
                Tick();
            }
        }

        private void ReceiveOne(Wire wire, string dest, long length, long offset, FileDealType deal)
        {
            OnRevFileName?.Invoke(Path.GetFileName(dest));
            string part = dest + PartSuffix;
            FileStream target = null;
            long start;
            // Skip rule: an existing dest stays untouched and no data follows for it.
            if (deal == FileDealType.Skip && File.Exists(dest))
            {
                start = Wire.Skip;
                Interlocked.Add(ref completed, length - offset);
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    // OpenOrCreate keeps an earlier part file; start is the lesser of the sender's
                    // offset and the bytes on disk, cut there so both sides agree on the position.
                    target = new FileStream(part, FileMode.OpenOrCreate, FileAccess.Write);
                    start = Math.Min(offset, target.Length);
                    target.SetLength(start);
                    target.Position = start;
                    Interlocked.Add(ref completed, start - offset);
                }
                catch (Exception)
                {
                    target?.Dispose();
                    target = null;
                    // Any error preparing the target refuses the file; the sender reports FAIL and
                    // moves on.
                    start = Wire.Refused;
                }
            }
            wire.Writer.Write(start);
            wire.Writer.Flush();
            // After Skip or Refused no chunks follow.
            if (target == null) return;
            bool ok = true;
            int n;
            using (target)
            {
                byte[] buffer = new byte[ChunkSize];
                while ((n = wire.Reader.ReadInt32()) > 0)
                {
                    ReadFully(wire.Reader, buffer, n);
                    // After a write error chunks are still read and dropped, so the stream stays
                    // in step, and the file fails.
                    if (ok)
                    {
                        try { target.Write(buffer, 0, n); } catch (Exception) { ok = false; }
                    }
                    Interlocked.Add(ref completed, n);
                    Interlocked.Add(ref flow, n);
                }
                // Complete only when the part file has exactly the announced length.
                ok = ok && target.Length == length;
            }
            // A negative marker (Cancel or Break) expects no reply.
            if (n < 0)
            {
                // stopped part way: a break keeps the part file for the resume, a cancel removes it
                if (n == Wire.Cancel) File.Delete(part);
                return;
            }
            ok = ok && Place(part, dest, deal);
            wire.Writer.Write(ok);
            wire.Writer.Flush();
        }

        private static void ReadFully(BinaryReader reader, byte[] buffer, int count)
        {
            for (int got = 0; got < count;)
            {
                // Read can return fewer bytes than asked, so it loops; end of stream throws and
                // ends the session.
                int n = reader.Read(buffer, got, count - got);
                if (n <= 0) throw new EndOfStreamException();
                got += n;
            }
        }

        /// <summary>Moves the received part file to DestPath by the same-name rule.</summary>
        private static bool Place(string part, string dest, FileDealType deal)
        {
            try
            {
                // KeepBoth takes the first free name, so "a.txt" becomes "a(1).txt", then
                // "a(2).txt"; other rules replace the existing file.
                if (File.Exists(dest))
                {
                    if (deal == FileDealType.KeepBoth)
                    {
                        string dir = Path.GetDirectoryName(dest), name = Path.GetFileNameWithoutExtension(dest), ext = Path.GetExtension(dest);
                        for (int i = 1; File.Exists(dest); i++)
                        {
                            dest = Path.Combine(dir, name + "(" + i + ")" + ext);
                        }
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                File.Move(part, dest);
                return true;
            }
            catch (Exception)
            {
                // On failure the part file stays where it is.
                return false;
            }
        }
    }
}
