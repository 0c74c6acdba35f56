// A pseudo-terminal for the fake serial lasers: the fake keeps the master side, and the driver opens the slave path
// (SlavePath) as its serial port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Devices
{
    public sealed class Pty : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        private readonly int _slaveFd;

        public Pty()
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0) throw new IOException("no pseudo-terminal");
            SlavePath = Marshal.PtrToStringAnsi(ptsname(fd));
            // Raw mode on the slave side, and one descriptor kept open so the master never reads end-of-file
            // while the driver has the port closed.
            _slaveFd = open(SlavePath, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(_slaveFd, termios);
            cfmakeraw(termios);
            tcsetattr(_slaveFd, 0, termios);
            Master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
        }

        /// <summary>The port name a driver opens.</summary>
        public string SlavePath { get; }

        /// <summary>The fake's end: what the driver writes is read here, and what is written here the driver reads.</summary>
        public FileStream Master { get; }

        public void Dispose()
        {
            Master.Dispose();
        }
    }
}
