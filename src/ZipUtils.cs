/*
 * Extracts ZIP archives to a folder or to lists of MemoryFile, and builds archives from disk files
 * or from MemoryFile lists, using SharpZipLib streams. Every read and write goes through
 * copyStream, which moves data in 4096-byte chunks. Both unzip paths read entries in archive
 * order, skip directory entries and, when given a name list, keep only files whose lowercased
 * entry name is in it; both close the stream they are handed. Extraction to disk also drops any
 * entry whose resolved path falls outside the output folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace CommonLib
{
    public class ZipUtils
    {
        public ZipUtils()
        {
        }
        /// <summary>
        /// Same as unzip2Folder, but each returned name is rewritten in place as outFolder joined
        /// to the entry name by Path.Combine.
        /// </summary>
        public static List<string> unzip2FolderAndGetFullNames(string zipFileName, string outFolder)
        {
            using (FileStream orig = File.Open(zipFileName, FileMode.Open))
            {

                List<string> res = unzip(orig, outFolder);
                for (int i = 0; i < res.Count; i++)
                    res[i] = Path.Combine(outFolder, res[i]);
                return res;
            }
        }

        /// <summary>
        /// Returns entry names as stored in the archive, relative to outFolder, not full paths.
        /// </summary>
        public static List<string> unzip2Folder(string zipFileName, string outFolder)
        {
            using (FileStream orig = File.Open(zipFileName, FileMode.Open))
            {
                List<string> res = unzip(orig, outFolder);
                return res;
            }
        }


        public static List<string> unzip(Stream zipstream, string outFolder)
        {
         return unzip(zipstream,outFolder, null);
        }

        /// <summary>
        /// Returns the archive names of the files written, in archive order; filtered or rejected
        /// entries are left out.
        /// </summary>
        public static List<string> unzip(Stream zipstream, string outFolder, List<string> allowedFileNames)
        {
            List<string> extractedFiles = new List<string>();
            // The caller's list is lowercased in place and stays changed after the call; entry
            // names are lowercased too, so the filter ignores case.
            if (allowedFileNames != null)
            {
                for (int i = 0; i < allowedFileNames.Count; i++)
                {
                    allowedFileNames[i] = allowedFileNames[i].ToLower();
                }
            }
            ZipInputStream s = new ZipInputStream(zipstream);
            ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null)
            {

                // Directory entries are skipped; the folder of each file is created for it.
                if (!theEntry.IsFile)
                    continue;
                string fileName = theEntry.Name;
                // With an allowed list holding Data.XML, an entry named DATA.xml passes, but
                // sub/data.xml does not, because the whole entry name must match.
                if (allowedFileNames!=null && !allowedFileNames.Contains( fileName.ToLower()))
                    continue;
                // A name such as ../x.txt resolves above outFolder and is dropped by the check
                // that follows.
                string targetPath = outFolder + "/" + fileName;
                if (!isInsideFolder(outFolder, targetPath))
                    continue;
                // Creates any missing folders on the entry's path, e.g. out/sub for sub/a.txt, so
                // nested entries can be written.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                // FileMode.Create overwrites an existing file with the same name.
                using (FileStream streamWriter = new FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    extractedFiles.Add(fileName);
                    // ZipInputStream's Read returns 0 at the end of the current entry, so each
                    // output file gets only that entry's bytes.
                    copyStream(s, streamWriter);
                }
            }
           s.Close();
           zipstream.Close();
           return extractedFiles;
        }

        /// <summary>
        /// Both paths are made absolute, which collapses .. segments, and the folder gets a
        /// trailing separator; without it a sibling such as out2/x would count as inside out.
        /// Folder out and target out/../x.txt give false.
        /// </summary>
        private static bool isInsideFolder(string folder, string targetPath)
        {
            string basePath = Path.GetFullPath(folder + "/");
            string fullPath = Path.GetFullPath(targetPath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public static List<MemoryFile> unzipToMemory(Stream zipstream)
        {
            return unzipToMemory(zipstream, null);
        }
        /// <summary>
        /// Uses the same entry walk and filter as unzip, but keeps bytes as MemoryFile entries
        /// instead of writing files, so no path check is needed.
        /// </summary>
        public static List<MemoryFile> unzipToMemory(Stream zipstream, List<string> allowedFileNames)
        {
            List<MemoryFile> extractedFiles = new List<MemoryFile>();

            if (allowedFileNames != null)
            {
                for (int i = 0; i < allowedFileNames.Count; i++)
                {
                    allowedFileNames[i] = allowedFileNames[i].ToLower();
                }
            }            
            ZipInputStream s = new ZipInputStream(zipstream);
            ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null)
            {

                if (!theEntry.IsFile)
                    continue;
                string fileName = theEntry.Name;
                if (allowedFileNames != null && !allowedFileNames.Contains(fileName.ToLower()))
                    continue;
                byte[] cont = null;
                
                using (MemoryStream streamWriter = new MemoryStream())
                {
                    copyStream(s, streamWriter);
                    // After the copy, Position equals the bytes written and sizes the array; an
                    // empty entry yields a zero-length array.
                    long p = streamWriter.Position;
                    streamWriter.Seek(0,SeekOrigin.Begin);
                    cont = new byte[p];
                    streamWriter.Read(cont, 0, (int)p);
                }
                MemoryFile f = new MemoryFile(fileName, cont); 
                extractedFiles.Add(f);
                
            }
            s.Close();
            zipstream.Close();
            return extractedFiles;
        }


        /// <summary>
        /// Copying starts at instream's current position and runs until Read returns 0; outstream
        /// is flushed, and neither stream is closed.
        /// </summary>
        public static void copyStream(Stream instream, Stream outstream)
        {
            byte[] data = new byte[4096];
            while (true)
            {
                int size = instream.Read(data, 0, 4096);
                if (size == 0)
                    break;
                outstream.Write(data, 0, size);
            }
            outstream.Flush();
   
        }     
        /// <summary>
        /// Each entry is named by the file name alone, so folder parts are dropped. ziplevel goes
        /// to SetLevel, where 0 stores without compression and 9 compresses most.
        /// </summary>
        public static void zip(string zipFileName, List<string> files, int ziplevel)
        {
            using (FileStream storeStream = File.Create(zipFileName))
            {
                ZipOutputStream sw = new ZipOutputStream(storeStream);

                foreach (string fileName in files)
                {
                    ZipEntry zipEntry = new ZipEntry(System.IO.Path.GetFileName(fileName));
                    sw.SetLevel(ziplevel);
                    using (FileStream fi = File.OpenRead(fileName))
                    {
                        // The length is set before PutNextEntry so the entry header can record it.
                        zipEntry.Size = fi.Length;
                        sw.PutNextEntry(zipEntry);
                        copyStream(fi, sw);
                    }
                }
                // Finish writes the archive's closing directory, without which the file is not a
                // complete ZIP.
                sw.Finish();
                sw.Close();
                
            }

        }

        /// <summary>
        /// Entry names come straight from FileName, so any folder parts in them are kept.
        /// </summary>
        public static byte[] zipToMemory(List<MemoryFile> files, int ziplevel)
        {
            MemoryStream mstr = new MemoryStream();

            ZipOutputStream sw = new ZipOutputStream(mstr);

            foreach (MemoryFile f in files)
            {
                ZipEntry zipEntry = new ZipEntry(f.FileName);
                sw.SetLevel(ziplevel);                
                zipEntry.Size = f.Content.Length;
                sw.PutNextEntry(zipEntry);

                using(MemoryStream fi = new MemoryStream(f.Content)) {                 
                    copyStream(fi, sw);
                }                
            }
            // Finish completes the archive without closing mstr, so Position still holds the
            // archive length used to size result.
            sw.Finish();
            long p = mstr.Position;
            mstr.Seek(0, SeekOrigin.Begin);
            byte[] result = new byte[p];
            mstr.Read(result, 0, (int)p);
    
            return result;
        }        
    }
}
