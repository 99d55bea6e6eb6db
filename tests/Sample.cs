using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// The library's instance is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Paint.PIB.Tests
{
    /// <summary>
    /// The sample controller, copied to a folder of its own before the first PIB.Instance.
    /// </summary>
    internal static class Sample
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "pib-tests-" + Guid.NewGuid().ToString("N"));

        static Sample()
        {
            string source = Path.Combine(AppContext.BaseDirectory, "controller");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Root, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Environment.SetEnvironmentVariable("IPS_ROOT", Root);
            Environment.SetEnvironmentVariable("ICI_NETWORK", "127.0.0.1");

            // PIB.Instance retries discovery for ever, so a controller it can't find fails the tests
            // here instead of hanging them.
            Task<PIB> connect = Task.Run(() => PIB.Instance);
            if (!connect.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("PIB.Instance found no controller in ICI_NETWORK");
            Pib = connect.Result;
        }

        internal static readonly PIB Pib;

        internal static BrushDevice BrushDev1
        {
            get { return Pib.BrushDevices[0]; }
        }

        /// <summary>
        /// Writes a file of the controller.
        /// </summary>
        internal static void Write(string path, string text)
        {
            File.WriteAllText(Path.Combine(Root, path), text);
        }
    }
}
