/*
 * Tests of the serial Modbus link between the program and a controller, run over a pseudo-terminal
 * pair made by socat. The program's side, a CC200 or a bare ModbusMaster, opens end B. End A is
 * served either by the stub controller, which loads its register table from a text file and
 * records the registers written, or by a SerialPort the test drives byte by byte. RunSteps
 * advances the CC200's poll one step per reply, counted through its modbusMasterRcvdEv event. Each
 * test disposes its pair, which stops socat.
 */
extern alias stub;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Modbus;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using Addr = System.IO.Modbus.RegMapping.Addr;
using static cc300.Tests.TestApp;

namespace cc300.Tests
{
    /// <summary>
    /// A socat pty pair: a serial line between two ends, A and B.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        public readonly string A, B;
        private readonly Process socat;

        public PtyPair()
        {
            // A new temp folder per pair keeps the two link names from clashing with another
            // pair's.
            string dir = Directory.CreateTempSubdirectory("cc300-pty").FullName;
            A = dir + "/a";
            B = dir + "/b";
            // raw and echo=0 pass bytes through unchanged and send nothing back to the writer.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
            // socat makes the links after it starts, so the constructor waits up to 5 seconds for
            // both.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(A) && File.Exists(B), 5000), "socat made no pty pair");
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure socat is gone before the test ends.
            socat.Kill();
            socat.WaitForExit();
        }
    }

    public class SerialLinkTests
    {
        private static stub::Cc200Stub.Controller StartStandIn(string port, string table)
        {
            // The stub reads its table from a file, so the text goes to a temp file first.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, table);
            var controller = new stub::Cc200Stub.Controller(file);
            // Serve blocks, so it runs on a background thread, which does not keep the test run
            // alive; any exception it throws is swallowed.
            new Thread(() =>
            {
                try { controller.Serve(port); } catch { }
            }) { IsBackground = true }.Start();
            // Gives the stub time to open its end before the first request.
            Thread.Sleep(300);
            return controller;
        }

        /// <summary>
        /// Runs the poll steps one by one, each after the reply to the one before.
        /// </summary>
        private static void RunSteps(CC200 cc200, int steps)
        {
            int replies = 0;
            // Each reply raises the event once. Step n waits up to 2 seconds until n replies are
            // in, so a step never starts before the previous one is answered.
            CC200.ModbusMasterRcvdEv counter = () => replies++;
            cc200.modbusMasterRcvdEv += counter;
            for (int n = 1; n <= steps; n++)
            {
                cc200.Run();
                Assert.True(SpinWait.SpinUntil(() => replies >= n, 2000));
            }
            // Removing the handler keeps later replies out of this count.
            cc200.modbusMasterRcvdEv -= counter;
        }

        [Fact]
        public void OnePollCycle_FillsTheZonesAndSendsTheMasks()
        {
            using var pty = new PtyPair();
            stub::Cc200Stub.Controller standIn = StartStandIn(pty.A,
                "MaxZones = 3\nZone1 = Hall, 19, 0, 21, 5, 2, 5\nZone2 = Den, 25, 2, 20, 9, 0, 1\nZone3 = Loft, 23, 0, 22, 0, 8, 1\nDI1 = 5\n");
            Fresh();
            CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.On1Hr].IsEnabled = true;
            CC200 cc200 = new CC200("Plant Room", pty.B, 1, true);
            cc200.env.dat.MaxZones = 3;
            cc200.zone.dat[0].IsSensorLockout = false;

            // Nine answered steps cover the reads and mask writes that the assertions below check.
            RunSteps(cc200, 9);
            Zone.Dat[] z = cc200.zone.dat;
            Assert.Equal((19, 25, 23), (z[0].T, z[1].T, z[2].T));
            Assert.Equal((Zone.TState.ErrNone, Zone.TState.ErrInvalidHi), (z[0].tState, z[1].tState));
            Assert.Equal((21, 20, 22), (z[0].SensorSP, z[1].SensorSP, z[2].SensorSP));
            Assert.Equal((Zone.Modes.On1Hr, Zone.Modes.ScheduleH, Zone.Modes.ScheduleH), (z[0].mode, z[1].mode, z[2].mode));
            Assert.Equal((Lannevio.Zone.SrcTypeDef.Sen, Lannevio.Zone.SrcTypeDef.Probe), (z[0].SrcType, z[1].SrcType));
            // DI1 = 5 in the table, binary 101, leaves inputs 0 and 2 open and inputs 1 and 3
            // closed.
            Assert.Equal(new[] { true, false, true, false }, cc200.io.dat[0].IsOpen[0..4]);
            // written is indexed by register address.
            Assert.Equal(0xFFFE, standIn.written[(int)Addr.ForceSetPvMaskLower]);
            Assert.Equal(0xFFFF, standIn.written[(int)Addr.ForceSetPvMaskUpper]);
            Assert.Equal(0x0001, standIn.written[(int)Addr.ZoneDemandMask]);

            cc200.Upload();
            // After Upload, two more answered steps bring in the zone types.
            RunSteps(cc200, 2);
            Assert.Equal((Lannevio.Zone.Type.RAD, Lannevio.Zone.Type.UFH, Lannevio.Zone.Type.Heater), (z[0].type, z[1].type, z[2].type));

            cc200.UploadZoneLabel(2);
            // The label read needs no RunSteps: the name arrives by itself, so the test only waits
            // for it.
            Assert.True(SpinWait.SpinUntil(() => z[2].name == "Loft", 2000));
        }

        [AvaloniaFact]
        public void ControllerSetup_UploadFillsTheFieldsThenKeepsTheUsersEdits()
        {
            using var pty = new PtyPair();
            StartStandIn(pty.A, "MaxZones = 2\nZone1 = Hall, 19, 0, 21, 0, 2, 5\nZone2 = Den, 22, 0, 20, 0, 8, 1\n");
            // The controller is saved so the setup page finds it; it talks on end B.
            CC200 cc200 = FreshWithController(2, pty.B);
            // opened as the main window opens it on a double-click; the dispatcher is not run while
            // the upload goes on, so that no other window's heartbeat puts a poll in its way
            Setup.CC200 page = new Setup.CC200(0);
            bool typesIn = false;
            cc200.pingCompleteEv += () => typesIn = true;
            // The page's last 32 text boxes and combo boxes are taken as the zone labels and
            // types, one of each per zone.
            TextBox[] labels = All<TextBox>(page).TakeLast(32).ToArray();
            ComboBox[] types = All<ComboBox>(page).TakeLast(32).ToArray();
            cc200.Run();
            // pingCompleteEv marks the end of the upload started by the single Run.
            Assert.True(SpinWait.SpinUntil(() => typesIn, 5000));
            // Zone 3 lies beyond MaxZones 2 and keeps its default name.
            Assert.Equal("Zone #3", cc200.zone.dat[2].name);
            // The page shows the uploaded values only once the UI thread's jobs run.
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(("Den", (int)Lannevio.Zone.Type.Heater), (labels[1].Text, types[1].SelectedIndex));

            labels[0].Text = "Lounge";
            types[0].SelectedIndex = (int)Lannevio.Zone.Type.UFH;
            // Three more poll steps run with the UI not pumped, then a pump; the user's edits are
            // not overwritten.
            RunSteps(cc200, 3);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(("Lounge", (int)Lannevio.Zone.Type.UFH), (labels[0].Text, types[0].SelectedIndex));

            page.Close();
            // Closing the page writes its fields back into the controller's zone data.
            Assert.Equal(("Lounge", Lannevio.Zone.Type.UFH), (cc200.zone.dat[0].name, cc200.zone.dat[0].type));
        }

        [Fact]
        public void AReplyWithABadCrcIsIgnored()
        {
            using var pty = new PtyPair();
            var master = new ModbusMaster(pty.B);
            int received = -1;
            master.MasterRcvdEv += (fc, addr, dat) => received = dat[0];
            using var slave = new SerialPort(pty.A);
            slave.ReadTimeout = 2000;
            slave.Open();
            byte[] request = new byte[8];

            // A corrupted reply first, then a good one; the same exchange runs both times.
            foreach (bool goodCrc in new[] { false, true })
            {
                master.XmitFC03(1, 1, Addr.MaxZones).Wait();
                // Read may return fewer bytes than asked, so it loops until the 8-byte request is
                // in; the 2-second ReadTimeout ends a wait for a request that never comes.
                for (int n = 0; n < 8; n += slave.Read(request, n, 8 - n)) { }
                Assert.True(CRC.crc16_valid(request, true));
                // The reply carries slave 1, function 3, 2 data bytes holding the value 7, then
                // the CRC; the handler sees 7 only if the master accepts it.
                byte[] reply = CRC.AddCRC(new byte[] { 1, 3, 2, 0, 7, 0, 0 });
                // Flipping the last byte spoils the CRC, so the master must drop the reply and
                // received stays -1.
                if (!goodCrc) reply[6] ^= 0xFF;
                slave.Write(reply, 0, reply.Length);
                Assert.Equal(goodCrc, SpinWait.SpinUntil(() => received == 7, 700));

                received = -1;
                master.XmitFC06(1, Addr.ZoneDemandMask, 7).Wait();
                for (int n = 0; n < 8; n += slave.Read(request, n, 8 - n)) { }
                if (!goodCrc) request[7] ^= 0xFF;
                // An FC06 reply echoes the request, so the slave sends the request back, with its
                // CRC byte flipped in the bad case.
                slave.Write(request, 0, request.Length);
                Assert.Equal(goodCrc, SpinWait.SpinUntil(() => received == 7, 700));
            }
        }

        [Fact]
        public void FiveRequestsWithoutAReplyMakeTheLinkUnhealthy()
        {
            using var pty = new PtyPair();
            var master = new ModbusMaster(pty.B);
            // Nothing reads end A, so no request is answered; each send still reports ErrDef.None.
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(SerialTransport.ErrDef.None, master.XmitFC03(1, 1, Addr.MaxZones).Result);
            }
            Assert.True(master.IsCommHealthy);
            // The fifth unanswered request turns IsCommHealthy false.
            master.XmitFC03(1, 1, Addr.MaxZones).Wait();
            Assert.False(master.IsCommHealthy);
        }
    }
}
