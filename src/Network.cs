/*
 * Lists the controller's network adapters by running the "ip 0" user command on the main IPS node
 * and wrapping each name in its reply in an Adapter; every read of Adapters runs the command
 * again.
 */
using System;
using System.Collections.Generic;
using ici.ips;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IPS.Util;

namespace DRAVEVIO.Robotics.Paint.PIB
{
  public class Network {

    public Network(PIB pib) {
      _pib = pib;
    }

    #region public methods

    public Adapter[] Adapters {
      get {
        return BuildAdapters();
      }
    }

    #endregion public methods

    #region private methods

    //
    // Build an array of Adapter objects. 
    // 
    private Adapter[] BuildAdapters() {
      try {
        //
        // Fetch adapter names from mc:
        //
        ici.usercmd.response response = ici.usercmd.execute(_pib.IPS.MainNode, "ip 0");
        // A nonzero result is raised as an exception, logged in the catch below and rethrown to
        // the caller; an empty reply yields an empty array.
        if (response.result != 0)
          throw new Exception("BuildAdapters failed! Command not found.");

        List<Adapter> adapterList = new List<Adapter>();
        if (response.reply.Length > 0) {
          string[] adapterNames = response.reply.Split(' ');
          for (int i = 0; i < adapterNames.Length; i++)
            adapterList.Add(new Adapter(_pib.IPS, adapterNames[i]));
        }
        return adapterList.ToArray();
      }
      catch (Exception ex) {
        Log.Exception(ex);
        throw;
      }
    }

    #endregion private methods

    #region private data

    PIB _pib;

    #endregion private data
  }
}
