/*
 * Loads one parameter file on first use, parses its lines into EditParameter objects bound to IPS
 * devices or linear curves, and writes edited lines back. Load reads the whole file into
 * _lstFileContent, which the created parameters edit in place by line index, and records the first
 * unknown device, unknown parameter and syntax error with 1-based line numbers. List, Color,
 * CompareTo and enumeration all trigger Load while _list is null; Save writes the shared lines
 * out, and Activate passes the file's path to Util.CallFile on the main IPS node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ici.ips;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IPS.Util;

namespace DRAVEVIO.Robotics.Paint.PIB
{
  #region EditParameters Class

  public class EditParameters : IEnumerable, IComparable {
    #region Construction

    //------------------------------------------------------
    //			Constructor
    //------------------------------------------------------
    internal EditParameters(Device device, FileInfo fileInfo, PIB pib) {
      try {
        _fileInfo = fileInfo;
        _pib = pib;
        _device = device;
        _list = null;
      } catch (Exception exception) {
        Log.Exception(exception);
      }
    }

    /// <summary>
    /// Compares tokens ignoring case and returns the token after the first match that has one, with
    /// its index; for "ips Gun1 wp Flow 120" and "wp" it returns "Flow" and index 3, and with no
    /// usable match it returns null and -1.
    /// </summary>
    string FindNextToken(string searchFor, string[] tokens, out int foundAtIndex) {
      foundAtIndex = -1;
      for (int i = 0; i < tokens.Length; i++) {
        if (tokens[i].ToLower() == searchFor.ToLower()) {
          // A match on the last token has no token after it and is passed over.
          if (i + 1 < tokens.Length) {
            foundAtIndex = i + 1;
            return tokens[foundAtIndex];
          }
        }
      }
      return null;
    }

    public void Load() {
      try {
        // A missing file info leaves _list null, so every lazy read calls Load again.
        if (_fileInfo == null) return;
        // The color comes from the file name: a name ending in "par" gives GlobalParameters, ".p"
        // followed by digits such as ".p3" gives 3, and anything else gives 0.
        if (_fileInfo.Name.ToLower().EndsWith("par"))
          _color = Device.GlobalParameters;
        else {
          Match match = Regex.Match(_fileInfo.Name.ToLower(), @"(?-i)\.p(?<Index>\d+)");
          if (match.Success)
            _color = Int32.Parse(match.Groups["Index"].Value);
          else _color = 0;
        }

        // The content list is replaced before the stream is read, so a missing stream leaves it
        // empty and _list still null.
        _lstFileContent = new List<string>();
        // Read the file
        System.IO.Stream stream = _pib.FileServices.Get(_fileInfo.FullPath);
        if (stream == null)
          return;
        // Only '\n' splits lines, so each entry keeps every other character of its line; entries
        // stay in file order because parameters address them by index.
        string[] fileContent = File.ReadToEnd(stream).Split('\n');

        lock (_lstFileContent) {
          for (int i = 0; i < fileContent.Length; i++) {
            _lstFileContent.Add(fileContent[i]);
          }
        }

        int lineNdx = 0;
        List<EditParameter> lstParam = new List<EditParameter>();

        _unknownDevice = -1;
        _unknownParameter = -1;
        _syntaxError = -1;

        foreach (string line in _lstFileContent) {
          // Search line for devices and parameters
          if (line != null) {
            string[] items = _lstFileContent[lineNdx].Split(' ');
            // Consecutive spaces produce empty items, which are dropped; a blank line has no
            // tokens and is skipped without counting as an error.
            string[] tokens = items.Where(x => !string.IsNullOrEmpty(x)).ToArray();

            // A line is a parameter line only with at least five tokens and a "wp" keyword
            // followed by both a name and a value; lines starting with '#' and single-token lines
            // are skipped, and every other line is a syntax error.
            if (tokens.Length > 0) {
              // Discard lines starting with '#'
              if (tokens[0].StartsWith("#") || tokens.Length == 1) {
                // do nothing
              } else if (tokens.Length >= 5 && FindNextToken("wp", tokens, out int wpIndex) != null && wpIndex + 1 < tokens.Length) {
                int indexOf = -1;
                int node = -1;
                // A node number that does not parse is logged and leaves node at -1, which becomes
                // the parameter's MacId.
                string str = FindNextToken("node", tokens, out indexOf);
                try {
                  if (str != null)
                    node = Int32.Parse(str);
                } catch (FormatException fe) {
                  Log.Exception(fe);
                }

                string deviceName = FindNextToken("ips", tokens, out indexOf);
                string paramName = FindNextToken("wp", tokens, out indexOf);
                // The value is the token after the parameter name; a line with no "wp" keyword or
                // no value is a syntax error.
                string value = tokens[indexOf + 1];

                SignalBase signal = null;
                Parameter param = null;
                object obj;

                // Names are looked up as IPS devices first; a name that is not a device is tried
                // as a linear curve on the main node before it counts as unknown.
                obj = _pib.IPS.GetDevice(deviceName);
                string adr = "intenal error";
                if (obj == null) {
                  try { adr = _pib._ips.MainNode.FullAddress; } catch (Exception ex) { Log.Exception(ex); }
                  Log.Msg(Log.Severity.Verbose, String.Format("'{0}' is not a ips device, will ask for it using GetLinearCurve(...) on '{1}'  ",
          deviceName, adr));
                  obj = LinearCurve.GetLinearCurve(_pib._ips.MainNode, deviceName);
                  if (obj == null)
                    Log.Msg(Log.Severity.Warning, String.Format("'{0}' is not device or linearcurve.", deviceName));
                  else
                    Log.Msg(Log.Severity.Verbose, String.Format("found '{0}' as type: '{1}'.", deviceName, obj.GetType().Name));
                }

                if (obj != null) {
                  if (obj is ici.ips.Device) {
                    // For a device the parameter itself serves as the signal, so a missing
                    // parameter leaves signal null and the line counts as an unknown parameter.
                    param = Util.FindParameter(((ici.ips.Device)obj).Parameters, paramName);
                    if (param == null) Log.Msg(Log.Severity.Error, String.Format("parameter '{0}' not found in Device.Parameters", paramName));
                    signal = param;
                  }
                  else if (obj is LinearCurve) {
                    // A linear curve has no Parameter object; the line must name its Offset or
                    // Factor, ignoring case, and param stays null so the value is never
                    // range-checked.
                    try {
                      // Can connect to a LinearCurve, it is two parameters, but add only those with signals.
                      if (paramName.Equals(((LinearCurve)obj).Offset.Name, StringComparison.OrdinalIgnoreCase)) signal = ((LinearCurve)obj).Offset;
                      else if (paramName.Equals(((LinearCurve)obj).Factor.Name, StringComparison.OrdinalIgnoreCase)) signal = ((LinearCurve)obj).Factor;
                      else Log.Msg(Log.Severity.Error, String.Format("linearcurve parameter '{0}' is not Offset.Name : '{1}' or Factor.Name '{2}''",
                        paramName, ((LinearCurve)obj).Offset.Name, ((LinearCurve)obj).Factor.Name));
                    }
                    catch (Exception exception) {
                      Log.Exception(exception);
                    }
                  }
                   if (signal != null) {
                    if (node == -1) Log.Msg(Log.Severity.Verbose, String.Format("found '{0}', line: '{1}', device Name: '{2}'.", paramName, lineNdx, deviceName));
                    else Log.Msg(Log.Severity.Verbose, String.Format("found '{0}', line: '{1}', device Name: '{2}', node: '{3}'.",
                        paramName, lineNdx, deviceName, node));
                    // lineNdx is the 0-based index into _lstFileContent that the parameter later
                    // rewrites.
                    lstParam.Add(new EditParameter(this, param, signal, lineNdx, deviceName, paramName, value, node));
                  } else {
                    Log.Msg(Log.Severity.Verbose, String.Format("Parameter does not exist! : '{0}'", paramName));
                    if (_unknownParameter == -1) {
                      _strUnknownParameter = paramName;
                      // Only the first unknown parameter is recorded, as a 1-based line number;
                      // the unknown-device and syntax-error branches follow the same rule.
                      _unknownParameter = lineNdx + 1;
                    }
                  }
                } else {
                  Log.Msg(Log.Severity.Verbose, String.Format("Device does not exist! : '{0}'", deviceName));
                  if (_unknownDevice == -1) {
                    _strUnknownDevice = deviceName;
                    _unknownDevice = lineNdx + 1;
                  }
                }

              } else {
                Log.Msg(Log.Severity.Verbose, String.Format("Syntax error in line : '{0}'", line));
                if (_syntaxError == -1) {
                  _strSyntaxError = line;
                  _syntaxError = lineNdx + 1;
                }
              }
            }
          }
          // Advanced for every line, including skipped ones, so indices stay aligned with
          // _lstFileContent.
          lineNdx++;
        }

        // _list is set only after the whole file is parsed; an exception anywhere in Load is
        // logged and leaves it null, so the next lazy read retries.
        _list = lstParam.ToArray();
      } catch (Exception exception) { Log.Exception(exception); }
    }

    #endregion

    #region Methods

    #region Get information
    //------------------------------------------------------
    //			List
    //------------------------------------------------------
    public EditParameter[] List {
      get {
        try {
          if (_list == null)
            Load();
          return _list;
        } catch (Exception ex) { throw new Exception(this.GetType().ToString() + "::List{get}", ex); }
      }
    }

    //------------------------------------------------------
    //			Color
    //------------------------------------------------------
    public int Color {
      get {
        // Lazy loading
        if (_list == null) Load();
        return _color;
      }
    }

    //------------------------------------------------------
    //			Device
    //------------------------------------------------------
    public Device Device {
      get {
        return _device;
      }
    }

    #endregion

    public bool Save() {
      try {
        Log.Msg(Log.Severity.Verbose, this.GetType().ToString() + " Save()");
        File file = _pib.FileServices.GetFile(_fileInfo.FullPath);
        if (file == null) { 
          Log.Msg(Log.Severity.Error, this.GetType().ToString() + "::m_File == null");
          return false; 
        }
        Log.Msg(Log.Severity.Verbose, this.GetType().ToString() + String.Format(" file = {0} , path = {1}", file.ToString(), file.Path));
        StringBuilder sb = new StringBuilder();
        lock (_lstFileContent) {
          // Empty entries are left out of the written text, while the in-memory list keeps them so
          // parameter indices still match.
          foreach (string line in _lstFileContent)
            if (line.Length > 0)
              sb.Append( line).Append('\n');

          // A file that was never parsed is not written, and the modified flags are cleared only
          // when the write succeeds.
          if (_list == null || !File.WriteAllText(file, sb.ToString()))
            return false;
          foreach (EditParameter ep in _list)
            ep.ResetModified();
        }
        return true;
      } catch (Exception exception) {
        Log.Exception(exception);
        return false;
      }
    }

    public bool Activate() {
      string path = _fileInfo.Path;
      // A rooted path has the file-services root cut off and "." put in front, so with root "/r"
      // the path "/r/a/b.p1" becomes "./a/b.p1".
      if(System.IO.Path.IsPathRooted(path))
        path = "." + path.Remove(0, _pib.FileServices.Root.Length);
      return _pib.Util.CallFile(_pib.IPS.MainNode, path);
    }

    public bool Modified {
      get {
        // An unloaded file reports no changes; otherwise any modified parameter makes the whole
        // file modified.
        if (_list == null)
          return false;
        foreach (EditParameter ep in _list)
          if (ep != null)
            if (ep.Modified) return true;
        return false;
      }
    }

    public void ResetModified() {
      foreach (EditParameter ep in _list)
       ep.ResetModified();
    }

    public FileInfo FileInfo {
      get {
        return _fileInfo;
      }
    }

    #region Syntax checking

    /// <summary>
    /// Each error marker is -1 when nothing was found, otherwise the 1-based line of the first
    /// occurrence in the last Load; the matching text property holds the device name, parameter
    /// name or whole line.
    /// </summary>
    public int UnknownDevice {
      get {
        return _unknownDevice;
      }
    }

    public string UnknownDeviceTxt {
      get {
        return _strUnknownDevice;
      }
    }

    public int UnknownParameter {
      get {
        return _unknownParameter;
      }
    }

    public string UnknownParameterTxt {
      get {
        return _strUnknownParameter;
      }
    }

    public int SyntaxError {
      get {
        return _syntaxError;
      }
    }

    public string SyntaxErrorTxt {
      get {
        return _strSyntaxError;
      }
    }

    #endregion


    #endregion

    #region Private Data

    int				_color				= -1;
    FileInfo	    _fileInfo;
    /// <summary>
    /// Shared with EditParameter, which rewrites entries in place; Load locks it while filling it
    /// and Save while writing it out.
    /// </summary>
    internal List<string>	_lstFileContent;
    PIB				    _pib;
    volatile EditParameter[]			_list;
    Device			_device;

    volatile int _unknownDevice = -1;
    volatile string _strUnknownDevice = string.Empty;
    volatile int _unknownParameter = -1;
    volatile string _strUnknownParameter = string.Empty;
    volatile int _syntaxError = -1;
    volatile string _strSyntaxError = string.Empty;

    #endregion

    #region IComparable implementation

    int IComparable.CompareTo(object obj) {
      EditParameters parameters = obj as EditParameters;
      if (parameters == null)
        return -1;
      // Orders files by Color, loading either file first if needed, so global parameter files come
      // before numbered colors.
      return Color.CompareTo(parameters.Color);
    }

    #endregion

    #region IEnumerable implementation

    IEnumerator IEnumerable.GetEnumerator() {
      if (_list == null)
        this.Load();
      return _list.GetEnumerator();
    }

    #endregion
  }

  #endregion
}
