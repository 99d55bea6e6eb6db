using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.PIB
{
    public class BrushTable : IEnumerable<Brush> , IComparable
    {
        private readonly BrushDevice _brushDevice ;
        private List<Brush> _brushes;

        private string              name;             
        private FileInfo            fileInfo;
        private int                 index;
        private bool                _loaded = false;

        public BrushTable(BrushDevice brushDevice, FileInfo fileInfo)
        {            
            try
            {
                _brushDevice = brushDevice;

                string fileName = fileInfo.Name;

                // The index is taken from the first run of digits in the whole file name, so
                // "Table7.bt" gives index 7. If the name has no digits, the index stays 0.
                if (fileName.LastIndexOf(".bt", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    fileName = fileName.Substring(0, fileName.LastIndexOf(".bt", StringComparison.OrdinalIgnoreCase));

                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(fileInfo.Name, @"(?<Index>\d+)");
                    Name = fileName;

                    if (m.Success)
                        Index = int.Parse(m.Groups["Index"].Value);
                }
                else
                    Name = fileInfo.Name;

                FileInfo = fileInfo;

                _brushes = new List<Brush>();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }
        
        /// <summary>
        /// Gets and sets the Name of the BrushTable
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        
        /// <summary>
        /// Gets the FileInfo that represent the BrushTable in the File System
        /// </summary>
        public FileInfo FileInfo
        {
            get { return fileInfo; }
            private set { fileInfo = value; }
        }
        
        /// <summary>
        /// Gets the index of the BrushTable
        /// </summary>
        public int Index
        {
            get { return index; }
            private set { index = value; }
        }
        
        /// <summary>
        /// Gets the number of Brushes in a BrushTable
        /// </summary>
        public int Count
        {
            get
            {
                // The file is loaded lazily on first access; a read that fails is tried again on
                // the next access.
                if (!_loaded) Revert();
                return _brushes.Count;
            }
        }

        /// <summary>
        /// Gets the indexed Brush
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>requested brush at index</returns>
        public Brush this[int index]
        {
            get
            {
                try
                {
                    // The indexer and the enumerators reload whenever the list is empty, so an
                    // empty table reads its file again on each access.
                    if (this._brushes.Count == 0) this.Revert();
                    if (index < 0 || index >= this._brushes.Count) return null;
                    return this._brushes[index];
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Reverts the BrushTable all changes are the lost.
        /// </summary>
        public void Revert()
        {
            try
            {
                // The table is marked loaded only once its file is read and every line parsed, so
                // Save can't write over a file that failed to read.
                _loaded = false;

                if (fileInfo == null) return;

                // Lines are split on '\n' only; a '\r' left at a line end goes into the comment or
                // the last value.
                string[] lines = File.ReadToEnd(_brushDevice.PIB.FileServices.Get(FileInfo.FullPath)).Split(new char[] {'\n'});

                lock (_brushes)
                {
                    _brushes.Clear();
                    foreach (string lineContent in lines)
                        if(lineContent.Length > 0)
                        {
                             // CreateBrush adds the brush to the list itself and gives it the next
                             // one-based index; a line it can't parse leaves the table empty.
                             Brush brush = CreateBrush(lineContent);
                             if (brush == null)
                             {
                                 _brushes.Clear();
                                 return;
                             }
                        }
                }
                _loaded = true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Saves the Brushtable to the filesystem
        /// </summary>
        /// <returns>True if successfull</returns>
        public bool Save()
        {
            try
            {
                // A table whose file was never read is not written, whatever was added to it, so
                // nothing can replace unread content.
                if (_brushes == null || !_loaded)
                    return false;


                lock (_brushes)
                {
                    StringBuilder strBld = new StringBuilder();

                    for (int i = 0; i < _brushes.Count; i++)
                    {
                        bool first = true;
                        for (int j = 0; j < _brushes[i].Data.Length; j++)
                        {
                            if (first) first = false;
                            else strBld.Append(",");

                            strBld.Append(System.Convert.ToString(_brushes[i].Data[j].Value));
                        }
                        // The comment is appended without a separator; it starts with '#' when it
                        // came from the file.
                        if (_brushes[i].Comment != null) strBld.Append(_brushes[i].Comment);

                        // No newline follows the last line; brushes with no data still produce an
                        // empty line.
                        if (i < (_brushes.Count - 1)) strBld.Append('\n');
                    }
                    bool retVal = File.WriteAllText(_brushDevice.PIB.FileServices.GetFile(FileInfo.FullPath), strBld.ToString());
                    // The modified flags are cleared only when the file was written.
                    if (retVal) ResetModified();
                    //Wait for ctrl to reload brushdata before making any other work to avoid conflict. 
                    //A MessageBox may suffice as well but will demand user interaction.

                    System.Threading.Thread.Sleep(500);

                    return retVal;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a new Brush and it to the Brushtable
        /// </summary>
        /// <param name="brush">Brush to use as base for new Brush</param>
        /// <returns>Returns the new Brush</returns>
        public Brush CreateNewBrush(Brush brush)
        {
            // A source brush must have one value per device channel, or an exception is thrown.
            if(brush.Data.Length != _brushDevice.BrushChannels )
                throw new Exception("Brush channel mismatch.");

            // The file is read first, so the new brush follows its brushes and Save keeps them.
            if (!_loaded) Revert();

            StringBuilder strBld = new StringBuilder();
            bool first = true;
            for (int i = 0; i < brush.Data.Length; i++)
            {
                if (first)
                    first = false;
                else
                strBld.Append(",");

                strBld.Append(System.Convert.ToString(brush.Data[i].Value));
            }
            
            lock (_brushes)
            {
                return CreateBrush(strBld.ToString());
            }
        }
        
        /// <summary>
        /// Creates a new Brush and it to the Brushtable
        /// </summary>
        /// <returns>Returns the new Brush</returns>
        public Brush CreateNewBrush()
        {
            StringBuilder strBld = new StringBuilder();
            bool first = true;
            for (int i = 0; i < _brushDevice.Channels.Length; i++)
            {
                if (first) first = false;
                else strBld.Append(",");
                strBld.Append("0");
            }

            if (!_loaded) Revert();


            lock (_brushes)
            {
                return CreateBrush(strBld.ToString());
            }


        }

        private Brush CreateBrush(string line)
        {
            try
            {
                // The index is the current count plus one, so indexes stay 1..N only while brushes
                // are only ever appended.
                Brush brush = new Brush(this, _brushes.Count + 1, line);
                if (brush != null) _brushes.Add(brush);
                return brush;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Gets if something has changed in the BrushTable
        /// </summary>
        public bool Modified
        {
            get
            {
                try
                {
                    for (int i = 0; i < _brushes.Count; i++)
                        if (_brushes[i] != null && _brushes[i].Modified)
                            return true;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Resets Modified property for all Brushes in the Brushtable
        /// </summary>
        public void ResetModified()
        {
            for (int i = 0; i < _brushes.Count; i++)
                _brushes[i].ResetModified();
        }


        #region IEnumerable<Brush> Members

        IEnumerator<Brush> IEnumerable<Brush>.GetEnumerator()
        {
            if( _brushes.Count== 0 ) Revert();
            return _brushes.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            if( _brushes.Count== 0 ) Revert();
            return _brushes.GetEnumerator();
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            if (obj is BrushTable)
            {
                BrushTable bt = (BrushTable)obj;
                // Tables order by numeric index; comparing with anything else throws.
                if (Index > bt.Index) return 1;
                else if (Index < bt.Index) return -1;
                else return 0;
            }
            else
                throw new Exception("Object is not a BrushTable");

        }

        #endregion
    }
}
