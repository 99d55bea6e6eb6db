/*
 * Checks each job of the PIB library against the sample controller that Sample copies into a
 * temporary folder and connects to before the first test. Every test goes through the one shared
 * Sample.Pib instance, so brush tables, parameter files and controller values changed by one test
 * stay changed for the tests after it. Results are checked through the library's own objects and
 * also straight on the controller, with ControllerValue and ici.usercmd.execute, so both sides
 * must agree. Sample.Write adds or replaces files in the copied controller folder before the
 * library reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ici.ips;
using Xunit;

namespace DRAVEVIO.Robotics.Paint.PIB.Tests
{
    /// <summary>
    /// One test for each job the library offers, against the sample controller.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Reads a value straight from the controller's device rather than from a parameter file;
        /// Single fails the calling test unless exactly one parameter of the device has that name.
        /// </summary>
        private static object ControllerValue(string device, string parameter)
        {
            return Sample.Pib.IPS.GetDevice(device).Parameters.Single(p => p.Name == parameter).Value;
        }

        /// <summary>
        /// Gives the parameter files the library groups under the device named robot; Single fails
        /// unless exactly one device has that name.
        /// </summary>
        private static IList<EditParameters> RobotFiles()
        {
            return Sample.Pib.Parameters.GetDevices().Single(d => d.Name == "robot").GetParameters();
        }

        [Fact]
        public void Connect_FindsTheControllerInIciNetwork_AndKeepsOneInstance()
        {
            Assert.Equal("127.0.0.1", Sample.Pib.IPS.MainNode.Address);
            // Asking for the same address again must return the instance already made, not a
            // second connection.
            Assert.Same(Sample.Pib, PIB.CreateInstance("127.0.0.1"));
        }

        [Fact]
        public void Applicators_GetSignalInAnyCase()
        {
            Applicator applicator = Sample.Pib.Applicators.Single();

            Assert.Equal("Appl1", applicator.Name);
            Assert.Equal(30000, applicator.GetSignal("bellSPEED").Value);
            // An unknown signal name gives null, not an exception.
            Assert.Null(applicator.GetSignal("NoSuchSignal"));
        }

        [Fact]
        public void ActiveBrushDevice_IsTheFirstUntilAnotherIsSet()
        {
            PIB pib = Sample.Pib;

            Assert.Equal(new[] { "BrushDev1", "BrushDev2" }, pib.BrushDevices.Select(d => d.Name));
            Assert.Same(pib.BrushDevices[0], pib.ActiveBrushDevice);
            pib.ActiveBrushDevice = pib.BrushDevices[1];
            Assert.Same(pib.BrushDevices[1], pib.ActiveBrushDevice);
            // Setting null goes back to the first device instead of leaving no active device.
            pib.ActiveBrushDevice = null;
            Assert.Same(pib.BrushDevices[0], pib.ActiveBrushDevice);
        }

        [Fact]
        public void BrushTableAndNumber_FollowTheControllerSignals()
        {
            BrushDevice device = Sample.BrushDev1;
            Signal table = device.Device.Signals.Single(s => s.Name == "Table");
            Signal number = device.Device.Signals.Single(s => s.Name == "Number");

            // With no subscriber the value is read from the controller.
            table.Value = 5;
            Assert.Equal(5, device.BrushTable);

            List<int> tables = new List<int>();
            Handler<BrushDevice, int> onTable = (sender, value) => tables.Add(value);
            device.BrushTableChanged += onTable;
            // Setting the property writes the controller's signal and, with a subscriber attached,
            // reports the new value to it.
            device.BrushTable = 2;
            Assert.Equal(2, table.Value);
            Assert.Equal(2, tables.Last());
            // A write made on the signal alone, not through the device, still reaches the handler.
            table.Value = 3;
            Assert.Equal(3, tables.Last());
            // The handler is removed here so the steps below, which reuse the tables list, see
            // only what they cause.
            device.BrushTableChanged -= onTable;

            device.BrushNumber = 4;
            Assert.Equal(4, number.Value);
            // The controller changes the number; setting the former number again writes it back.
            number.Value = 6;
            device.BrushNumber = 4;
            Assert.Equal(4, number.Value);
            List<int> numbers = new List<int>();
            Handler<BrushDevice, int> onNumber = (sender, value) => numbers.Add(value);
            device.BrushNumberChanged += onNumber;
            // Clear drops anything reported on subscribing, so the empty list shows that setting
            // the unchanged number 4 raises no event.
            numbers.Clear();
            device.BrushNumber = 4;
            Assert.Empty(numbers);
            device.BrushNumberChanged -= onNumber;

            // A brush device with no Table signal takes a subscriber and gives it the unread table.
            BrushDevice noTable = Sample.Pib.BrushDevices[1];
            noTable.BrushTableChanged += onTable;
            // The value given to a subscriber when there is no signal behind the table is
            // int.MinValue.
            Assert.Equal(int.MinValue, tables.Last());
            noTable.BrushTableChanged -= onTable;
        }

        [Fact]
        public void BrushTableFiles_ListGetCreateCopyDelete()
        {
            BrushDevice device = Sample.BrushDev1;
            Sample.Write("BrushDev1/Table.bt", "1,2");
            // Neither Table.bt, whose name holds no number, nor notes.txt shows up in the index
            // list checked below.
            Sample.Write("BrushDev1/notes.txt", "1,2");

            Assert.NotNull(device.CreateNewBrushTable(10));

            Assert.Equal(new[] { 1, 2, 10 }, device.BrushTables.Select(t => t.Index));
            Assert.Equal("Table2", device.GetBrushTable(2).Name);
            Assert.Null(device.GetBrushTable(7));
            // With indices 1, 2 and 10 in use, 3 comes back rather than 11: the first free index
            // is taken, not the one after the highest.
            Assert.Equal(3, device.GetUnusedBrushIndex());
            // A new table holds one brush with a 0.0 for each of this device's two channels.
            Assert.Equal(new[] { 0.0, 0.0 }, device.GetBrushTable(10).Single().Data.Select(d => d.Value));

            Assert.True(device.CopyBrushFile(1, 11));
            // The brushes are compared one by one through ToString, so the copy must hold the same
            // brushes in the same order.
            Assert.Equal(device.GetBrushTable(1).Select(b => b.ToString()), device.GetBrushTable(11).Select(b => b.ToString()));
            device.DeleteBrushTable(device.GetBrushTable(11));
            Assert.Null(device.GetBrushTable(11));
        }

        [Fact]
        public void Brushes_ReadEditSaveRevert()
        {
            BrushTable table = Sample.BrushDev1.GetBrushTable(2);
            Brush brush = table[1];

            Assert.Equal(new[] { 90.0, 120.0 }, brush.Data.Select(d => d.Value));
            Assert.Equal("#touch-up", brush.Comment);

            brush.Data[0].Value = 95.5;
            // Changing one data value marks the whole table modified, and a successful Save clears
            // the mark.
            Assert.True(table.Modified);
            Assert.True(table.Save());
            Assert.False(table.Modified);

            BrushTable saved = Sample.BrushDev1.GetBrushTable(2);
            // The table is fetched again, so 95.5 here shows the value reached the file and the
            // brush's comment was kept.
            Assert.Equal(95.5, saved[1].Data[0].Value);
            Assert.Equal("#touch-up", saved[1].Comment);

            saved[1].Data[0].Value = 1;
            // Revert goes back to the saved 95.5, dropping the unsaved 1.
            saved.Revert();
            Assert.Equal(95.5, saved[1].Data[0].Value);

            // A brush of the one-channel device doesn't fit this two-channel table.
            Brush oneChannel = Sample.Pib.BrushDevices[1].GetBrushTable(1)[0];
            // Assert.Throws needs the exact type, so the mismatch must be raised as a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => table.CreateNewBrush(oneChannel));

            // A table whose file can't be read once is not saved over, and is read on the next access.
            BrushTable unread = Sample.BrushDev1.GetBrushTable(1);
            // FileShare.None keeps the file locked while Count is read, so that read fails and the
            // table shows no brushes.
            using (new FileStream(unread.FileInfo.FullPath, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Equal(0, unread.Count);
            // Save returns false rather than writing an empty table over the file's three brushes,
            // which are read again once the stream is closed.
            Assert.False(unread.Save());
            Assert.Equal(3, unread.Count);

            // A line that can't be parsed leaves its table unread, so Save can't drop the line,
            // even with a brush added.
            Sample.Write("BrushDev2/Table9.bt", "1\n2;5\n3");
            BrushTable faulty = Sample.Pib.BrushDevices[1].GetBrushTable(9);
            Assert.Equal(0, faulty.Count);
            Assert.False(faulty.Save());
            // Adding a brush doesn't make the unread table savable.
            faulty.CreateNewBrush();
            Assert.False(faulty.Save());
            // The file still holds exactly the text written, so neither Save touched it.
            Assert.Equal("1\n2;5\n3", File.ReadAllText(faulty.FileInfo.FullPath));

            // A brush added to a table not read yet comes after the brushes of its file.
            Assert.Equal(3, Sample.Pib.BrushDevices[1].GetBrushTable(1).CreateNewBrush().Index);
        }

        [Fact]
        public void HotEditBrush_SendsABrushOfTheDevice()
        {
            BrushDevice device = Sample.BrushDev1;

            // A brush from the device's own table is sent and accepted; null returns false rather
            // than throwing.
            Assert.True(device.HotEditBrush(device.GetBrushTable(1)[0]));
            Assert.False(device.HotEditBrush(null));
        }

        [Fact]
        public void BrushChannels_LimitsUnitAndOffsetChange()
        {
            BrushChannelInfo[] channels = Sample.BrushDev1.BrushChannelsInfo;

            Assert.Equal(new[] { "BrushA", "BrushB" }, channels.Select(c => c.ChannelName));
            // Each channel's limits and unit come from the regulator behind it.
            Assert.Equal((0.0, 500.0, "ml/min"), (channels[0].Min, channels[0].Max, channels[0].Unit));
            // The air channel's regulator is found through the mixer's child named like the signal.
            Assert.Equal((50.0, 600.0, "Nl/min"), (channels[1].Min, channels[1].Max, channels[1].Unit));

            using (ManualResetEventSlim changed = new ManualResetEventSlim())
            {
                BrushChannelInfo seen = null;
                // The handler runs on another thread, so it sets an event the test waits on for up
                // to five seconds.
                OnBrushFactorChangedDelegate handler = channel => { seen = channel; changed.Set(); };
                channels[1].OnBrushFactorChanged += handler;

                // The offset is changed through the ICI command line, not the library, so the
                // event must come from the library watching the controller; the test expects
                // result 0 before waiting.
                Assert.Equal(0, ici.usercmd.execute(Sample.Pib.IPS.MainNode, "ips BrushDev1 wp OffsetB 7.0").result);

                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Same(channels[1], seen);
                channels[1].OnBrushFactorChanged -= handler;
            }

            // A regulator without limits is looked up again on each read, and an offset change is
            // still reported once.
            BrushChannelInfo fluid = Sample.Pib.BrushDevices[1].BrushChannelsInfo[0];
            // NaN limits and a null unit are what this channel gives while its regulator has no
            // limits.
            Assert.Equal((double.NaN, double.NaN, (string)null), (fluid.Min, fluid.Max, fluid.Unit));
            using (ManualResetEventSlim changed = new ManualResetEventSlim())
            {
                int calls = 0;
                fluid.OnBrushFactorChanged += channel => { Interlocked.Increment(ref calls); changed.Set(); };
                Assert.Equal(0, ici.usercmd.execute(Sample.Pib.IPS.MainNode, "ips BrushDev2 wp OffsetA 3.0").result);
                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                // The pause gives a second, duplicate call time to arrive, so a count of 1 shows
                // the change was reported once.
                Thread.Sleep(300);
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ConveyorTracker_EncoderThroughSelectorAndPosInput()
        {
            // Single fails unless the controller has exactly one conveyor tracker.
            ConveyorTracker tracker = Sample.Pib.ConveyorTrackers.Single();

            Assert.Equal("Sel1", tracker.Selector.Name);
            Assert.Equal("PosIn1", tracker.PosInput.Name);
            Assert.Equal("SimEnc", tracker.Encoder.Name);
            Signal[] signals = { tracker.Position, tracker.Speed, tracker.NullSpeed, tracker.WaitWobj,
                tracker.Connected, tracker.StWndPassed, tracker.SyncSignal, tracker.ObjectsInQ };
            // The names are checked in the order of the array, so each property must return the
            // signal of its own name.
            Assert.Equal(new[] { "Position", "Speed", "NullSpeed", "WaitWobj", "Connected", "StWndPassed", "SyncSignal", "ObjectsInQ" },
                signals.Select(s => s.Name));
        }

        [Fact]
        public void Network_ListsTheAdapters()
        {
            // The list must hold exactly eth0 then eth1.
            Assert.Equal(new[] { "eth0", "eth1" }, Sample.Pib.Network.Adapters.Select(a => a.Name));
        }

        [Fact]
        public void ParameterFiles_GroupedByDeviceAndColor_EditedChecksAndSaved()
        {
            IList<EditParameters> files = RobotFiles();

            Assert.Equal(new[] { "robot.par", "robot.p01", "robot.p02" }, files.Select(f => f.FileInfo.Name));
            // A .par file has color -1, while robot.p01 and robot.p02 have colors 1 and 2.
            Assert.Equal(new[] { -1, 1, 2 }, files.Select(f => f.Color));

            EditParameter[] global = files[0].List;
            Assert.Equal(new[] { "Enabled", "MaxSpeed", "Factor", "MaxVal" }, global.Select(p => p.Name));
            // Values come typed: a bool here, an int and a double below.
            Assert.Equal(true, global[0].Value);
            // MacId 2 comes from the node prefix of its line, which the saved text below keeps.
            Assert.Equal(2, global[1].MacId);
            Assert.Null(global[2].Parameter);

            global[1].Value = 70000;
            global[3].Value = 2000.0;
            // 70000 and 2000.0 lie outside their limits; the value is still stored, and
            // IsLegalValue reports it.
            Assert.False(global[1].IsLegalValue);
            Assert.False(global[3].IsLegalValue);
            // A linear curve's value has no limits.
            global[2].Value = 1000000.0;
            Assert.True(global[2].IsLegalValue);
            global[1].Value = 50000;
            global[3].Value = 400.5;
            // 50000 and 400.5 fall inside the limits.
            Assert.True(global[1].IsLegalValue);
            Assert.True(global[3].IsLegalValue);

            Assert.True(files[0].Modified);
            Assert.True(files[0].Save());
            Assert.False(files[0].Modified);
            // The file is read back from the copied controller folder, so the check sees what Save
            // wrote, node prefix and decimal value included.
            string text = File.ReadAllText(Path.Combine(Sample.Root, "param", "robot.par"));
            Assert.Contains("node 2 ips Appl1 wp MaxSpeed 50000\n", text);
            Assert.Contains("ips PaintReg wp MaxVal 400.5\n", text);
        }

        [Fact]
        public void ParameterFiles_ReportTheFirstLineOfEachFault()
        {
            // Lines count from 1 with the comment line, and some faults come twice, so the
            // properties below must give the first line of each: NoDevice on the second line is
            // reported and NoDevice2 is not.
            Sample.Write("param/checks.par", "# faults\nips NoDevice wp X 1\nips Appl1 wp\nips Appl1 set MaxSpeed 1\nips Appl1 wp NoParameter 1\n" +
                "node 2 ips Appl1 wp MaxSpeed\nips NoDevice2 wp X 1\nips Appl1 wp MaxSpeed 5 node\n");
            EditParameters file = Sample.Pib.Parameters.GetDevices().Single(d => d.Name == "checks").GetParameters().Single();

            // Loading goes on past the faults; a keyword that ends a line has no token after it.
            EditParameter last = Assert.Single(file.List);
            // Only the last line loads: its value is 5, and the trailing node with nothing after
            // it leaves MacId at -1.
            Assert.Equal((5, -1), ((int)last.Value, last.MacId));
            Assert.Equal((2, "NoDevice"), (file.UnknownDevice, file.UnknownDeviceTxt));
            // A line without "wp" (line 4) is a syntax error, not an unknown parameter.
            Assert.Equal((5, "NoParameter"), (file.UnknownParameter, file.UnknownParameterTxt));
            Assert.Equal((3, "ips Appl1 wp"), (file.SyntaxError, file.SyntaxErrorTxt));
        }

        [Fact]
        public void Activate_TheControllerTakesTheFileOrRefusesIt()
        {
            // The two values read straight from the devices show the color 1 file took effect on
            // the controller.
            Assert.True(RobotFiles().Single(f => f.Color == 1).Activate());
            Assert.Equal(5.0, ControllerValue("BrushDev1", "OffsetA"));
            Assert.Equal(120.0, ControllerValue("AirReg", "Setpoint"));

            // fast is not a number, so the controller refuses the line.
            Sample.Write("param/refused.par", "ips Appl1 wp MaxSpeed fast\n");
            EditParameters refused = Sample.Pib.Parameters.GetDevices().Single(d => d.Name == "refused").GetParameters().Single();
            StringWriter log = new StringWriter();
            TextWriter stderr = Console.Error;
            // Console.Error is swapped for a StringWriter to catch the library's log, and restored
            // in finally so a failed assertion doesn't leave later tests writing into it.
            Console.SetError(log);
            try
            {
                Assert.False(refused.Activate());
            }
            finally
            {
                Console.SetError(stderr);
            }
            // The controller's log message reaches the library's log.
            Assert.Contains("Error: 'ips Appl1 wp MaxSpeed fast' refused", log.ToString());
        }
    }
}
