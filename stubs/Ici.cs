// STAND-IN: not the paint controller's client library. This file is a small in-process
// replacement for its namespace `ici` (node discovery and user commands), so that the library can
// run without a controller. The controller it plays is loaded from $IPS_ROOT/devices.txt, and its
// files are those under IPS_ROOT (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ici
{
    /// <summary>
    /// Stand-in for the client's view of the network: finds the one stand-in controller node.
    /// </summary>
    public class IciClientNode
    {
        /// <summary>
        /// The shared client.
        /// </summary>
        public static readonly IciClientNode Instance = new IciClientNode();

        private IciNode m_Node;

        /// <summary>
        /// Finds the controller nodes: the stand-in node at 127.0.0.1 when $IPS_ROOT/devices.txt
        /// exists, else none. The node is loaded once and then kept.
        /// </summary>
        /// <returns>The nodes found.</returns>
        public IciNode[] Who()
        {
            string root = Environment.GetEnvironmentVariable("IPS_ROOT") ?? string.Empty;
            if (m_Node == null && File.Exists(Path.Combine(root, "devices.txt")))
                m_Node = new IciNode("127.0.0.1", Path.GetFullPath(root));
            return m_Node == null ? new IciNode[0] : new IciNode[] { m_Node };
        }
    }

    /// <summary>
    /// Stand-in for a controller node: holds the controller's devices, linear curves and adapters,
    /// and carries out the user commands sent to it.
    /// </summary>
    public class IciNode
    {
        private readonly string m_Address;
        private readonly string m_Root;
        internal readonly List<ips.Device> Devices = new List<ips.Device>();
        internal readonly List<ips.LinearCurve> Curves = new List<ips.LinearCurve>();
        private readonly List<string> m_Adapters = new List<string>();
        private static readonly char[] Blanks = { ' ', '\t', '\r' };

        /// <summary>
        /// Raised with the command and the reason for each command the node refuses.
        /// </summary>
        internal event Action<string> Refused;

        internal IciNode(string address, string root)
        {
            m_Address = address;
            m_Root = root;
            foreach (string line in File.ReadAllLines(Path.Combine(root, "devices.txt")))
                Load(line.Split(Blanks, StringSplitOptions.RemoveEmptyEntries));
        }

        public string Address
        {
            get { return m_Address; }
        }

        public string FullAddress
        {
            get { return "ici://" + m_Address + "/ips"; }
        }

        public override string ToString()
        {
            return FullAddress;
        }

        #region devices.txt

        private void Load(string[] t)
        {
            if (t.Length == 0 || t[0].StartsWith("#")) return;
            ips.Device device;
            switch (t[0])
            {
                case "adapter":
                    m_Adapters.Add(t[1]);
                    break;
                case "device":
                    Devices.Add(new ips.Device(t[1], t[2]));
                    break;
                case "signal":
                    device = FindDevice(t[1]);
                    device.SignalList.Add(new ips.Signal(device, t[2], ParseValue(t[3])));
                    break;
                case "parameter":
                    device = FindDevice(t[1]);
                    if (t.Length > 6)
                        device.ParameterList.Add(new ips.Parameter(device, t[2], ParseValue(t[3]), t[4], ParseValue(t[5]), ParseValue(t[6])));
                    else
                        device.ParameterList.Add(new ips.Parameter(device, t[2], ParseValue(t[3]), null, null, null));
                    break;
                case "child":
                    string[] target = t[3].Split('.');
                    ips.Device owner = FindDevice(target[0]);
                    ips.DeviceValue value = owner.SignalList.Concat<ips.DeviceValue>(owner.ParameterList).First(v => v.Name == target[1]);
                    FindDevice(t[1]).ChildList.Add(new ips.DeviceConnection(t[2], value));
                    break;
                case "curve":
                    Curves.Add(new ips.LinearCurve(t[1]));
                    break;
                default:
                    throw new FormatException("devices.txt: unknown line '" + string.Join(" ", t) + "'");
            }
        }

        /// <summary>
        /// Reads a value: with a '.' a double, true or false a bool, else an int.
        /// </summary>
        private static object ParseValue(string text)
        {
            if (text.Contains('.')) return double.Parse(text, CultureInfo.InvariantCulture);
            if (text == "true" || text == "false") return bool.Parse(text);
            return int.Parse(text);
        }

        internal ips.Device FindDevice(string name)
        {
            return Devices.Find(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region commands

        internal usercmd.response Execute(string command)
        {
            usercmd.response response;
            try
            {
                response = Run(command.Split(Blanks, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception ex)
            {
                response = new usercmd.response(1, ex.Message);
            }
            if (response.result != 0 && Refused != null)
                Refused("'" + command + "' refused: " + response.reply);
            return response;
        }

        private usercmd.response Run(string[] t)
        {
            if (t.Length == 2 && t[0] == "ip" && t[1] == "0")
                return new usercmd.response(0, string.Join(" ", m_Adapters));
            if (t.Length == 5 && t[0] == "ips" && t[2] == "wp")
                return WriteParameter(t[1], t[3], t[4]);
            if (t.Length > 4 && t[0] == "ips" && t[2] == "bt" && t[4] == "=")
                return HotEditBrush(t);
            if (t.Length == 2 && t[0] == "call")
                return Call(t[1]);
            return new usercmd.response(1, "unknown command");
        }

        /// <summary>
        /// ips &lt;device&gt; wp &lt;parameter&gt; &lt;value&gt;: writes a parameter of a device or
        /// a linear curve, the text read as the parameter's type.
        /// </summary>
        private usercmd.response WriteParameter(string deviceName, string parameterName, string text)
        {
            ips.Device device = FindDevice(deviceName);
            ips.LinearCurve curve = ips.LinearCurve.GetLinearCurve(this, deviceName);
            IEnumerable<ips.Parameter> parameters;
            if (device != null) parameters = device.ParameterList;
            else if (curve != null) parameters = new ips.Parameter[] { curve.Offset, curve.Factor };
            else return new usercmd.response(1, "unknown device '" + deviceName + "'");

            ips.Parameter parameter = parameters.FirstOrDefault(p => p.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase));
            if (parameter == null) return new usercmd.response(1, "unknown parameter '" + parameterName + "'");

            if (parameter.Value is bool) parameter.Value = int.Parse(text) != 0;
            else if (parameter.Value is int) parameter.Value = int.Parse(text);
            else parameter.Value = double.Parse(text, CultureInfo.InvariantCulture);
            return new usercmd.response(0, string.Empty);
        }

        /// <summary>
        /// ips &lt;device&gt; bt &lt;index&gt; = &lt;v1&gt; &lt;v2&gt; ...: takes a brush for a
        /// device, to be used at once.
        /// </summary>
        private usercmd.response HotEditBrush(string[] t)
        {
            if (FindDevice(t[1]) == null) return new usercmd.response(1, "unknown device '" + t[1] + "'");
            int.Parse(t[3]);
            for (int i = 5; i < t.Length; i++)
                double.Parse(t[i], CultureInfo.InvariantCulture);
            return new usercmd.response(0, string.Empty);
        }

        /// <summary>
        /// call &lt;path&gt;: runs each line of a file under the root, skipping blank and '#'
        /// lines and dropping a leading "node &lt;n&gt;"; stops at the first line refused.
        /// </summary>
        private usercmd.response Call(string path)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(m_Root, path)))
            {
                string[] t = line.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#")) continue;
                if (t[0] == "node") t = t.Skip(2).ToArray();

                usercmd.response response = Execute(string.Join(" ", t));
                if (response.result != 0) return response;
            }
            return new usercmd.response(0, string.Empty);
        }

        #endregion
    }

#pragma warning disable CS8981 // the client library's own lower-case names
    /// <summary>
    /// Stand-in for the controller's user commands.
    /// </summary>
    public static class usercmd
    {
        /// <summary>
        /// The answer to a command: result 0 on success, and the reply text.
        /// </summary>
        public class response
        {
            public int result;
            public string reply;

            internal response(int result, string reply)
            {
                this.result = result;
                this.reply = reply;
            }
        }

        /// <summary>
        /// Sends a command to a node.
        /// </summary>
        public static response execute(IciNode node, string command)
        {
            return node.Execute(command);
        }
    }
}
