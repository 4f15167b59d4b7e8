// Stand-in for the eeDrive device (motor controller), which can't be had here. It opens a pseudo-terminal on Linux,
// whose slave path (PortName) a SerialPort opens like a real COM port, and answers the drive's ASCII protocol from a
// register map that it keeps: "OR:xxxx" reads a register, "OW:xxxx:vvvvvvvv" writes it (OK!), "SAVE!" (DONE) and
// "SQT+" clears the error registers 0x70 and 0x71 (CQT+). Commands and answers end in '\r'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// A simulated eeDrive on a pseudo-terminal
    /// </summary>
    public sealed class eeDriveDevice : IDisposable
    {
        private const int openReadWrite = 2;
        private const int noControllingTerminal = 0x100;
        private const short pollIn = 1;

        private readonly int masterFd;
        private readonly Dictionary<int, uint> registers = new Dictionary<int, uint>();
        private readonly Thread answerThread;
        private volatile bool running = true;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);

        public eeDriveDevice()
        {
            masterFd = posix_openpt(openReadWrite | noControllingTerminal);
            if (masterFd < 0 || grantpt(masterFd) != 0 || unlockpt(masterFd) != 0)
            {
                throw new InvalidOperationException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(masterFd));
            answerThread = new Thread(answerCommands) { IsBackground = true };
            answerThread.Start();
        }

        /// <summary>
        /// The path of the terminal that the program opens as its serial port
        /// </summary>
        public string PortName { get; }

        /// <summary>
        /// The drive's register map
        /// </summary>
        public uint this[int register]
        {
            get
            {
                lock (registers)
                {
                    return registers.TryGetValue(register, out uint value) ? value : 0;
                }
            }
            set
            {
                lock (registers)
                {
                    registers[register] = value;
                }
            }
        }

        private void answerCommands()
        {
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();
            PollFd[] fds = { new PollFd { Fd = masterFd, Events = pollIn } };
            while (running)
            {
                fds[0].Revents = 0;
                if (poll(fds, 1, 50) <= 0 || (fds[0].Revents & pollIn) == 0)
                {
                    // nothing to read, or no program holds the terminal open
                    Thread.Sleep(10);
                    continue;
                }
                int count = (int)read(masterFd, buffer, buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (c != '\r')
                    {
                        line.Append(c);
                        continue;
                    }
                    byte[] answer = Encoding.ASCII.GetBytes(answerCommand(line.ToString().Trim()) + "\r");
                    write(masterFd, answer, answer.Length);
                    line.Clear();
                }
            }
        }

        private string answerCommand(string command)
        {
            string[] parts = command.Split(':');
            if (parts[0] == "OR" && parts.Length == 2 && int.TryParse(parts[1], NumberStyles.HexNumber, null, out int register))
            {
                return this[register].ToString("X8");
            }
            if (parts[0] == "OW" && parts.Length == 3 && int.TryParse(parts[1], NumberStyles.HexNumber, null, out register)
                && uint.TryParse(parts[2], NumberStyles.HexNumber, null, out uint value))
            {
                this[register] = value;
                return "OK!";
            }
            if (command == "SAVE!")
            {
                return "DONE";
            }
            if (command == "SQT+")
            {
                this[0x70] = 0;
                this[0x71] = 0;
                return "CQT+";
            }
            return "ERROR";
        }

        public void Dispose()
        {
            running = false;
            answerThread.Join();
            close(masterFd);
        }
    }
}
