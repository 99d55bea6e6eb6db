using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;


namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// One line of a brush table file: comma-separated channel values, optionally followed by a
    /// comment that starts at the first '#'.
    /// </summary>
    public class Brush
    {
        private readonly int            _index = 0;
        private BrushTable              _brushTable;
        private BrushData[]             _data;      
        private object                  _tag;
        private string                  _comment;

        internal Brush(BrushTable brushTable, int index, string lineContent)
            
            
        {
            try
            {
                _brushTable = brushTable;
                // Index is one-based, assigned by the owning table from its brush count at
                // creation.
                _index = index;

                int indx = lineContent.IndexOf('#');


                // With no '#', the whole line is data and the comment becomes empty.
                if (indx == -1) indx = lineContent.Length;
         
                string brushData = lineContent.Substring(0,indx).Trim();
                string[] arrayBrushData = brushData.Split(new char[] {','});

                // The comment keeps its leading '#', so Save can append it straight after the
                // values. For example "1.5,2 #red" gives values 1.5 and 2 and comment "#red".
                _comment = lineContent.Remove(0,indx).Trim();
               
                _data = new BrushData[arrayBrushData.Length];
                for (int i = 0; i < arrayBrushData.Length; i++)
                {
                    double value;
                    try
                    {
                        // Parsing uses the current culture, so the decimal separator must match
                        // the machine's culture.
                        value = System.Convert.ToDouble(arrayBrushData[i]);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("(Failed to convert '" + arrayBrushData[i] + "' to double", ex);
                    }
                    
                    _data[i] = new BrushData(this,value);
                }

            }
            catch (Exception ex)
            {
                // A parse failure is logged and thrown on, so no brush is made with missing data.
                Log.Exception(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Gets the Brush Comment
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        
        /// <summary>
        /// Gets the index of the brush
        /// </summary>
        public int Index
        {
            get { return _index; }
        }
        
        /// <summary>
        /// Gets the parent BrushTable
        /// </summary>
        public BrushTable BrushTable
        {
            get { return _brushTable; }
        }
        
        /// <summary>
        /// Gets the array of BrushData
        /// </summary>
        public BrushData[] Data
        {
            get {return _data;}
        }
        
        /// <summary>
        /// Gets and Sets the tag or the brush, this is an object that can be used to hold whatever
        /// the user wants. For example its been used in PaintStudio to hold a values object.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        
        /// <summary>
        /// Gets the modified property
        /// </summary>
        public bool Modified
        {
            get
            {
                foreach (BrushData brushData in _data)
                    if (brushData.Modified)
                        return true;
                // An empty data array counts as unmodified.
                return false;    
            }
        }

        /// <summary>
        /// Resets the Modified property for all BruchData
        /// </summary>
        public void ResetModified()
        {
            foreach (BrushData brushData in _data)
                brushData.ModifiedReset();
        }
        
        /// <summary>
        /// Gets a string representation of the instance as read from the file.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            bool first = true;
            for(int i = 0; i < Data.Length ;i++)
            {
                if(first) first = false;
                else strBld.Append(",");

                // Each value is passed through string form and back, so the output is not a plain
                // copy of the value text. It also leaves out the comment, unlike Save.
                strBld.Append(Convert.Convert.ToDouble(Data[i].Value.ToString()));
            }

            return strBld.ToString();
            
        }
    }
}
