/*
 * Describes one channel of a brush device: range limits and a unit read from an IPS device's
 * parameters, and an offset parameter on the brush device whose changes are passed on to
 * subscribers. The constructor stores the devices and names, then looks the parameters up by name.
 * Min, Max, Unit and BrushOffset repeat that lookup whenever their cached parameter is still
 * missing, so a parameter that appears later is picked up. Offset changes reach
 * OnBrushFactorChanged handlers on a thread-pool thread. Min and Max return NaN when their
 * parameter can't be found or read.
 */
using System;
using ici.ips;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IPS.Util;

namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// The delegate which can be used for the <see cref="BrushChannelInfo.OnBrushFactorChanged"/> event.
    /// </summary>
    /// <param name="brushChannel">
    /// The <see cref="BrushChannelInfo"/> of changed brush channel.
    /// </param>
    public delegate void OnBrushFactorChangedDelegate(BrushChannelInfo brushChannel);

    public class BrushChannelInfo
    {
        private OnBrushFactorChangedDelegate m_onBrushFactorChangedDelegate;
        
        /// <summary>
        /// Event OnBrushFactorChanged 
        /// is fired when Offset is changed.
        /// </summary>
        public event OnBrushFactorChangedDelegate OnBrushFactorChanged
        {
            add { m_onBrushFactorChangedDelegate += value;}
            remove { m_onBrushFactorChangedDelegate -= value; }
        }

        public BrushChannelInfo(BrushDevice brushdevice,ici.ips.Device ipsDevice, string name, string channelName)
        {
            ChannelName = channelName;

            this.BrushDevice = brushdevice;
            this.IPSDevice = ipsDevice;
            this.Name = name;

            // InitParameters needs every field above set first: the offset name is built from
            // ChannelName, and the lookups use IPSDevice and BrushDevice.
            InitParameters();
        }
        
        private void OffsetValueChanged(SignalBase sender)
        {
            BrushChanged(this);
        }
        
        /// <summary>
        /// Used to fire the callback in a thread to avoid lock up
        /// </summary>
        /// <param name="brushChannel"></param>
        private void BrushChanged(BrushChannelInfo brushChannel)
        {
            // Handlers run on a pool thread, so the offset signal's change notification returns
            // without waiting for them. Handlers can't assume the caller's thread, and several
            // queued calls may run in any order.
            ThreadPool.QueueUserWorkItem(
                delegate(object w)
                {
                    // The delegate field is read when the work item runs, so the handlers called
                    // are those attached at that moment, not when the change was queued.
                    if (m_onBrushFactorChangedDelegate != null)
                        m_onBrushFactorChangedDelegate(brushChannel);
                }
            );

        }

        
        /// <summary>
        /// m_unit stays null until MinVal is found, so every Unit call before then runs the full
        /// lookup again.
        /// </summary>
        private string          m_unit = null;
        private ici.ips.Parameter m_parameterMinVal = null;
        private ici.ips.Parameter m_parameterMaxVal = null;
        private ici.ips.Parameter m_parameterOffset = null;

        private void InitParameters()
        {
            if (IPSDevice != null)
            {
                // MinVal and MaxVal are looked up on the channel's own IPS device, while the
                // offset is looked up on the brush device below.
                m_parameterMinVal = Util.FindParameter(IPSDevice.Parameters, "MinVal");
                if (m_parameterMinVal != null)
                {
                    // The unit comes only from MinVal; if MinVal is missing, Unit stays null even
                    // when MaxVal exists.
                    m_unit = m_parameterMinVal.Unit;
                }

                m_parameterMaxVal = Util.FindParameter(IPSDevice.Parameters, "MaxVal");

            }

            if (BrushDevice != null)
            {
                // The first five characters of the channel name are dropped to form the offset
                // parameter name; a shorter name has no offset parameter.
                if (BrushDevice.Device != null && ChannelName.Length >= 5)
                {
                    m_parameterOffset = Util.FindParameter(BrushDevice.Device.Parameters, "Offset" + ChannelName.Substring(5, ChannelName.Length - 5));
                    if (m_parameterOffset == null)
                        Log.Msg(Log.Severity.Error, "Offset parameter for brushdevice was not found!");
                }

            }

            // This runs on every lazy retry below, so the handler is removed before it is added,
            // leaving one ValueChanged handler.
            if (m_parameterOffset != null)
            {
                m_parameterOffset.ValueChanged -= new ChangedEventHandler<SignalBase>(OffsetValueChanged);
                m_parameterOffset.ValueChanged += new ChangedEventHandler<SignalBase>(OffsetValueChanged);
            }
        }



        public double Min
        {
            get
            {
                try
                {
                    if(m_parameterMinVal==null) InitParameters();
                    // A Value that can't be cast to double throws; the exception is logged and NaN
                    // is returned.
                    if (m_parameterMinVal != null) return (double)m_parameterMinVal.Value;

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return double.NaN;
            }
        }

        public double Max
        {
            get
            {
                try
                {
                    if(m_parameterMaxVal==null) InitParameters();

                    if (m_parameterMaxVal != null) return (double)m_parameterMaxVal.Value;

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return double.NaN;
            }
        }

        public string Unit
        {
            get 
            {
                if (m_unit == null) InitParameters();
                return m_unit; 
            }
        }

        public Parameter BrushOffset
        {
            get 
            {
                // This can still return null, for a channel name under five characters or a
                // missing parameter; each such access repeats the lookup and logs the error again.
                if (m_parameterOffset == null) InitParameters();
                return m_parameterOffset;
            }
        }

        private String m_Name;
        public string Name
        {
            get { return m_Name; }
            private set { m_Name = value; }
        }
        
        private String m_ChannelName;
        public string ChannelName
        {
            get { return m_ChannelName; }
            private set { m_ChannelName = value; }
        }
        
        private ici.ips.Device m_IPSDevice;
        public ici.ips.Device IPSDevice
        {
            get { return m_IPSDevice; }
            private set { m_IPSDevice = value; }
        }
             
        private BrushDevice m_BrushDevice;
        public BrushDevice BrushDevice
        {
            get { return m_BrushDevice; }
            private set { m_BrushDevice = value; }
        }
        

    }
}
