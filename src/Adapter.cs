namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// A network adapter of the controller, as the controller names it.
    /// </summary>
    public class Adapter
    {
        private readonly string m_Name;

        /// <summary>
        /// Initializes a new instance of the Adapter class.
        /// </summary>
        /// <param name="ips">The IPS the adapter belongs to.</param>
        /// <param name="name">The adapter's name on the controller.</param>
        public Adapter(ici.ips.IPS ips, string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Gets the name of the adapter.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }
    }
}
