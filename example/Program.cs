/*
 * Reads the controller's contents through the PIB singleton and prints them to the console as an
 * indented outline. It lists applicators with their signals, brush devices with their channels and
 * brush tables, conveyor trackers, network adapters, and each parameter device's files with their
 * parameters. It only reads and prints, and writes nothing back.
 */
using System;
using DRAVEVIO.Robotics.Paint.PIB;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.PIB.Example
{
    /// <summary>
    /// Prints what the controller holds, as the library sees it. Writes no file.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            PIB pib = PIB.Instance;

            foreach (Applicator applicator in pib.Applicators)
            {
                Console.WriteLine("Applicator " + applicator.Name + ":");
                foreach (Signal signal in applicator.IPSDevice.Signals)
                    Console.WriteLine("  " + signal.Name + " = " + signal.Value);
            }

            foreach (BrushDevice device in pib.BrushDevices)
            {
                Console.WriteLine("Brush device " + device.Name + ": table " + device.BrushTable + ", brush " + device.BrushNumber);
                foreach (BrushChannelInfo channel in device.BrushChannelsInfo)
                    Console.WriteLine("  Channel " + channel.ChannelName + " (" + channel.Name + "): " + channel.Min + " to " + channel.Max + " " + channel.Unit);
                foreach (BrushTable table in device.BrushTables)
                {
                    Console.WriteLine("  " + table.Name + ":");
                    // Each brush line shows its index, then the brush's own ToString text, then
                    // its comment.
                    foreach (Brush brush in table)
                        Console.WriteLine("    " + brush.Index + ": " + brush + " " + brush.Comment);
                }
            }

            // Speed is printed through its Value property rather than as the speed object itself.
            foreach (ConveyorTracker tracker in pib.ConveyorTrackers)
                Console.WriteLine("Conveyor tracker " + tracker.Name + ": encoder " + tracker.Encoder.Name + ", speed " + tracker.Speed.Value);

            foreach (Adapter adapter in pib.Network.Adapters)
                Console.WriteLine("Adapter " + adapter.Name);

            // Parameters are grouped by device, then by file, and each prints as its owner and
            // name joined by a dot, so parameters with the same name but different owners stay
            // distinct.
            foreach (Device device in pib.Parameters.GetDevices())
            {
                Console.WriteLine("Parameter device " + device.Name + ":");
                foreach (EditParameters file in device.GetParameters())
                {
                    Console.WriteLine("  " + file.FileInfo.Name + " (color " + file.Color + "):");
                    foreach (EditParameter parameter in file.List)
                        Console.WriteLine("    " + parameter.Owner + "." + parameter.Name + " = " + parameter.Value);
                }
            }
        }
    }
}
