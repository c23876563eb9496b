using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HjSocket;
using HjSocket.Info;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("network")]
    public class TransFileTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance; Dispose deletes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "hjtest-" + Guid.NewGuid().ToString("N"));
        private readonly TransFile receiver = new TransFile();
        private readonly TransFile sender = new TransFile("127.0.0.1");
        private readonly List<string> results = new List<string>();
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim();
        private TransFinishType finish;
        private long lastCompleted, lastTotal;

        public TransFileTests()
        {
            // Each result is recorded as "index:result", followed by ":HasSendLength" when resume
            // info is passed.
            sender.OnTransResInfo = (res, file, index, resume) => { lock (results) results.Add(index + ":" + res + (resume == null ? "" : ":" + resume.HasSendLength)); };
            sender.OnTransFinish = type => { finish = type; finished.Set(); };
            receiver.OnProgressInfo = (total, done, flow) => { lastTotal = total; lastCompleted = done; };
        }

        public void Dispose()
        {
            receiver.stopServer();
            sender.stopClient();
            Directory.Delete(dir, true);
        }

        private string Src(string name, int size)
        {
            string path = Path.Combine(dir, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var data = new byte[size];
            // Seeded by size, so the same size always gives the same bytes.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private string Dest(string name) => Path.Combine(dir, "dest", name);

        private void Push(List<SendFileData> files, FileDealType deal, FileResourceInfo[] resume = null)
        {
            finished.Reset();
            // A missing source adds 0 to the total.
            long total = files.Sum(f => File.Exists(f.SrcPath) ? new FileInfo(f.SrcPath).Length : 0);
            sender.pushMultiFileEx(files, deal, total, 0, 0, resume);
            Assert.True(finished.Wait(30000));
        }

        [Fact]
        public void FilesArriveByteForByteWithProgressToTheTotal()
        {
            var files = new List<SendFileData>
            {
                new SendFileData { SrcPath = Src("empty.txt", 0), DestPath = Dest("empty.txt") },
                new SendFileData { SrcPath = Src("big.bin", 5 * 1024 * 1024 + 17), DestPath = Dest("big.bin") },
                new SendFileData { SrcPath = Src(Path.Combine("x", "y", "n.dat"), 3000), DestPath = Dest(Path.Combine("x", "y", "n.dat")) },
            };
            string names = "";
            receiver.OnRevFileName = name => names += name + ";";
            Push(files, FileDealType.Cover);
            Assert.Equal(TransFinishType.SUC, finish);
            Assert.Equal(new[] { "0:SUC", "1:SUC", "2:SUC" }, results);
            foreach (var f in files)
            {
                Assert.Equal(File.ReadAllBytes(f.SrcPath), File.ReadAllBytes(f.DestPath));
            }
            // Only the file name is reported, without its folders (n.dat).
            Assert.Equal("empty.txt;big.bin;n.dat;", names);
            // Progress may arrive after the finish signal.
            Thread.Sleep(300);
            Assert.Equal(lastTotal, lastCompleted);
            // 5 × 1,048,576 + 17 + 3,000 = 5,245,897; the empty file adds 0.
            Assert.Equal(5 * 1024 * 1024 + 17 + 3000, lastTotal);
        }

        [Fact]
        public void SameNameRuleKeepsSkipsOrOverwrites()
        {
            foreach (FileDealType deal in Enum.GetValues(typeof(FileDealType)))
            {
                string dest = Dest(deal + ".txt");
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.WriteAllText(dest, "old");
                Push(new List<SendFileData> { new SendFileData { SrcPath = Src(deal + ".txt", 10), DestPath = dest } }, deal);
                byte[] sent = File.ReadAllBytes(Path.Combine(dir, "src", deal + ".txt"));
                switch (deal)
                {
                    case FileDealType.KeepBoth:
                        Assert.Equal("old", File.ReadAllText(dest));
                        // KeepBoth leaves the old file in place and writes the new one as
                        // "name(1).ext".
                        Assert.Equal(sent, File.ReadAllBytes(Dest(deal + "(1).txt")));
                        break;
                    case FileDealType.Skip:
                        Assert.Equal("old", File.ReadAllText(dest));
                        break;
                    case FileDealType.Cover:
                        Assert.Equal(sent, File.ReadAllBytes(dest));
                        break;
                }
            }
            // Skip also reports SUC.
            Assert.Equal(new[] { "0:SUC", "0:SUC", "0:SUC" }, results);
        }

        [Fact]
        public void MissingSourceFailsAndTheRestArrive()
        {
            var files = new List<SendFileData>
            {
                new SendFileData { SrcPath = Path.Combine(dir, "nothing.txt"), DestPath = Dest("nothing.txt") },
                new SendFileData { SrcPath = Src("ok.txt", 100), DestPath = Dest("ok.txt") },
            };
            Push(files, FileDealType.Cover);
            Assert.Equal(new[] { "0:FAIL", "1:SUC" }, results);
            Assert.True(File.Exists(Dest("ok.txt")));
            Assert.False(File.Exists(Dest("nothing.txt")));
        }

        [Fact]
        public void CancelRemovesThePartFileBreakKeepsItAndResumeCompletesIt()
        {
            string src = Src("large.bin", 40 * 1024 * 1024);
            var files = new List<SendFileData> { new SendFileData { SrcPath = src, DestPath = Dest("large.bin") } };
            string part = Dest("large.bin") + ".hjpart";
            foreach (AskCloseType type in new[] { AskCloseType.CANCEL, AskCloseType.BREAK })
            {
                results.Clear();
                finished.Reset();
                sender.pushMultiFileEx(files, FileDealType.Cover, 40 * 1024 * 1024, 0, 0, null);
                // Waits until the part file holds data, so the cancel lands mid-transfer.
                SpinWait.SpinUntil(() => File.Exists(part) && new FileInfo(part).Length > 0, 10000);
                sender.DoCancel(type);
                Assert.True(finished.Wait(30000));
                Assert.Equal(TransFinishType.CANCEL, finish);
                Assert.False(File.Exists(Dest("large.bin")));
                bool partRemoved = SpinWait.SpinUntil(() => !File.Exists(part), 3000);
                // CANCEL must delete the part file and BREAK must keep it.
                Assert.Equal(type == AskCloseType.CANCEL, partRemoved);
            }
            // results is cleared on each pass, so this is BREAK's only result: NEXT with the byte
            // count sent so far.
            string next = Assert.Single(results);
            Assert.StartsWith("0:NEXT:", next);
            long at = long.Parse(next.Split(':')[2]);
            Assert.InRange(at, 1, 40 * 1024 * 1024 - 1);

            results.Clear();
            // Resuming from the byte count that BREAK reported must complete the file byte for
            // byte.
            Push(files, FileDealType.Cover, new[] { new FileResourceInfo { index = 0, HasSendLength = at } });
            Assert.Equal(new[] { "0:SUC" }, results);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Dest("large.bin")));
        }
    }
}
