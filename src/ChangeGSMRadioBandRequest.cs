/*
 * Switches a DiverGate's GSM modem to a radio band by rebooting the gate into its U-Boot console
 * and typing commands over a raw serial port. ExecuteAsync runs the sequence: EnterUBootMode
 * reboots the gate and stops autoboot, then each command goes out through WriteLineAsync and its
 * reply is awaited with WaitForLineResponse. All incoming text collects in the shared
 * _characterBuffer through UpdateExisting. ReadLineAsync cuts complete CRLF lines off its front,
 * WaitForResponse matches unterminated prompts at its start, and ClearBuffer resets it between
 * steps. The steps are awaited one after another, and a port that was opened is closed in a
 * finally block.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.GateSConfigurator.Utilities;

namespace ALTALIX.Diver.GateSConfigurator
{
    public class ChangeGSMRadioBandRequest
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Outgoing commands are terminated with this CRLF pair and incoming lines are split on it;
        /// ReadLineAsync relies on it being two characters long.
        /// </summary>
        private const string LINE_FEED = "\r\n";
        private readonly string _commPort;
        private SerialPort _serialPort = null;
        private readonly DiverGate _diverGate;

        /// <summary>
        /// True once the buffer holds at least one complete CRLF-terminated line that ReadLineAsync
        /// can take.
        /// </summary>
        public bool ContainsLine
        {
            get { return _characterBuffer.Contains(LINE_FEED); }
        }

        /// <summary>
        /// Accumulates raw text read from the port. Nothing locks it, so the methods that read and
        /// trim it rely on being awaited one at a time.
        /// </summary>
        private string _characterBuffer = String.Empty;

        #region Constructors

        public ChangeGSMRadioBandRequest(DiverGate diverGate, string commPort)
        {
            if (diverGate == null)
            {
                throw new ArgumentNullException("diverGate");
            }

            // A blank or whitespace-only port name is rejected with the same exception type as a
            // null one.
            if (String.IsNullOrWhiteSpace(commPort))
            {
                throw new ArgumentNullException("commPort");
            }

            _diverGate = diverGate;
            _commPort = commPort;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Wait timeouts surface as TimeoutException and a failed reboot as Exception. A band other
        /// than EU or US still reboots the gate and checks the modem with AT, but sends no band
        /// commands.
        /// </summary>
        public async Task ExecuteAsync(GSMRadioBand gsmRadioBand)
        {
            try
            {
                await EnterUBootMode();
                // The wait that follows discards lines until one reads "modem is ready", ignoring
                // case and surrounding whitespace.
                await WriteLineAsync("modem uart0 53 18 17");
                await WaitForLineResponse("modem is ready");
                ClearBuffer();
                await WriteLineAsync("AT");
                await WaitForLineResponse("OK");
                // Each band sends AT#AUTOBND=1 and then its own AT#BND value, waiting for an OK
                // line after each command.
                switch (gsmRadioBand)
                {
                    case GSMRadioBand.EU:
                        {
                            await WriteLineAsync("AT#AUTOBND=1");
                            await WaitForLineResponse("OK");
                            await WriteLineAsync("AT#BND=0");
                            await WaitForLineResponse("OK");
                        }
                        break;
                    case GSMRadioBand.US:
                        {
                            await WriteLineAsync("AT#AUTOBND=1");
                            await WaitForLineResponse("OK");
                            await WriteLineAsync("AT#BND=3");
                            await WaitForLineResponse("OK");
                        }
                        break;
                }
            }
            finally
            {
                // _serialPort is still null if the reboot step threw before opening it; nothing in
                // this class reconnects _diverGate afterwards.
                if (this._serialPort != null
                    && this._serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reboots the gate through its message protocol, then catches the boot prompt on the raw
        /// serial line and stops autoboot to reach the U-Boot&gt; prompt.
        /// </summary>
        private async Task EnterUBootMode()
        {
            Reboot message = new Reboot();
            await message.ExecuteAsync(_diverGate);

            if (message.ResponseStatus != Diver.Communication.ResponseStatus.OK)
            {
                throw new Exception("The reboot request was not received correctly");
            }

            // The gate connection is dropped before this class opens its own SerialPort on
            // _commPort.
            _diverGate.Disconnect(false);

            // Pauses 14 s before opening the port, and the prompt wait below allows up to 15 s
            // more. The prompt must therefore arrive roughly 14 to 29 s after the disconnect.
            await TaskEx.Delay(14*1000);
            this._serialPort = new SerialPort(_commPort);
            this._serialPort.BaudRate = 115200;
            this._serialPort.StopBits = StopBits.One;
            this._serialPort.DataBits = 8;
            this._serialPort.Parity = Parity.None;
            this._serialPort.Handshake = Handshake.None;
            this._serialPort.Open();

            // The prompt has no line ending, so it is matched at the start of the buffer rather
            // than as a complete line.
            await WaitForResponse("Hit any key to stop autoboot:", 15000);
            ClearBuffer();
            // LINE_FEED already ends with CRLF, so nothing is appended and a single bare CRLF is
            // sent as the keypress.
            await WriteLineAsync(LINE_FEED);
            await WaitForResponse("U-Boot>", 5000);
            ClearBuffer();
        }

        /// <summary>
        /// Loops until the buffer starts with value, ignoring case. Complete lines in front of it
        /// are read and dropped one at a time, so earlier boot output is skipped until the prompt
        /// reaches the front. Otherwise new bytes are pulled in every 5 ms.
        /// </summary>
        private async Task WaitForResponse(string value, int timeout = 5000)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            var task = Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (this._characterBuffer.StartsWith(value,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                    else if (this.ContainsLine)
                    {
                        await ReadLineAsync(5000);
                    }
                    else
                    {
                        this.UpdateExisting();
                        await TaskEx.Delay(5);
                    }
                }
            }, cancellationToken).Unwrap();

            // A timeout of zero or less never cancels. With 15000, the loop stops at its next
            // check after 15 s, and the cancellation becomes a TimeoutException below.
            if (timeout > 0)
            {
                cancellationTokenSource.CancelAfter(timeout);
            }

            try
            {
                await task;
                if (task.Status == TaskStatus.Canceled)
                {
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException("Failed to detect the \"Hit any key to stop autoboot\"");
            }
        }

        /// <summary>
        /// Reads whole lines until one, trimmed, equals value ignoring case, discarding every line
        /// before it. Each ReadLineAsync gets the same timeout as the overall wait, and a timeout
        /// inside it propagates as its own TimeoutException.
        /// </summary>
        private async Task WaitForLineResponse(string value, int timeout = 5000)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            var task = Task.Factory.StartNew(async () =>
            {
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();
                } while (
                    !(await ReadLineAsync(timeout)).Equals(value,
                        StringComparison.InvariantCultureIgnoreCase));
            }, cancellationToken).Unwrap();

            if (timeout > 0)
            {
                cancellationTokenSource.CancelAfter(timeout);
            }

            try
            {
                await task;
                if (task.Status == TaskStatus.Canceled)
                {
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException("Failed to detect the \"Hit any key to stop autoboot\"");
            }
        }

        /// <summary>
        /// A CRLF is added only when missing, so "AT" goes out as "AT\r\n". The write is
        /// synchronous and nothing inside is awaited.
        /// </summary>
        private async Task WriteLineAsync(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }
            if (this._serialPort == null || !this._serialPort.IsOpen)
            {
                throw new Exception("SerialPort is not opened");
            }

            string command = value;
            if (!command.EndsWith(LINE_FEED))
            {
                command += LINE_FEED;
            }
            this._serialPort.Write(command);
        }

        /// <summary>
        /// Clears both the local buffer and the driver's unread input, so stale text cannot satisfy
        /// the next wait.
        /// </summary>
        private void ClearBuffer()
        {
            _characterBuffer = String.Empty;
            if (this._serialPort != null && this._serialPort.IsOpen)
            {
                this._serialPort.DiscardInBuffer();
            }
        }

        private void UpdateExisting()
        {
            if (this._serialPort == null || !this._serialPort.IsOpen)
            {
                throw new Exception("SerialPort is not opened");
            }
            // Appends only when bytes are waiting. The debug log prints the whole accumulated
            // buffer, not just the new text.
            if (this._serialPort.BytesToRead > 0)
            {
                this._characterBuffer += this._serialPort.ReadExisting();
                log.Debug(String.Format("[Received] {0}", this._characterBuffer));
            }
        }

        /// <summary>
        /// Polls every 5 ms until a CRLF is buffered, then returns the trimmed text before it and
        /// removes that text from the buffer.
        /// </summary>
        private async Task<string> ReadLineAsync(int timeout = 5000)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            var task = Task.Factory.StartNew(async () =>
            {
                while (!ContainsLine)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    UpdateExisting();
                    await TaskEx.Delay(5);
                }
            }, cancellationToken).Unwrap();

            if (timeout > 0)
            {
                cancellationTokenSource.CancelAfter(timeout);
            }

            try
            {
                await task;
                if (task.Status == TaskStatus.Canceled)
                {
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException("no line received in the given time");
            }

            // For example, a buffer of "OK\r\nAT" gives position 2, returns "OK" and leaves "AT";
            // the + 2 drops the CRLF itself.
            int position = this._characterBuffer.IndexOf(LINE_FEED);
            string line = this._characterBuffer.Remove(position).Trim();
            this._characterBuffer = this._characterBuffer.Remove(0, position + 2);
            return line;
        }

        #endregion
    }
}
