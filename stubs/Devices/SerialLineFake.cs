// Base of the fake serial lasers that talk in text lines: it keeps a pseudo-terminal, reads what the driver writes on
// its own thread, cuts it into lines at the laser's terminator and writes back what the laser answers to each line.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Devices
{
    public abstract class SerialLineFake : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int Fd; public short Events; public short Revents; }

        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint count, int timeoutMs);

        private const short POLLIN = 1;
        private readonly Pty _pty = new Pty();
        private readonly char _terminator;
        private readonly string _replyEnd;
        private readonly Thread _thread;
        private volatile bool _stopped;

        protected SerialLineFake(char terminator, string replyEnd = "")
        {
            _terminator = terminator;
            _replyEnd = replyEnd;
            _thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        /// <summary>The port the driver opens (the pseudo-terminal's slave path).</summary>
        public string PortPath => _pty.SlavePath;

        /// <summary>The laser's answer to one line (without its terminator), or null for none.</summary>
        protected abstract string Answer(string line);

        private void Run()
        {
            var poller = new PollFd { Fd = (int)_pty.Master.SafeFileHandle.DangerousGetHandle(), Events = POLLIN };
            var buffer = new byte[256];
            var line = new StringBuilder();
            while (!_stopped)
            {
                poller.Revents = 0;
                if (poll(ref poller, 1, 100) <= 0) continue;
                int n;
                try { n = _pty.Master.Read(buffer, 0, buffer.Length); }
                catch (IOException) { n = 0; }
                if (n <= 0) { Thread.Sleep(10); continue; }
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                {
                    if (c != _terminator) { line.Append(c); continue; }
                    string reply = null;
                    try { lock (this) reply = Answer(line.ToString().Trim('\r', '\n')); }
                    catch (FormatException) { } // a line the laser cannot read is ignored
                    line.Clear();
                    if (reply == null) continue;
                    _pty.Master.Write(Encoding.ASCII.GetBytes(reply + _replyEnd));
                    _pty.Master.Flush();
                }
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _thread.Join(1000);
            _pty.Dispose();
        }
    }
}
