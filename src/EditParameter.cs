/*
 * Represents one value line of a parameter file: it keeps the line's index in the owning
 * EditParameters' file content, the IPS signal and parameter the line names, and the value parsed
 * according to the signal's current value type. Assigning Value sets the modified flag and
 * rewrites the last token of that line in the shared content, which EditParameters.Save later
 * writes out before calling ResetModified after a successful write.
 */
namespace DRAVEVIO.Robotics.Paint.PIB
{
#region EditParameter class

  using System;
  using ici.ips;

  using DRAVEVIO.Robotics.Paint.Logging;

  public class EditParameter
  {
    #region Public properties and methods

    //------------------------------------------------------
    //			MacId
    //------------------------------------------------------
    public int MacId {
      get {
        return _macId;
      }
      private set {
        _macId = value;
      }
    }

    //------------------------------------------------------
    //			EditParameters
    //------------------------------------------------------
    public EditParameters EditParameters {
      get {
        return _editParameters;
      }
    }

    //------------------------------------------------------
    //			Parameter
    //------------------------------------------------------
    public Parameter Parameter {
      get;
      private set;
    }

    //------------------------------------------------------
    //			Signal
    //------------------------------------------------------
    public SignalBase Signal {
      get;
      private set;
    }

    //------------------------------------------------------
    //			Name
    //------------------------------------------------------
    public string Name {
      get;
      private set;
    }

    //------------------------------------------------------
    //			Owner
    //------------------------------------------------------
    public string Owner {
      get;
      private set;
    }

    public object Value {
      get {
        return _value;
      }
      set {
        _value = value;
        m_Modified = true;
        // Booleans are written as 1 or 0, ints are converted to double before formatting, and
        // doubles are formatted directly; any other type is stored and flagged but leaves the file
        // line untouched.
        if (_value is bool) {
          if((bool)_value)
            UpdateValue("1");
          else
            UpdateValue("0");
        }
        if (_value is int) 
          UpdateValue(DRAVEVIO.Robotics.Paint.Convert.Convert.ToString((double)(int)(_value)));
        if (_value is double) 
          UpdateValue(DRAVEVIO.Robotics.Paint.Convert.Convert.ToString((double)(_value)));
      }
    }

    public bool Modified {
      get {
        return m_Modified;
      }
    }

    internal void ResetModified() {
      m_Modified = false;
    }

    #endregion Public properties and methods

    #region Construction
    //------------------------------------------------------
    //			Constructor
    //------------------------------------------------------
    internal EditParameter(    EditParameters	parameters,
                               Parameter			parameter,
                               SignalBase			signal,
                               int					index,
                               string				deviceName,
                               string				paramName,
                               string				value,
                               int macId)
    {
      try {
        _editParameters	= parameters;
        Parameter			= parameter;
        Signal			= signal;
        _index			= index;
        _macId = macId;

        Owner	= deviceName;
        Name	= paramName;
        // The target type comes from the signal's current value: bool lines accept only an
        // integer, with 1 meaning true, ints are parsed as Int32, and doubles go through the
        // shared converter.
        if (Signal.Value is bool) {
          _value = (int.Parse(value) == 1); 
        }
        else if (Signal.Value is int) {
          _value = int.Parse(value); 
        }
        else if (Signal.Value is double) {
          _value = DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble(value);
        }
        else
          throw new Exception("Illegal value!");
      }
      catch (Exception exception) {
        // Parse failures are logged, not thrown, and leave _value null while the other fields stay
        // set; IsLegalValue then answers false.
        Log.Exception(exception);
      }
    }
    #endregion

    #region Methods

    #region ToString

    //------------------------------------------------------
    //			ToString
    //------------------------------------------------------
    public override string ToString() {
      return Name;
    }

    #endregion

    #region Get values
    //------------------------------------------------------
    //			UpdateValue
    //------------------------------------------------------
    private void UpdateValue(string value) {
      // Splits the stored line on spaces, replaces its last item with the new text and joins the
      // items again with single spaces; for example "ips Gun1 wp Flow 120" given "150" becomes
      // "ips Gun1 wp Flow 150".
      string[] items	= DRAVEVIO.Robotics.Paint.Convert.String.Split(_editParameters._lstFileContent[_index], ' ');
      int lastItem		= items.Length - 1;
      items[lastItem]		= value;
      System.Text.StringBuilder sb	= new System.Text.StringBuilder();
      foreach (string item in items) {
        sb.Append(item + " ");
      }
      // TrimEnd drops the space left after the last item.
      _editParameters._lstFileContent[_index] = sb.ToString().TrimEnd(' ');
    }

    #endregion

    public bool IsLegalValue {
      get {
        // A value that could not be read from the file is not legal.
        if (_value == null)
          return false;
        // Bools are always in range; ints and doubles must lie within the parameter's MinValue and
        // MaxValue, both inclusive; a signal from a linear curve has no Parameter and is always
        // accepted.
        if (Parameter != null) {
          if (Signal.Value is bool)
            return true;
          if (Signal.Value is int) {
            return ((int)Value >= (int)Parameter.Info.MinValue) && ((int)Value <= (int)Parameter.Info.MaxValue);
          }
          if (Signal.Value is double) {
            return ((double)Value >= (double)Parameter.Info.MinValue) && ((double)Value <= (double)Parameter.Info.MaxValue);
          }
        }
        return true;
      }
    }

    #endregion

    #region Private Data

    /// <summary>
    /// Backs MacId: the node number from the line's "node" keyword, or -1 when the line has none or
    /// it did not parse.
    /// </summary>
    int _macId = -1;

    EditParameters	_editParameters;
    /// <summary>
    /// Index of this parameter's line in the owner's _lstFileContent, counted from 0.
    /// </summary>
    int					_index;
    public object			_value;
    bool m_Modified = false;

    #endregion
  }

#endregion
}
