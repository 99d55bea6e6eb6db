// STAND-IN: not the paint controller's client library. This file is a small in-process
// replacement for its namespace `ici.ips` (the IPS connection, devices, signals, parameters and
// linear curves), so that the library can run without a controller (see README.md).
using System;
using System.Collections.Generic;
using System.Net;
using DRAVEVIO.Robotics.Paint.Logging;

namespace ici.ips
{
    /// <summary>
    /// Handles a log message of a controller node.
    /// </summary>
    public delegate void OnLogMessageDelegate(IciNode node, LogMessage msg);

    /// <summary>
    /// Handles the change of a value.
    /// </summary>
    public delegate void ChangedEventHandler<T>(T sender);

    /// <summary>
    /// Stand-in for a log message of the controller.
    /// </summary>
    public class LogMessage
    {
        private readonly Log.Severity m_Severity;
        private readonly string m_Text;

        internal LogMessage(Log.Severity severity, string text)
        {
            m_Severity = severity;
            m_Text = text;
        }

        public Log.Severity Severity
        {
            get { return m_Severity; }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }

    /// <summary>
    /// Stand-in for the IPS connection to a controller node.
    /// </summary>
    public class IPS
    {
        private readonly IciNode m_MainNode;

        /// <summary>
        /// Connects to the node at the given address.
        /// </summary>
        /// <param name="address">The node's address.</param>
        /// <exception cref="Exception">No node is at that address.</exception>
        public IPS(IPAddress address)
        {
            foreach (IciNode node in IciClientNode.Instance.Who())
            {
                if (node.Address == address.ToString())
                    m_MainNode = node;
            }
            if (m_MainNode == null)
                throw new Exception("No IPS node at " + address);
            m_MainNode.Refused += text =>
            {
                if (OnLogMessage != null)
                    OnLogMessage(m_MainNode, new LogMessage(Log.Severity.Error, text));
            };
        }

        /// <summary>
        /// Raised for each log message of the node: an error for each command it refuses.
        /// </summary>
        public event OnLogMessageDelegate OnLogMessage;

        public IciNode MainNode
        {
            get { return m_MainNode; }
        }

        /// <summary>
        /// Gets a device by name, in any letter case.
        /// </summary>
        /// <returns>The device, or null when there is none.</returns>
        public Device GetDevice(string name)
        {
            return m_MainNode.FindDevice(name);
        }

        /// <summary>
        /// Gets the devices of a type, such as "applicator" or "brushdevice".
        /// </summary>
        public Device[] GetDevicesOfType(string type)
        {
            return m_MainNode.Devices.FindAll(d => d.Type.Equals(type, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }

    /// <summary>
    /// Stand-in for a device of the controller. Its files lie in the folder named like it.
    /// </summary>
    public class Device
    {
        private readonly string m_Name;
        internal readonly string Type;
        internal readonly List<Signal> SignalList = new List<Signal>();
        internal readonly List<Parameter> ParameterList = new List<Parameter>();
        internal readonly List<DeviceConnection> ChildList = new List<DeviceConnection>();

        internal Device(string type, string name)
        {
            Type = type;
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the device's folder, relative to the controller's root.
        /// </summary>
        public string Path
        {
            get { return m_Name; }
        }

        public Signal[] Signals
        {
            get { return SignalList.ToArray(); }
        }

        public Parameter[] Parameters
        {
            get { return ParameterList.ToArray(); }
        }

        /// <summary>
        /// Gets the device's connections to values of other devices.
        /// </summary>
        public DeviceConnection[] Children
        {
            get { return ChildList.ToArray(); }
        }
    }

    /// <summary>
    /// Stand-in for a named connection of a device to a value of another device.
    /// </summary>
    public class DeviceConnection
    {
        private readonly string m_Name;
        private readonly DeviceValue m_Signal;

        internal DeviceConnection(string name, DeviceValue signal)
        {
            m_Name = name;
            m_Signal = signal;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public DeviceValue Signal
        {
            get { return m_Signal; }
        }
    }

    /// <summary>
    /// Stand-in for a named value of the controller.
    /// </summary>
    public class SignalBase
    {
        private readonly string m_Name;
        private object m_Value;

        internal SignalBase(string name, object value)
        {
            m_Name = name;
            m_Value = value;
        }

        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets or sets the value; writing a new value raises ValueChanged.
        /// </summary>
        public object Value
        {
            get { return m_Value; }
            set
            {
                if (Equals(m_Value, value)) return;
                m_Value = value;
                if (ValueChanged != null)
                    ValueChanged(this);
            }
        }

        public event ChangedEventHandler<SignalBase> ValueChanged;
    }

    /// <summary>
    /// Stand-in for a value that belongs to a device.
    /// </summary>
    public class DeviceValue : SignalBase
    {
        private readonly Device m_Owner;

        internal DeviceValue(Device owner, string name, object value)
            : base(name, value)
        {
            m_Owner = owner;
        }

        public Device Owner
        {
            get { return m_Owner; }
        }
    }

    /// <summary>
    /// Stand-in for a signal of a device.
    /// </summary>
    public class Signal : DeviceValue
    {
        internal Signal(Device owner, string name, object value)
            : base(owner, name, value)
        {
        }
    }

    /// <summary>
    /// Stand-in for a parameter of a device or a linear curve, with its unit and limits.
    /// </summary>
    public class Parameter : DeviceValue
    {
        private readonly string m_Unit;
        private readonly ParameterInfo m_Info;

        internal Parameter(Device owner, string name, object value, string unit, object minValue, object maxValue)
            : base(owner, name, value)
        {
            m_Unit = unit;
            m_Info = new ParameterInfo(minValue, maxValue);
        }

        public string Unit
        {
            get { return m_Unit; }
        }

        public ParameterInfo Info
        {
            get { return m_Info; }
        }
    }

    /// <summary>
    /// Stand-in for the limits of a parameter, typed like its value.
    /// </summary>
    public class ParameterInfo
    {
        private readonly object m_MinValue;
        private readonly object m_MaxValue;

        internal ParameterInfo(object minValue, object maxValue)
        {
            m_MinValue = minValue;
            m_MaxValue = maxValue;
        }

        public object MinValue
        {
            get { return m_MinValue; }
        }

        public object MaxValue
        {
            get { return m_MaxValue; }
        }
    }

    /// <summary>
    /// Stand-in for a linear curve of the controller: a value = Offset + Factor * input.
    /// </summary>
    public class LinearCurve
    {
        private readonly string m_Name;
        private readonly Parameter m_Offset;
        private readonly Parameter m_Factor;

        internal LinearCurve(string name)
        {
            m_Name = name;
            m_Offset = new Parameter(null, "Offset", 0.0, null, null, null);
            m_Factor = new Parameter(null, "Factor", 1.0, null, null, null);
        }

        /// <summary>
        /// Gets a linear curve of a node by name, in any letter case.
        /// </summary>
        /// <returns>The curve, or null when there is none.</returns>
        public static LinearCurve GetLinearCurve(IciNode node, string name)
        {
            return node.Curves.Find(c => c.m_Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public Parameter Offset
        {
            get { return m_Offset; }
        }

        public Parameter Factor
        {
            get { return m_Factor; }
        }
    }
}
