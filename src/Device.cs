/*
 * Groups the parameter files that belong to one named device, one EditParameters per file: the
 * constructor adds the first and AddFile adds more under a lock on the list. GetParameters sorts
 * them by color before handing out a read-only view, and devices compare equal by name ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IO.FileServices;

namespace DRAVEVIO.Robotics.Paint.PIB
{
  #region Device class

  public class Device : IComparable {

    /// <summary>
    /// Color value given to a parameter file whose name ends in "par", so such a file sorts before
    /// files numbered from 0.
    /// </summary>
    public const int GlobalParameters = -1;

    #region Private Data

    List<EditParameters> m_Parameters = new List<EditParameters>();
    PIB m_PIB;
    String m_Name;

    #endregion

    #region Construction

    //------------------------------------------------------
    //			Constructor
    //------------------------------------------------------
    internal Device(FileInfo fileInfo, PIB pib, String name)
    {
      try {
        m_PIB = pib;
        m_Name = name;
        m_Parameters.Add(new EditParameters(this, fileInfo, m_PIB));
      }
      catch (Exception exception) {
        Log.Exception(exception);
      }
    }

    #endregion

    #region Properties

    public IList<EditParameters> GetParameters() {
      try {
        lock (m_Parameters) {
          // Sorting uses the EditParameters comparison by Color, which loads every file not yet
          // parsed; the returned view wraps the live list rather than a copy.
          m_Parameters.Sort();
        }
        return m_Parameters.AsReadOnly();
      }
      catch (Exception exception) {
        throw new Exception(GetType().ToString() + "::GetParameters{get}", exception);
      }
    }

    internal void AddFile(FileInfo fileInfo) {
      try {
        lock (m_Parameters) {
          m_Parameters.Add(new EditParameters(this, fileInfo, m_PIB));
        }
      }
      catch (Exception exception) {
        Log.Exception(exception);
      }
    }

    public String Name {
      get {
        try {
          return m_Name;
        }
        catch (Exception exception) {
          throw new Exception(GetType().ToString() + "::Name{get}", exception);
        }
      }
    }

    #endregion

    #region Methods


    public override string ToString() {
      return Name;
    }

    #endregion

    #region object Members

    public override bool Equals(object obj) {
      if (obj is Device)
        return (obj as Device).Name.Equals(Name, StringComparison.OrdinalIgnoreCase);
      return base.Equals(obj);
    }

    public override int GetHashCode() {
      // Case-insensitive, like Equals.
      return StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
    }

    #endregion

    #region IComparable implementation

    int IComparable.CompareTo(object obj) {
      Device dev = obj as Device;
      if (dev == null)
        return -1;
      // Unlike Equals, this ordering is case-sensitive and culture-based; a non-Device returns -1.
      return m_Name.CompareTo(dev.m_Name);
    }

    #endregion
  }

  #endregion
}
