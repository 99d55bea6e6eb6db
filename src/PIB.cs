/*
 * Keeps one process-wide connection to an ICI/IPS server and hands out wrappers, built on first
 * use, for the devices that server reports. Instance runs an ICI Who() discovery until a node
 * shares the first two octets with the ICI_NETWORK variable or a fallback address. It then calls
 * CreateInstance, which runs the private constructor once. Device arrays, active selections,
 * Network and Util are built on first access under the one static lock and then cached. A failed
 * device query is logged and leaves its cache null, so the next access tries again.
 */
namespace DRAVEVIO.Robotics.Paint.PIB
{
    using DRAVEVIO.Robotics.Paint;
    using DRAVEVIO.Robotics.Paint.IO.FileServices;
    using DRAVEVIO.Robotics.Paint.IPS.Util;
    using DRAVEVIO.Robotics.Paint.Logging;
    using ici;
    using ici.ips;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Entry point to the PIB, shared as a single instance.
    /// </summary>
    public class PIB
    {
        /// <summary>
        /// The single static lock guarding the shared instance and every cache, so all of these
        /// serialize on it; the two active-device setters do not take it.
        /// </summary>
        private static object _lockObject = new object();

        #region Constructors : Singleton pattern

        /// <summary>
        /// Initializes a new instance of the PIB class, making sure the shared instance exists.
        /// </summary>
        public PIB()
        {
            // Reading Instance is done only for its side effect of running discovery and
            // connection if needed; the fields of the object being constructed here stay at their
            // defaults.
            _ = Instance;
        }

        /// <summary>
        /// Initializes a new instance of the PIB class connected to the given host.
        /// </summary>
        /// <param name="host">
        /// A <see cref="String"/>.
        /// </param>
        private PIB(string host)
        {
            try
            {
                // IPAddress.Parse throws on text that is not a literal IP address, and that error,
                // like any other here, is rethrown as a plain Exception whose message carries the
                // full text of the original.
                _ips = new IPS(IPAddress.Parse(host));
                _brushDevices = null;

                if (_ips != null)
                {
                    // Forwards server log messages into the local Log; the finalizer removes this
                    // same handler.
                    _ips.OnLogMessage += new OnLogMessageDelegate(_ips_OnLogMessage);
                    _fileServices = FileServicesFactory.CreateIpsFileServices();
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.ToString());
            }
        }

        /// <summary>
        /// Finalizes an instance of the PIB class.
        /// </summary>
        ~PIB()
        {
            // Removing with a newly created delegate works because delegates to the same method on
            // the same target compare equal.
            if (_ips != null)
                _ips.OnLogMessage -= new OnLogMessageDelegate(_ips_OnLogMessage);
        }

        /// <summary>
        /// Creates the shared instance for the given address if it does not exist yet.
        /// </summary>
        /// <param name="url"></param>
        /// <returns>The shared instance.</returns>
        public static PIB CreateInstance(string url)
        {
            try
            {
                // Only the first call creates an instance; later calls return it and ignore url,
                // and no lock is taken here, though Instance calls this from inside _lockObject.
                if (_instance == null)
                    _instance = new PIB(url);
                return _instance;
            }
            catch (Exception err)
            {
                throw new Exception(err.ToString());
            }
        }

        /// <summary>
        /// Gets the shared instance, discovering the server if needed.
        /// </summary>
        /// <returns>
        /// The shared <see cref="PIB"/>.
        /// </returns>
        public static PIB Instance
        {
            get
            {
                try
                {
                    lock (_lockObject)
                    {
                        if (_instance == null)
                        {
                            // The returned array is ignored; discovery is used for its side effect
                            // of setting _serverAddress.
                            DiscoveredServerAddresses();

                            if (string.IsNullOrEmpty(_serverAddress))
                            {
                                // Blocks while holding _lockObject until some node passes the
                                // network check, retrying every 500 ms and logging a warning each
                                // time, so other threads reading any locked member wait too.
                                while (string.IsNullOrEmpty(_serverAddress))
                                {
                                    Log.Msg(Log.Severity.Warning, "No ICI server discovered at first attempt, retrying...");
                                    DiscoveredServerAddresses();
                                    Thread.Sleep(500);
                                }
                            }
                            CreateInstance(_serverAddress);
                        }
                        return _instance;
                    }
                }
                catch (Exception err)
                {
                    throw new Exception(err.ToString());
                }
            }
        }
        #endregion Constructors

        public IPS IPS
        {
            get { return _ips; }
        }

        public FileServices FileServices
        {
            get { return _fileServices; }
        }

        /// <summary>
        /// Set only by the private constructor, right after the IPS connection is created.
        /// </summary>
        internal readonly FileServices _fileServices;

        internal IPS _ips;

        /// <summary>
        /// Written by discovery with the address of the last matching node; it is static and never
        /// cleared.
        /// </summary>
        private static string _serverAddress;

        private void _ips_OnLogMessage(IciNode node, LogMessage msg)
        {
            Log.Msg(msg.Severity, msg.ToString());
        }

        private static string[] DiscoveredServerAddresses()
        {
            var discovered = new List<string>();
            // An empty Who() result leaves _serverAddress unchanged and returns an empty array.
            IciNode[] nodes = IciClientNode.Instance.Who();
            Dns.GetHostEntry(Dns.GetHostName());

            if (nodes.Length > 0)
            {
                if (nodes.Length > 1)
                    Log.Msg(Log.Severity.Warning, "Discovered more than one ICI server!.");
                foreach (IciNode node in nodes)
                {
                    if(CheckWhetherInSameNetwork(Environment.GetEnvironmentVariable("ICI_NETWORK") ?? "192.168.0.1", "255.255.0.0", node.Address))
                        _serverAddress = node.Address;
                          
                        discovered.Add(node.Address);
                    Log.Msg(Log.Severity.Information, "Discovered IciNode: '" + node.ToString() + "'");
                }
            }
            return discovered.ToArray();
        }

        private static bool CheckWhetherInSameNetwork(string firstIP, string subNet, string secondIP)
        {
            uint ipSubnet = ConvertIPToUint(subNet);
            uint ip1 = ConvertIPToUint(firstIP);
            uint ip2 = ConvertIPToUint(secondIP);

            // ANDing with the mask keeps only the network part of each address; text that is not
            // an address makes IPAddress.Parse throw.
            uint network1 = ip1 & ipSubnet;
            uint network2 = ip2 & ipSubnet;

            if (network1 == network2) return true;
            else return false;
        }

        public static uint ConvertIPToUint(string ipAddress)
        {
            IPAddress ip = IPAddress.Parse(ipAddress);
            byte[] ipBytes = ip.GetAddressBytes();
            // little endien
            uint value = (uint)ipBytes[3] << 24;
            value += (uint)ipBytes[2] << 16;
            value += (uint)ipBytes[1] << 8;
            value += (uint)ipBytes[0];
            return value;
        }

        #region Properties (12) 

        private static PIB _instance;

        /*PIB Commons*/

        /// <summary>
        /// Gets the parameters of the PIB.
        /// </summary>
        /// <returns>
        /// A <see cref="ParametersCollection"/>.
        /// </returns>
        public ParametersCollection Parameters
        {
            get
            {
                try
                {
                    lock (_lockObject)
                    {
                        // A new collection is built on every read; it only holds a reference back
                        // to this instance.
                        return new ParametersCollection(this);
                    }
                }
                catch (Exception err)
                {
                    throw new Exception(base.GetType().ToString() + "::Parameters{get}", err);
                }
            }
        }

        /// <summary>
        /// Null means either not loaded yet or the last load failed.
        /// </summary>
        private volatile Applicator[] _applicators;

        public Applicator[] Applicators
        {
            get
            {
                lock (_lockObject)
                {
                    // A failed load is logged and leaves null, so this read returns null and the
                    // next read retries.
                    if (_applicators == null) InitializeApplicators();
                    return _applicators;
                }
            }
        }

        private void InitializeApplicators()
        {
            try
            {
                // Each IPS device of type "applicator" becomes one Applicator, in the order the
                // server returns them.
                ici.ips.Device[] ipsdevices = _ips.GetDevicesOfType("applicator");
                var applicators = new List<Applicator>();
                foreach (ici.ips.Device device in ipsdevices)
                    applicators.Add(new Applicator(device));

                _applicators = applicators.ToArray();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        private volatile BrushDevice[] _brushDevices;
        private BrushDevice _activeBrushDevice;

        public BrushDevice[] BrushDevices
        {
            get
            {
                lock (_lockObject)
                {
                    if (_brushDevices == null)
                    {
                        InitializeBrushDevices();
                    }
                    return _brushDevices;
                }
            }
        }

        private void InitializeBrushDevices()
        {
            try
            {
                ici.ips.Device[] ipsdevices = _ips.GetDevicesOfType("brushdevice");
                var brushDevices = new List<BrushDevice>();
                foreach (ici.ips.Device device in ipsdevices)
                    brushDevices.Add(new BrushDevice(this, device));

                _brushDevices = brushDevices.ToArray();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Gets and sets the ActiveBrushDevice.
        /// </summary>
        /// <returns>
        /// A BrushDevice.
        /// </returns>
        public BrushDevice ActiveBrushDevice
        {
            get
            {
                try
                {
                    lock (_lockObject)
                    {
                        if (_activeBrushDevice == null)
                        {
                            // Reading BrushDevices re-enters _lockObject, which C# allows for the
                            // thread that already owns it, and may trigger the device load.
                            if (this.BrushDevices != null && this.BrushDevices.Length > 0)
                                _activeBrushDevice = this.BrushDevices.FirstOrDefault();
                        }
                        // Stays null when no brush devices exist or loading failed.
                        return _activeBrushDevice;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(base.GetType().ToString() + "::ActiveBrushDevice{get}", e);
                }
            }
            set
            {
                try
                {
                    // Takes no lock and does not check that value is one of BrushDevices;
                    // assigning null makes the next read fall back to the first device again.
                    _activeBrushDevice = value;
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
        }

        private volatile ConveyorTracker[] _conveyorTrackers;
        private ConveyorTracker _activeConveyorTracker;

        public ConveyorTracker[] ConveyorTrackers
        {
            get
            {
                lock (_lockObject)
                {
                    if (_conveyorTrackers == null)
                    {
                        InitializeConveyorTrackers();
                    }
                    return _conveyorTrackers;
                }
            }
        }

        private void InitializeConveyorTrackers()
        {
            try
            {
                // Same pattern as the other device loads; trackers also receive this PIB.
                ici.ips.Device[] ipsdevices = _ips.GetDevicesOfType("conveyortracker");
                var convtracker = new List<ConveyorTracker>();
                foreach (ici.ips.Device device in ipsdevices)
                    convtracker.Add(new ConveyorTracker(this, device));

                _conveyorTrackers = convtracker.ToArray();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Gets and sets the ActiveConveyorTracker.
        /// </summary>
        /// <returns>
        /// A ConveyorTracker.
        /// </returns>
        public ConveyorTracker ActiveConveyorTracker
        {
            get
            {
                try
                {
                    lock (_lockObject)
                    {
                        // Same defaulting as ActiveBrushDevice: the first tracker when none is
                        // chosen, null when none exist or loading failed.
                        if (_activeConveyorTracker == null)
                            if (this.ConveyorTrackers != null && this.ConveyorTrackers.Length > 0)
                                _activeConveyorTracker = this.ConveyorTrackers.FirstOrDefault();

                        return _activeConveyorTracker;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(base.GetType().ToString() + "::ActiveConveyorTracker{get}", e);
                }
            }
            set
            {
                try
                {
                    // Like the brush setter, this takes no lock, and null restores the
                    // first-tracker default on the next read.
                    _activeConveyorTracker = value;
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
        }

        private Network _network;

        public Network Network
        {
            get
            {
                lock (_lockObject)
                {
                    // Created once and cached, and receives this instance.
                    if (_network == null)
                        _network = new Network(this);

                    return _network;
                }
            }
        }

        private Util _util;

        public DRAVEVIO.Robotics.Paint.IPS.Util.Util Util
        {
            get
            {
                lock (_lockObject)
                {
                    // Util wraps the raw IPS connection, and is null-backed on an instance whose
                    // _ips was never set.
                    if (_util == null)
                        _util = new Util(_ips);

                    return _util;
                }
            }
        }

        #endregion Properties
    }
}
