using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// Makes the file services of the controller.
    /// </summary>
    public static class FileServicesFactory
    {
        /// <summary>
        /// Creates file services over the controller's file store, the folder named by the
        /// setting IPS_ROOT.
        /// </summary>
        /// <returns>The file services.</returns>
        public static FileServices CreateIpsFileServices()
        {
            return new FileServices(Environment.GetEnvironmentVariable("IPS_ROOT"));
        }
    }

    /// <summary>
    /// Files and folders under a root folder. A path is either relative to the root or rooted.
    /// </summary>
    public class FileServices
    {
        private readonly string m_Root;

        /// <summary>
        /// Initializes a new instance of the FileServices class.
        /// </summary>
        /// <param name="root">The root folder.</param>
        public FileServices(string root)
        {
            m_Root = System.IO.Path.GetFullPath(root).TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gets the full path of the root folder, without a trailing separator.
        /// </summary>
        public string Root
        {
            get { return m_Root; }
        }

        private string FullPath(string path)
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(m_Root, path));
        }

        /// <summary>
        /// Tells whether a folder exists.
        /// </summary>
        /// <param name="dir">The folder.</param>
        /// <returns>True when it exists.</returns>
        public bool DirectoryExists(string dir)
        {
            return Directory.Exists(FullPath(dir));
        }

        /// <summary>
        /// Creates a folder and the folders above it.
        /// </summary>
        /// <param name="dir">The folder.</param>
        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        /// <summary>
        /// Gets the files of a folder.
        /// </summary>
        /// <param name="dir">The folder.</param>
        /// <returns>The files, each with a rooted path.</returns>
        public ICollection<FileInfo> GetFiles(string dir)
        {
            return GetFiles(dir, string.Empty);
        }

        /// <summary>
        /// Gets the files of a folder whose names fit a filter.
        /// </summary>
        /// <param name="dir">The folder.</param>
        /// <param name="filter">A pattern such as "*.bt"; empty for all files.</param>
        /// <returns>The files, each with a rooted path.</returns>
        public ICollection<FileInfo> GetFiles(string dir, string filter)
        {
            List<FileInfo> files = new List<FileInfo>();
            foreach (string path in Directory.GetFiles(FullPath(dir), string.IsNullOrEmpty(filter) ? "*" : filter))
                files.Add(new FileInfo(path));
            return files;
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="path">The file's path.</param>
        public void DeleteFile(string path)
        {
            System.IO.File.Delete(FullPath(path));
        }

        /// <summary>
        /// Creates an empty file, or empties an existing one.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <returns>The file.</returns>
        public File CreateFile(string path)
        {
            string fullPath = FullPath(path);
            System.IO.File.Create(fullPath).Dispose();
            return new File(fullPath);
        }

        /// <summary>
        /// Opens a file for reading.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <returns>The file's content, or null when there is no such file.</returns>
        public Stream Get(string path)
        {
            string fullPath = FullPath(path);
            return System.IO.File.Exists(fullPath) ? System.IO.File.OpenRead(fullPath) : null;
        }

        /// <summary>
        /// Gets a file that exists.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <returns>The file, or null when there is no such file.</returns>
        public File GetFile(string path)
        {
            string fullPath = FullPath(path);
            return System.IO.File.Exists(fullPath) ? new File(fullPath) : null;
        }
    }

    /// <summary>
    /// A file in the file services, by its rooted path.
    /// </summary>
    public class File
    {
        private readonly string m_Path;

        internal File(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Gets the rooted path of the file.
        /// </summary>
        public string Path
        {
            get { return m_Path; }
        }

        /// <summary>
        /// Gets the file's name.
        /// </summary>
        /// <returns>The name, without its folder.</returns>
        public override string ToString()
        {
            return System.IO.Path.GetFileName(m_Path);
        }

        /// <summary>
        /// Reads a stream to its end as text and closes it.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>The text.</returns>
        public static string ReadToEnd(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Replaces the content of a file.
        /// </summary>
        /// <param name="file">The file to write.</param>
        /// <param name="text">The new content.</param>
        /// <returns>True when the file was written, false when there is no file.</returns>
        public static bool WriteAllText(File file, string text)
        {
            if (file == null) return false;
            System.IO.File.WriteAllText(file.Path, text);
            return true;
        }
    }

    /// <summary>
    /// The name and path of a file listed by the file services.
    /// </summary>
    public class FileInfo
    {
        private readonly string m_Path;

        internal FileInfo(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Gets the file's name, without its folder.
        /// </summary>
        public string Name
        {
            get { return System.IO.Path.GetFileName(m_Path); }
        }

        /// <summary>
        /// Gets the file's rooted path.
        /// </summary>
        public string Path
        {
            get { return m_Path; }
        }

        /// <summary>
        /// Gets the file's full path, with no relative parts.
        /// </summary>
        public string FullPath
        {
            get { return System.IO.Path.GetFullPath(m_Path); }
        }

        /// <summary>
        /// Gets the information of a file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>Its information.</returns>
        public static FileInfo From(File file)
        {
            return new FileInfo(file.Path);
        }
    }
}
