/*
 * Holds a named byte array in memory and gives static helpers that search a list of such entries
 * by name. Each helper walks the list in order and compares names ordinally and without regard to
 * case, so only the first entry matching a name is ever seen. readMemoryFile returns that entry's
 * bytes, fileExists reports whether one exists, and deleteFile removes it.
 */
using System;
using System.Collections.Generic;

namespace CommonLib
{
    public class MemoryFile
    {
        private string fn;
        private byte[] content;

        public override string ToString()
        {
            return FileName;
        }

        public string FileName
        {
            get { return fn; }
            set { fn = value; }
        }
        public byte[] Content
        {
            get { return content; }
            set { content = value; }
        }
        public MemoryFile(string filename, byte[] content)
        {
            FileName = filename;
            Content = content;
        }
               
        /// <summary>
        /// A missing name throws a plain Exception unless nullIfNotFound is true, in which case
        /// null is returned instead.
        /// </summary>
        public static byte[] readMemoryFile(string filename, List<MemoryFile> files, bool nullIfNotFound=false)
        {
            foreach (MemoryFile f in files)
            {
                if (f.FileName.Equals(filename, StringComparison.OrdinalIgnoreCase))
                {
                    return f.Content;
                }
            }
            if (nullIfNotFound)
                return null;
            throw new Exception("Не удалось найти в памяти файл " + filename);
        }

        public static bool fileExists(string filename, List<MemoryFile> files)
        {
            foreach (MemoryFile f in files)
            {
                if (f.FileName.Equals(filename, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool deleteFile(string filename, List<MemoryFile> files)
        {
            foreach (MemoryFile f in files)
            {
                if (f.FileName.Equals(filename, StringComparison.OrdinalIgnoreCase))
                {
                    // Returning right after Remove means the foreach never advances over the
                    // changed list, and only the first matching entry is removed.
                    return files.Remove(f);
                }
            }
            return false;
        }
    }
}
