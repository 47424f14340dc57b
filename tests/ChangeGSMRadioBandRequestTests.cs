using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.IO;
using Xunit;

namespace ALTALIX.Diver.GateSConfigurator.Tests
{
    /// <summary>
    /// Programs the band over pseudo-terminal pairs made by socat: one is the gate's link, the
    /// other the serial console, whose far end plays the bootloader and modem.
    /// </summary>
    public class ChangeGSMRadioBandRequestTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("gsm-radio-band").FullName;
        private readonly List<Process> socats = new List<Process>();

        [Theory]
        [InlineData(GSMRadioBand.EU, "AT#BND=0")]
        [InlineData(GSMRadioBand.US, "AT#BND=3")]
        public async Task ProgramsTheBandThroughTheBootloaderConsole(GSMRadioBand band, string bandCommand)
        {
            var (console, far) = PseudoTerminalPair("console");
            using var gate = OpenGate();
            using var stop = new CancellationTokenSource();
            var bootloader = PlayBootloader(far, stop.Token);

            await new ChangeGSMRadioBandRequest(gate, console).ExecuteAsync(band);
            stop.Cancel();

            // The empty line is the line feed that stops the autoboot.
            Assert.Equal(new[] { "", "modem uart0 53 18 17", "AT", "AT#AUTOBND=1", bandCommand }, await bootloader);
        }

        [Fact]
        public async Task TimesOutWhenTheConsoleNeverShowsTheAutobootPrompt()
        {
            var (console, _) = PseudoTerminalPair("console");
            using var gate = OpenGate();

            var request = new ChangeGSMRadioBandRequest(gate, console).ExecuteAsync(GSMRadioBand.EU);

            // The request gives up on its own, 14 s after the reboot and 15 s of waiting.
            Assert.Same(request, await Task.WhenAny(request, Task.Delay(40000)));
            await Assert.ThrowsAsync<TimeoutException>(() => request);
        }

        [Fact]
        public async Task ARefusedRebootThrowsBeforeTheConsoleIsOpened()
        {
            using var gate = OpenGate();
            gate.Disconnect(false);

            // The console does not exist, so opening it would throw another exception.
            var error = await Assert.ThrowsAsync<Exception>(
                () => new ChangeGSMRadioBandRequest(gate, Path.Combine(folder, "none")).ExecuteAsync(GSMRadioBand.EU));
            Assert.Equal("The reboot request was not received correctly", error.Message);
        }

        /// <summary>
        /// Prints the autoboot prompt until a line feed comes, then the U-Boot prompt, and answers
        /// the modem start and each AT command. Returns the lines it received once stopped.
        /// </summary>
        private static Task<List<string>> PlayBootloader(string console, CancellationToken stop)
        {
            return Task.Run(() =>
            {
                var received = new List<string>();
                using var port = new SerialPort(console) { NewLine = "\r\n", ReadTimeout = 200 };
                port.Open();
                while (port.BytesToRead == 0 && !stop.IsCancellationRequested)
                {
                    port.Write("Hit any key to stop autoboot: 1\r\n");
                    Thread.Sleep(500);
                }
                while (!stop.IsCancellationRequested)
                {
                    string line;
                    try
                    {
                        line = port.ReadLine();
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }
                    received.Add(line);
                    if (received.Count == 1)
                        port.Write("U-Boot> ");
                    else if (line == "modem uart0 53 18 17")
                        port.Write("modem is ready\r\n");
                    else if (line.StartsWith("AT"))
                        port.Write("OK\r\n");
                }
                return received;
            });
        }

        private DiverGate OpenGate()
        {
            var (link, _) = PseudoTerminalPair("gate");
            return new DiverGate(new SerialPortConnection(new SerialPort(link)));
        }

        /// <summary>
        /// Returns the paths of the two ends of a new pseudo-terminal pair.
        /// </summary>
        private (string, string) PseudoTerminalPair(string name)
        {
            string near = Path.Combine(folder, name + "-near"), far = Path.Combine(folder, name + "-far");
            socats.Add(Process.Start("socat", $"pty,raw,echo=0,link={near} pty,raw,echo=0,link={far}"));
            for (int i = 0; i < 100 && !(File.Exists(near) && File.Exists(far)); i++)
                Thread.Sleep(50);
            return (near, far);
        }

        public void Dispose()
        {
            foreach (var socat in socats)
            {
                socat.Kill();
                socat.Dispose();
            }
            Directory.Delete(folder, true);
        }
    }
}
