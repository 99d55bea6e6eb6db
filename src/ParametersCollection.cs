/*
 * Builds a sorted array of Device objects from the parameter files that the PIB's file services
 * list, grouping files that share a base name into one Device. GetDevices reads the "param"
 * listing first and then the listing for an empty path. A base name first seen in one listing
 * creates its Device from that file, and later files with the same name are added to it. Each call
 * rebuilds the list from scratch.
 */
namespace DRAVEVIO.Robotics.Paint.PIB
{
    using DRAVEVIO.Robotics.Paint.Collections;
    using DRAVEVIO.Robotics.Paint.IO.FileServices;
    using DRAVEVIO.Robotics.Paint.Logging;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides access to the parameter files of the PIB, grouped into devices.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Cannot do anything about this.")]
    public class ParametersCollection
    {
        #region Fields (1) 

        /// <summary>
        /// Used to reach FileServices and passed into each new Device.
        /// </summary>
        private PIB m_PIB;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the ParametersCollection class.
        /// </summary>
        /// <param name="pib">
        /// A <see cref="PIB"/>.
        /// </param>
        internal ParametersCollection(PIB pib)
        {
            try
            {
                m_PIB = pib;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        /// <summary>
        /// Gets the devices built from the parameter files.
        /// </summary>
        /// <returns>The devices, sorted.</returns>
        public Device[] GetDevices()
        {
            try
            {
                List<Device> devices = new List<Device>();
                // Lookups by base name go through indexes, which is built over the devices list.
                Collection<Device> indexes = new Collection<Device>(devices);
                ICollection<FileInfo> files;

                //parameter file set
                files = m_PIB.FileServices.GetFiles("param");

                foreach (FileInfo file in files)
                {
                    if (file != null)
                    {
                        // The lowercased name must end in ".par" or in ".p" followed by two digits,
                        // for example "robot.p01".
                        if (Regex.IsMatch(file.Name.ToLower(), @"[\w]*\.(par|p[\d][\d])$"))
                        {
                            // The base name keeps its original case, so "Robot.P01" gives "Robot".
                            string parname = file.Name.Substring(0, file.Name.LastIndexOf('.'));
                            // A base name already seen gets this file added to its Device;
                            // otherwise the file starts a new Device.
                            if (indexes.ContainsKey(parname, false))
                            {
                                indexes.GetValue(parname, false).AddFile(file);
                            }
                            else
                                devices.Add(new Device(file, m_PIB, parname));
                        }
                    }
                }

                // Same matching and grouping for the second listing, so a name present in both
                // joins the Device created from the first.
                files = m_PIB.FileServices.GetFiles(string.Empty);

                foreach (FileInfo file in files)
                {
                    if (file != null)
                    {
                        // The pattern is not anchored at the start and [\w]* may match nothing, so
                        // only the ending decides; "my-file.p07" matches too.
                        if (Regex.IsMatch(file.Name.ToLower(), @"[\w]*\.(par|p[\d][\d])$"))
                        {
                            string parname = file.Name.Substring(0, file.Name.LastIndexOf('.'));
                            if (indexes.ContainsKey(parname, false))
                            {
                                indexes.GetValue(parname, false).AddFile(file);
                            }
                            else
                                devices.Add(new Device(file, m_PIB, parname));
                        }
                    }
                }
                // The order comes from Device's own comparison.
                devices.Sort();

                return devices.ToArray();
            }
            catch (Exception ex)
            {
                // Any failure, including from the file listing, is wrapped with the type and
                // method name, keeping the original as the inner exception.
                throw new Exception(base.GetType().ToString() + "::GetDevices()", ex);
            }
        }

        #endregion Methods 
    }
}
