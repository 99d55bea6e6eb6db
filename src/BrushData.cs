/*
 * Holds a brush together with a numeric value; setting Value marks the data as modified, the
 * constructor's value does not, and only the internal ModifiedReset clears the flag again.
 */
namespace DRAVEVIO.Robotics.Paint.PIB {
  #region BrushData Class

  public class BrushData {
    internal BrushData(Brush brush, double value) {
      Brush = brush;
      _value = value;
    }

    public Brush Brush {
      get;
      private set;
    }

    public double Value {
      get { return _value; }
      set {
        _value = value;
        Modified = true;
      }
    }

    public object Tag {
      get;
      set;
    }

    public bool Modified {
      get;
      private set;
    }

    internal void ModifiedReset() {
      Modified = false;
    }

    double _value;
  }

    #endregion BrushData Class
}
