// Shared part of the fake serial lasers that talk in text lines: a pseudo-terminal, a thread that reads what the driver
// writes, cuts it at each CR (an LF after it is dropped), and writes back the fake's answer to each line.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Devices
{
    public abstract class PtyLineFake : IDisposable
    {
        private readonly Pty _pty = new Pty();
        private readonly string _replyEnd;
        private volatile bool _stopped;

        protected PtyLineFake(string replyEnd)
        {
            _replyEnd = replyEnd;
            new Thread(Serve) { IsBackground = true, Name = GetType().Name }.Start();
        }

        /// <summary>The port path the driver opens.</summary>
        public string SlavePath => _pty.SlavePath;

        /// <summary>The reply to one received line (without its end), or null for no reply.</summary>
        protected abstract string Answer(string line);

        private void Serve()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                int n;
                while (!_stopped && (n = _pty.Master.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        char c = (char)buffer[i];
                        if (c == '\n') continue;
                        if (c != '\r') { line.Append(c); continue; }
                        string reply;
                        lock (this) reply = Answer(line.ToString());
                        line.Clear();
                        if (reply == null) continue;
                        var bytes = Encoding.ASCII.GetBytes(reply + _replyEnd);
                        _pty.Master.Write(bytes, 0, bytes.Length);
                        _pty.Master.Flush();
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            _stopped = true;
            _pty.Dispose();
        }
    }
}
