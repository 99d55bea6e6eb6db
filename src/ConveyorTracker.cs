/*
 * Wraps one IPS conveyor-tracking device and resolves the related devices and named signals under
 * it the first time each is read. Selector, PosInput and Encoder form a chain: the selector is
 * found among the tracker's children, the position input under the selector, and the encoder under
 * the position input, so reading Encoder walks all three. Every lookup caches its result in a
 * field, and a lookup that finds nothing leaves the field null so that it runs again on the next
 * read. All lookups lock the same m_Mutex; C# locks are reentrant, so the nested reads from
 * Encoder down to Selector do not block each other.
 */
using System;
using ici.ips;
using DRAVEVIO.Robotics.Paint.IPS.Util;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.PIB
{
  #region ConveyorTracker Class

  public class ConveyorTracker : IComparable
  {
    #region Public Properties

    public ici.ips.Device IPSDevice {
      get { return m_IPSDevice; }
    }

    #endregion

    #region Construction

    internal ConveyorTracker(PIB pib, ici.ips.Device ipsDevice)
    {
      // Failures while storing the fields are logged rather than thrown.
      try {
        m_Mutex = new Object();
        m_PIB = pib;
        m_IPSDevice = ipsDevice;
      } catch (Exception ex) {
        Log.Exception(ex);
      }
    }

    #endregion

    #region Private Data

    readonly ici.ips.Device m_IPSDevice;
    readonly PIB m_PIB;
    /// <summary>
    /// Shared lock for every lazy lookup below; the devices and signals it guards all start null.
    /// </summary>
    Object m_Mutex;
    ici.ips.Device m_Encoder;
    ici.ips.Device m_PosInput;
    ici.ips.Device m_Selector;
    Signal m_Position;
    Signal m_Speed;
    Signal m_NullSpeed;
    Signal m_WaitWobj;
    Signal m_Connected;
    Signal m_StWndPassed;
    Signal m_SyncSignal;
    Signal m_ObjectsInQ;

    #endregion

    #region Public Methods

    public PIB PIB {
      get {
        return m_PIB;
      }
    }

    public String Name {
      get { return m_IPSDevice.Name; }
    }

    public override String ToString() {
      return Name;
    }

    public ici.ips.Device Encoder {
      get {
        if (m_Encoder == null) {
          lock (m_Mutex) {
            InitializeEncoder();
          }
        }
        return m_Encoder;
      }
    }

    void InitializeEncoder() {
      // Takes the owner of the signal on the position input's first child and keeps it only when
      // that owner is named TwoPhaseEnc1 or SimEnc, ignoring case; any other owner leaves
      // m_Encoder null.
      if (PosInput != null) {
        if (PosInput.Children != null) {
          if (PosInput.Children.Length > 0) {
            if (PosInput.Children[0].Signal != null) {
              ici.ips.Device d = (PosInput.Children[0].Signal as DeviceValue).Owner;
              if (d != null) {
                // Can for some reason be connected directly to SimEnc, think that some testsystems doesnt have a WC_Encoder.
                if(d.Name.Equals("TwoPhaseEnc1", StringComparison.OrdinalIgnoreCase) 
                  || d.Name.Equals("SimEnc",StringComparison.OrdinalIgnoreCase))
                  m_Encoder = d;
              }
            }
          }
        }
      }
    }

    public ici.ips.Device PosInput {
      get {
        if (m_PosInput == null) {
          lock (m_Mutex) {
            InitializePosInput();
          }
        }
        return m_PosInput;
      }
    }

    void InitializePosInput() {
      // The position input is the owner of the signal on the selector's first child; with no
      // selector or no children it stays null.
      if (Selector != null && Selector.Children != null && Selector.Children.Length > 0)
         m_PosInput = (Selector.Children[0].Signal as DeviceValue).Owner;
    }

    public ici.ips.Device Selector {
      get {
        if (m_Selector == null) {
          lock (m_Mutex) {
            InitializeSelector();
          }
        }
        return m_Selector;
      }
    }

    void InitializeSelector() {
      if (IPSDevice.Children != null) {
        // Scans the tracker's children for the first one named PosInput, ignoring case, and takes
        // the owner of its signal as the selector.
        for (int i = 0; i < IPSDevice.Children.Length; i++) {
          if (IPSDevice.Children[i].Name.Equals("PosInput", StringComparison.OrdinalIgnoreCase)) {
            m_Selector = (IPSDevice.Children[i].Signal as DeviceValue).Owner;
            break;
          }
        }
      }
    }

    #endregion Public Methods

    #region IComparable Members

    int IComparable.CompareTo(object obj) {
      // Returns -1 for anything that is not a tracker, placing this one first; trackers are
      // ordered by Name using the culture-sensitive String.CompareTo.
      if (!(obj is ConveyorTracker))
        return -1;
      return Name.CompareTo((obj as DRAVEVIO.Robotics.Paint.PIB.ConveyorTracker).Name);
    }

    #endregion

    public Signal Position {
      get {
        if (m_Position == null) {
          lock (m_Mutex) {
            // Each signal property looks its signal up by name in the tracker's own Signals
            // through Util.FindSignal and caches it; a null result is looked up again on the next
            // read.
            m_Position = Util.FindSignal(IPSDevice.Signals, "Position");
          }
        }
        return m_Position;
      }
    }

    public Signal Speed {
      get {
        if (m_Speed == null) {
          lock (m_Mutex) {
            m_Speed = Util.FindSignal(IPSDevice.Signals, "Speed");
          }
        }
        return m_Speed;
      }
    }

    public Signal NullSpeed {
      get {
        if (m_NullSpeed == null) {
          lock (m_Mutex) {
            m_NullSpeed = Util.FindSignal(IPSDevice.Signals, "NullSpeed");
          }
        }
        return m_NullSpeed;
      }
    }

    public Signal WaitWobj {
      get {
        if (m_WaitWobj == null) {
          lock (m_Mutex) {
            m_WaitWobj = Util.FindSignal(IPSDevice.Signals, "WaitWobj");
          }
        }
        return m_WaitWobj;
      }
    }

    public Signal Connected {
      get {
        if (m_Connected == null) {
          lock (m_Mutex) {
            m_Connected = Util.FindSignal(IPSDevice.Signals, "Connected");
          }
        }
        return m_Connected;
      }
    }

    public Signal StWndPassed {
      get {
        if (m_StWndPassed == null) {
          lock (m_Mutex) {
            m_StWndPassed = Util.FindSignal(IPSDevice.Signals, "StWndPassed");
          }
        }
        return m_StWndPassed;
      }
    }

    public Signal SyncSignal {
      get {
        if (m_SyncSignal == null) {
          lock (m_Mutex) {
            m_SyncSignal = Util.FindSignal(IPSDevice.Signals, "SyncSignal");
          }
        }
        return m_SyncSignal;
      }
    }

    public Signal ObjectsInQ {
      get {
        if (m_ObjectsInQ == null) {
          lock (m_Mutex) {
            m_ObjectsInQ = Util.FindSignal(IPSDevice.Signals, "ObjectsInQ");
          }
        }
        return m_ObjectsInQ;
      }
    }

  }

  #endregion
}
