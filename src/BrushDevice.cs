/*
 * Wraps an IPS device that drives brushes: it tracks the selected brush table and brush number
 * through the device's "Table" and "Number" signals, lists and creates the table files kept under
 * the device's path, and builds per-channel information. BrushTableChanged and BrushNumberChanged
 * watch their signal only while at least one handler is attached, and each new handler is called
 * at once with the cached value. While handlers are attached, the getters return the value cached
 * from signal changes; with none, they read the signal directly. HotEditBrush sends a brush's
 * values as a command to the IPS main node.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ici.ips;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.IPS.Util;



namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// Shared by both change events, which pass this device and the new integer value.
    /// </summary>
    public delegate void Handler<SenderType,Type>(SenderType sender, Type state);

    public class BrushDevice : IComparable 
    {
        private readonly ici.ips.Device _ipsDevice;        
        
        private   Signal m_SignalTable = null;
        private   Signal m_SignalNumber = null;
        private readonly PIB         m_PIB;

        /// <summary>
        /// Gets the IPS device.
        /// </summary>
        public ici.ips.Device Device
        {
            get { return _ipsDevice; }
        }
        
        /// <summary>
        /// Failures are logged, not thrown, so a device is still created when the signal lookup
        /// fails, with m_SignalTable and m_SignalNumber left null.
        /// </summary>
        internal BrushDevice(PIB pib,ici.ips.Device ipsDevice)
        {
            try
            {
                m_PIB = pib;

                _ipsDevice = ipsDevice;

                m_SignalTable = Util.FindSignal(ipsDevice.Signals, "Table");
                m_SignalNumber = Util.FindSignal(ipsDevice.Signals, "Number");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
       
        /// <summary>
        /// Gets the PIB in which the Devices resides
        /// </summary>
        public PIB PIB
        {
            get { return m_PIB; }
        }

        /// <summary>
        /// Gets name of the Device
        /// </summary>
        public string Name
        {
            get
            {
                return _ipsDevice.Name;
            }
        }

        /// <summary>
        /// ToSting()
        /// </summary>
        /// <returns>name</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// int.MinValue marks that no table number has been read yet. A handler attached before any
        /// read or signal change receives this value.
        /// </summary>
        private int _brushTable = int.MinValue;
        private event Handler<BrushDevice, int> m_BrushTableChanged = null;

        /// <summary>
        /// Gets and sets the brush table of th BrushDevice. 
        /// A BrushTable is the collection of Brushes.
        /// </summary>
        public event Handler<BrushDevice, int> BrushTableChanged
        {
            add
            {
                // The signal handler is attached only for the first subscriber, so the signal is
                // watched once however many handlers join.
                if (m_BrushTableChanged == null || m_BrushTableChanged.GetInvocationList().Length < 1)
                {
                    m_BrushTableChanged += value;

                    if (m_SignalTable != null)
                        m_SignalTable.ValueChanged += new ChangedEventHandler<SignalBase>(m_SignalTable_ValueChanged);
                }
                else
                    m_BrushTableChanged += value;

                // The new handler is called at once with the cached number. Attaching doesn't read
                // the signal first, so the value may be int.MinValue or out of date.
                value(this, _brushTable);
            }
            remove 
            { 
                m_BrushTableChanged -= value;
                // The signal handler is detached after the last subscriber leaves. Removing a
                // freshly created delegate works because delegate equality compares target and
                // method.
                if (m_BrushTableChanged == null || m_BrushTableChanged.GetInvocationList().Length < 1)
                {
                    if (m_SignalTable != null)
                        m_SignalTable.ValueChanged -= new ChangedEventHandler<SignalBase>(m_SignalTable_ValueChanged);
                }
            }
        }


        private void m_SignalTable_ValueChanged(SignalBase sender)
        {
            try
            {
                // The number is cached before firing, so handlers and the BrushTable getter see
                // the new value. Failures are wrapped with the type and method name and rethrown
                // to whoever raised the signal change.
                _brushTable = (int)sender.Value;

                FireBrushTableChanged();
            }
            catch(Exception ex)
            {
                throw new Exception(this.GetType() + "::m_SignalTable_ValueChanged(...)",ex);
            }
        }

        /// <summary>
        /// Gets or sets the Brushtable for the BrushDevice.
        /// </summary>
        public int BrushTable
        {
            get
            {
                try
                {
                    // With subscribers, _brushTable is kept current by m_SignalTable_ValueChanged,
                    // so the signal isn't read. With none, it is read on every call, and with no
                    // Table signal the last stored value is returned.
                    if (m_BrushTableChanged == null || m_BrushTableChanged.GetInvocationList().Length < 1)
                    {
                        if (m_SignalTable != null)
                            _brushTable = (int)m_SignalTable.Value;
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return _brushTable;
            }
            set
            {
                try
                {
                    // The cache is set and the signal written before handlers are fired, so they
                    // receive the new number. Failures are logged, not thrown.
                    _brushTable = value;
                    if (m_SignalTable != null)
                        m_SignalTable.Value = value;
                        
                    FireBrushTableChanged();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, unlike BrushChannelInfo's pool-thread
        /// event.
        /// </summary>
        private void FireBrushTableChanged()
        {
            if (m_BrushTableChanged != null)
                m_BrushTableChanged(this, _brushTable);
        }

        /// <summary>
        /// Sets the Brush table for the Brush Device
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>True if success</returns>
        public bool SetBrushTable(int value)
        {
            try
            {
                this.BrushTable = value;
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Starts at int.MinValue, as _brushTable does, until the Number signal is read or changes.
        /// </summary>
        private int m_BrushNumber = int.MinValue;
        private event Handler<BrushDevice, int> m_BrushNumberChanged = null;
        /// <summary>
        /// Gets and sets the brush number of th BrushDevice.
        /// A BrushNumber is an index to a specific brush in the current BrushTable.
        /// </summary>
        public int BrushNumber
        {
            get
            {
                try
                {
                    // There is no null check on the Number signal here. When it is missing, the
                    // access throws, the exception is logged and the cached value is returned.
                    if (m_BrushNumberChanged == null || m_BrushNumberChanged.GetInvocationList().Length == 0)
                        m_BrushNumber = (int)m_SignalNumber.Value;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return m_BrushNumber;
            }
            set
            {
                try
                {

                    // Unlike BrushTable, setting the same number again neither writes the signal
                    // nor raises the event. The number is read through the getter, so with no
                    // subscribers it is compared with the signal and not with a stale cache.
                    if (BrushNumber == value) return;

                    m_BrushNumber = value;
                    m_SignalNumber.Value = value;
                    FireBrushNumberChanged();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public event Handler<BrushDevice, int> BrushNumberChanged
        {
            add
            {
                if (m_BrushNumberChanged == null || m_BrushNumberChanged.GetInvocationList().Length < 1)
                {
                    m_BrushNumberChanged += value;

                    if (m_SignalNumber != null)
                        m_SignalNumber.ValueChanged += new ChangedEventHandler<SignalBase>(m_SignalNumber_ValueChanged);
                }
                else
                    m_BrushNumberChanged += value;

                // As with BrushTableChanged, the new handler immediately receives the cached
                // number, which may be int.MinValue.
                value(this, m_BrushNumber);
            }
            remove
            {
                m_BrushNumberChanged -= value;

                if (m_BrushNumberChanged == null || m_BrushNumberChanged.GetInvocationList().Length < 1)
                {
                    if (m_SignalNumber != null)
                        m_SignalNumber.ValueChanged -= new ChangedEventHandler<SignalBase>(m_SignalNumber_ValueChanged);
                }
            }

        }

        private void m_SignalNumber_ValueChanged(SignalBase sender)
        {
            // A null sender leaves the cache unchanged, but handlers are still fired with the
            // previous number.
            if (sender != null)
                m_BrushNumber = (int)sender.Value;
            
            FireBrushNumberChanged();
        }

        private void FireBrushNumberChanged()
        {
            if (m_BrushNumberChanged != null)
                m_BrushNumberChanged(this, m_BrushNumber);
        }


        /// <summary>
        /// Gets the number of Brush channels for BrushDevice
        /// </summary>
        public int BrushChannels
        {
            get 
            {
                // The count is the number of the device's child connections, with 0 when the
                // device or its children are null. BrushTable checks a copied brush's value count
                // against this.
                if (_ipsDevice == null) return 0;
                if (_ipsDevice.Children == null) return 0;
                return _ipsDevice.Children.Length;
            }
        }
      
        /// <summary>
        /// Gets a list containing all BrushTables for the BrushDevice.
        /// </summary>
        public IList<BrushTable> BrushTables
        {
            get
            {
                // Each access builds a fresh list by scanning the device directory, which is
                // created first if missing.
                List<BrushTable> tables = new List<BrushTable>();

                try
                {
                    if (PIB != null && PIB.FileServices != null && _ipsDevice != null)
                    {
                        if (!PIB.FileServices.DirectoryExists(_ipsDevice.Path))
                            PIB.FileServices.CreateDirectory(_ipsDevice.Path);
                            
                        ICollection<FileInfo> files = PIB.FileServices.GetFiles(_ipsDevice.Path, string.Empty);

                        foreach (FileInfo file in files)
                        {
                            // Case-insensitive match on the whole name: "Table3.bt" and
                            // "TABLE12.BT" match, while "Table.bt" and "Table3.bt.bak" don't.
                            Match m = Regex.Match(file.Name, @"(?i)^table(?<Index>\d+)\.bt$");

                            if (m.Success)
                            {
                                tables.Add(new BrushTable(this, file));
                            }
                        }
                    }

                    // Sorting uses BrushTable's comparison, so tables come in ascending index
                    // order. If an error stops the scan earlier, the tables found so far are
                    // returned unsorted.
                    tables.Sort();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                return tables.AsReadOnly();
            }
        }

        /// <summary>
        /// Deletes the specified BrushTable.
        /// </summary>
        /// <param name="brushTable">BrushTable to delete in the BrushDevice.</param>
        public void DeleteBrushTable(BrushTable brushTable)
        {
            try
            {
                if (brushTable == null) return;
                // Only the file is deleted; BrushTable objects already handed out keep their
                // loaded brushes.
                PIB.FileServices.DeleteFile(brushTable.FileInfo.Path);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Gets the specified BrushTable.
        /// </summary>
        /// <param name="index">Index of the requested BrushTable</param>
        /// <returns>returns the requested BrushTable</returns>
        public BrushTable GetBrushTable(int index)
        {
            // Each call scans the directory again through BrushTables. Null is returned when no
            // table has the index.
            IList<BrushTable> brushTables = this.BrushTables;

            for (int i = 0; i < brushTables.Count; i++)
            {
                if (brushTables[i].Index == index)
                    return brushTables[i];   
            }

            return null;
        }
        
        /// <summary>
        /// Gets the BrushDeviceConnection
        /// </summary>
        public DeviceConnection[] Channels
        {
            get { return _ipsDevice.Children; }
        }
        
        private BrushChannelInfo[] m_BrushChannelsInfo=null;


        /// <summary>
        /// Gets the channel information for each brush channel of this BrushDevice.
        /// </summary>
        public BrushChannelInfo[] BrushChannelsInfo
        {
            get 
            {
                try
                {
                    // The channel info is built once and cached. If building throws, nothing is
                    // cached, null is returned, and the next access tries again.
                    if (m_BrushChannelsInfo == null)
                    {
                        DeviceConnection[] channels = Channels;
                        // A device with no children gets an empty array, which isn't cached.
                        if (channels == null) return new BrushChannelInfo[0];

                        BrushChannelInfo[] channelsInfo = new BrushChannelInfo[Channels.Length];

                        for (int i = 0; i < Channels.Length; i++)
                        {
                            // Looks among the children of the channel signal's owner for one named
                            // like the signal. If found, that child's signal owner supplies the
                            // range parameters and the signal name becomes Name; otherwise the
                            // owner itself and its name are used.
                            DeviceConnection offset=GetChild(Channels[i].Signal.Owner.Children, Channels[i].Signal.Name);

                            if (offset != null)
                                channelsInfo[i] = new BrushChannelInfo(this, offset.Signal.Owner, Channels[i].Signal.Name, Channels[i].Name);
                            else
                                channelsInfo[i] = new BrushChannelInfo(this, Channels[i].Signal.Owner, Channels[i].Signal.Owner.Name, Channels[i].Name);
                        }

                        m_BrushChannelsInfo = channelsInfo;
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                return m_BrushChannelsInfo;
            }
        }

        /// <summary>
        /// Gets the components for Children field in Devices.ipc file.
        /// </summary>
        /// <param name="children">Connections of the signal and channel name found in the Devices.ipc files</param>
        /// <param name="name">Requested name</param>
        /// <returns>Returns DeviceConnection.</returns>
        public DeviceConnection GetChild(DeviceConnection[] children, string name)
        {
            // Returns the first non-null child whose name matches, ignoring case; a null array
            // throws.
            for (int i = 0; i < children.Length; i++)
                if (children[i] != null && children[i].Name.Equals(name,StringComparison.OrdinalIgnoreCase))
                    return children[i];

            return null;
        }

        /// <summary>
        /// Copies a BrushTable into another BrushTable.
        /// </summary>
        /// <param name="source">The source file.</param>
        /// <param name="destination">The destination file.</param>
        /// <returns>True if success.</returns>
        public bool CopyBrushFile(int source, int destination)
        {
            try
            {
                // When no table has the source index, GetBrushTable returns null, the destination
                // is created without brushes, and true is still returned.
                BrushTable dstBt = CreateNewBrushTable(destination, this.GetBrushTable(source));
                if (dstBt != null) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a BrushTable.
        /// </summary>
        /// <param name="BrushTableNumber">Name of new brusTable</param>
        /// <param name="brushTable">The base of new BrushTable</param>
        /// <returns>Returns the created BrushTable</returns>
        public BrushTable CreateNewBrushTable(int BrushTableNumber, BrushTable brushTable)
        {
            BrushTable tbl;
            try
            {
                StringBuilder strBld = new StringBuilder();
                // Path is the device path plus "/Table", the number and ".bt". For example, 7
                // gives ".../Table7.bt", which matches the BrushTables pattern.
                strBld.Append(_ipsDevice.Path);
                strBld.Append("/Table");
                strBld.Append(BrushTableNumber);
                strBld.Append(".bt");

                IO.FileServices.File file = this.PIB.FileServices.CreateFile(strBld.ToString());
                tbl = new BrushTable(this, FileInfo.From(file));

                if (brushTable != null)
                {
                    foreach (Brush b in brushTable)
                    {
                        // Each copy first reads the new file, then throws when the source brush's
                        // value count differs from BrushChannels. That exception is logged below
                        // and null is returned.
                        tbl.CreateNewBrush(b);
                    }
                }

                // The Save result isn't checked, so the table is returned even when writing
                // failed.
                tbl.Save();
                return tbl;
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
       }

        /// <summary>
        /// Creates a new BrushTable.
        /// </summary>
        /// <param name="BrushTableNumber">Name of new BrushTable</param>
        /// <returns>Returns the new Brushtable</returns>
        public BrushTable CreateNewBrushTable(int BrushTableNumber)
        {
            BrushTable tbl;
            try
            {
                StringBuilder strBld = new StringBuilder();
                strBld.Append(_ipsDevice.Path);
                strBld.Append("/Table");
                strBld.Append(BrushTableNumber);
                strBld.Append(".bt");

                IO.FileServices.File file = this.PIB.FileServices.CreateFile(strBld.ToString());

                tbl = new BrushTable(this, FileInfo.From(file)); 

                // Adds one brush with a "0" for each channel. A null Channels array throws, which
                // is logged, and null is returned.
                tbl.CreateNewBrush();

                tbl.Save();

                return tbl;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return null;
        }

        /// <summary>
        /// Hot edits the brush. A brush edited with hot edit will automatically be used by the system.
        /// </summary>
        /// <param name="brush">Brush to hotedit</param>
        /// <returns>True if success</returns>
        public bool HotEditBrush(Brush brush)
        {
            try
            {
                if (brush == null) return false;
                
                StringBuilder strBld = new StringBuilder();
                // The command has the form "ips <name> bt <index> = v1 v2 ...". For example,
                // device Brush1, brush 3 with values 1.5 and 0 gives "ips Brush1 bt 3 = 1.5 0".
                // Values are formatted with the current culture, and the table file isn't written.
                strBld.Append("ips ");
                strBld.Append(Name);
                strBld.Append(" bt ");
                strBld.Append(brush.Index);
                strBld.Append(" =");

                for (int i = 0; i < brush.Data.Length; i++)
                {
                    strBld.Append(" ");
                    strBld.Append(System.Convert.ToString(brush.Data[i].Value));
                }

                ici.usercmd.response response = ici.usercmd.execute(PIB.IPS.MainNode, strBld.ToString());

                // Only a result of 0 counts as success.
                if (response.result != 0) return false;

                return true;

            }
            catch(Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the lowest table index from 1 to 9998 that has no file, or 0 when all are taken
        /// or the scan fails.
        /// </summary>
        public int GetUnusedBrushIndex()
        {
            try
            {
                bool found;
                IList<BrushTable> tables = this.BrushTables;

                for (int i = 1; i < 9999; i++)
                {
                    found = false;

                    foreach (BrushTable tbl in tables)
                    {
                        if (tbl.Index == i)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found) return i;

                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return 0;
        }

        /// <summary>
        /// Compares two BrushDevice objects
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {
            // Anything that isn't a BrushDevice sorts before this one. Otherwise, names are
            // compared with the culture-sensitive string comparison.
            if (obj as BrushDevice == null)
                return -1;

            return this.Name.CompareTo((obj as BrushDevice).Name);     
        }

        
    }
}
