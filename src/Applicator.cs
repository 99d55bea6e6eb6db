using System;
using ici.ips;

namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// Class that represent the Applicator
    /// </summary>
    public class Applicator : IComparable
    {
        private readonly ici.ips.Device m_IPSDevice;

        /// <summary>
        /// Gets the IPS device
        /// </summary>
        public ici.ips.Device IPSDevice
        {
            get { return m_IPSDevice; }
        }

        /// <summary>
        /// Constructor for Applicator class
        /// </summary>
        /// <param name="ipsdevice"></param>
        internal Applicator(ici.ips.Device ipsdevice)
        {
            m_IPSDevice = ipsdevice; 
        }

        /// <summary>
        /// Gets the name of the Applicator
        /// </summary>
        public string Name
        {
            get { return m_IPSDevice.Name; }
        }

        /// <summary>
        /// Gets the signal
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Sinal</returns>
        public Signal GetSignal(string name)
        {
            // Matching is case-insensitive by lower-casing both sides; null entries in the signal
            // array are skipped, and null is returned when no signal matches.
            for(int i=0;i<IPSDevice.Signals.Length;i++)
                if(IPSDevice.Signals[i]!=null && IPSDevice.Signals[i].Name.ToLower()==name.ToLower()) return IPSDevice.Signals[i];

            return null;
        }
    
      

        /// <summary>
        /// Compares to objects
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {                        
            // A null or non-Applicator argument sorts this instance first rather than throwing.
            if (obj as Applicator == null)
                return -1;
            
            // Applicators order by name using the current culture's string comparison.
            return this.Name.CompareTo((obj as Applicator).Name);            
        }

    }
}
