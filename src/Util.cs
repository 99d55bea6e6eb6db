using System;
using ici;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.IPS.Util
{
    /// <summary>
    /// Helpers for the controller's devices and commands.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Initializes a new instance of the Util class for the given IPS.
        /// </summary>
        /// <param name="ips">The IPS the helpers are used with.</param>
        public Util(ici.ips.IPS ips)
        {
        }

        /// <summary>
        /// Finds a signal by name, in any letter case.
        /// </summary>
        /// <param name="signals">The signals to search.</param>
        /// <param name="name">The name to find.</param>
        /// <returns>The signal, or null when none has the name.</returns>
        public static Signal FindSignal(Signal[] signals, string name)
        {
            return Find(signals, name);
        }

        /// <summary>
        /// Finds a parameter by name, in any letter case.
        /// </summary>
        /// <param name="parameters">The parameters to search.</param>
        /// <param name="name">The name to find.</param>
        /// <returns>The parameter, or null when none has the name.</returns>
        public static Parameter FindParameter(Parameter[] parameters, string name)
        {
            return Find(parameters, name);
        }

        private static T Find<T>(T[] values, string name) where T : SignalBase
        {
            foreach (T value in values)
            {
                if (value != null && value.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            return null;
        }

        /// <summary>
        /// Has the controller run the commands of a file.
        /// </summary>
        /// <param name="node">The node that runs the file.</param>
        /// <param name="path">The file's path on the controller.</param>
        /// <returns>True when the controller ran the whole file.</returns>
        public bool CallFile(IciNode node, string path)
        {
            return usercmd.execute(node, "call " + path).result == 0;
        }
    }
}
