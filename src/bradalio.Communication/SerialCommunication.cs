using log4net;
using System;
using System.IO.Ports;

namespace bradalio.Communication
{
    /// <summary>
    /// Sends the drive's ASCII commands over a serial port and reads its answers; both end in '\r'
    /// </summary>
    public class SerialCommunication : IDisposable
    {
        /// <summary>
        /// Read timeout in ms for SendCommand without a timeout and for the check in Connect.
        /// </summary>
        private const int defaultTimeout = 1000;

        private readonly SerialPort serialPort;

        /// <summary>
        /// Serializes Connect, Disconnect and every exchange, so one caller never reads another
        /// command's answer.
        /// </summary>
        private readonly object commandLock = new object();

        private readonly ILog logger;

        private State state;

        /// <summary>
        /// Raised on each change of <see cref="State"/>
        /// </summary>
        public event EventHandler StateChanged;

        public SerialCommunication(string port)
        {
            logger = LogManager.GetLogger(typeof(SerialCommunication));
            // 115200 baud, 8 data bits, no parity, one stop bit. NewLine "\r" makes ReadLine stop
            // at the drive's terminator. Write adds nothing, so each command must carry its own
            // '\r'.
            serialPort = new SerialPort(port, 115200, Parity.None, 8, StopBits.One)
            {
                NewLine = "\r"
            };
        }

        public string PortName => serialPort.PortName;

        /// <summary>
        /// The command that Connect sends; an answer to it makes the connection usable
        /// </summary>
        public string CheckCommand { get; set; }

        public State State
        {
            get => state;
            private set
            {
                // Fires only on a real change. It runs on the calling thread while commandLock is
                // held.
                if (state != value)
                {
                    state = value;
                    StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Opens the port and sends the <see cref="CheckCommand"/>; ends in Stopped when the drive answers, else in Error
        /// </summary>
        public void Connect()
        {
            lock (commandLock)
            {
                State = State.Connecting;
                try
                {
                    serialPort.Open();
                }
                catch (Exception ex)
                {
                    logger.Error("Opening " + PortName + " failed: " + ex.Message, ex);
                    State = State.Error;
                    return;
                }

                // A null or empty answer, including a timeout, counts as no drive. The port is
                // closed again, so later SendCommand calls return at once. CheckCommand must be
                // set before Connect.
                if (string.IsNullOrEmpty(exchange(CheckCommand, defaultTimeout)))
                {
                    serialPort.Close();
                    State = State.Error;
                    return;
                }
                State = State.Stopped;
            }
        }

        public void Disconnect()
        {
            lock (commandLock)
            {
                serialPort.Close();
                State = State.NotConnected;
            }
        }

        public string SendCommand(string command)
        {
            return SendCommand(command, defaultTimeout);
        }

        /// <summary>
        /// Sends a command and waits for the drive's answer
        /// </summary>
        /// <param name="command">the command, ending in '\r'</param>
        /// <param name="timeout">how long to wait for the answer in ms</param>
        /// <returns>the answer without its terminator, string.Empty on a timeout or when the port is not open</returns>
        public string SendCommand(string command, int timeout)
        {
            lock (commandLock)
            {
                // Returns without touching State, so a port closed by Disconnect or by a failed
                // Connect keeps NotConnected or Error.
                if (!serialPort.IsOpen)
                {
                    return string.Empty;
                }

                // Every command raises StateChanged twice, Running then Stopped, even when the
                // answer times out.
                State = State.Running;
                string answer = exchange(command, timeout);
                State = State.Stopped;
                return answer;
            }
        }

        private string exchange(string command, int timeout)
        {
            try
            {
                // Drops bytes left in the buffer, such as a late answer to an earlier timed-out
                // command, so ReadLine returns the answer to this command.
                serialPort.DiscardInBuffer();
                serialPort.ReadTimeout = timeout;
                serialPort.Write(command);
                return serialPort.ReadLine().Trim();
            }
            catch (Exception ex)
            {
                logger.Warn("No answer to " + command.TrimEnd('\r') + ": " + ex.Message);
                return string.Empty;
            }
        }

        public void Dispose()
        {
            serialPort.Dispose();
        }
    }
}
