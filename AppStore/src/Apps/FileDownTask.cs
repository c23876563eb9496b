using System;
using System.IO;
using System.Net;
using System.Threading;

namespace AppStore.Apps
{
    /// <summary>
    /// One HTTP download to a file, reporting its percent and the bytes of each read.
    /// </summary>
    public class FileDownTask
    {
        /// <summary>
        /// Downloads in progress across all tasks; raised and lowered with Interlocked so
        /// concurrent runs keep it exact.
        /// </summary>
        public static int TASKCOUNT = 0;

        public delegate void Progress(int percent, long piece);

        private readonly string url;
        private readonly string path;

        public FileDownTask(string url, string path)
        {
            this.url = url;
            this.path = path;
        }

        /// <returns>true when the whole file arrived</returns>
        public bool Run(Progress progress)
        {
            Interlocked.Increment(ref TASKCOUNT);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // HttpWebRequest.Timeout bounds getting the response; reads of the body are not
                // bound by it.
                request.Timeout = 30000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(path))
                {
                    long length = response.ContentLength, got = 0;
                    byte[] buffer = new byte[65536];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        got += n;
                        // Percent is got * 100 / length, so 32768 of 65536 bytes gives 50; without
                        // a Content-Length (-1) it stays 0.
                        progress?.Invoke(length > 0 ? (int)(got * 100 / length) : 0, n);
                    }
                    // Without a length any end of stream counts as complete; otherwise the byte
                    // count must match exactly.
                    return length < 0 || got == length;
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.WriteLine("FileDownTask " + url + " " + e.Message);
                return false;
            }
            finally
            {
                // Lowered on every exit, an abort included.
                Interlocked.Decrement(ref TASKCOUNT);
            }
        }
    }
}
