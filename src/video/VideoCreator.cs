/*
 * Declares an empty Class1 and VideoCreator, which writes a binary header for a folder's image
 * files to a stream. createVideo writes two fixed marker bytes and the file count, computes MD5
 * hashes for consecutive file pairs, then closes the writer and with it the stream. Helpers
 * compare pixels in a rectangle and encode bitmaps as PNG or JPEG bytes.
 */
using System;
using System.IO;
using System.Drawing;
using CommonLib.util;

namespace CommonLib.video
{
    class Class1
    {
        public Class1()
        {
        }

    }

    public class VideoCreator
    {
        int boxSize = 20;

        public void createVideo(Stream stream, string dir, string ext="png")
        {
            // Strips '*' and '.' from both ends, so "*.png", ".png" and "png" all search for
            // *.png.
            ext = ext.Trim("*.".ToCharArray());
            string[] files = Directory.GetFiles(dir, "*." + ext, SearchOption.TopDirectoryOnly);
            

            BinaryWriter bw = new BinaryWriter(stream);

            byte[] b = new byte[] { 117, 117 }; //перед УУ ставим обычные символы
            bw.Write(b);
            // BinaryWriter writes the count as a four-byte little-endian Int32.
            bw.Write(files.Length);
            
            // Starts at 1 so that each file is paired with the one before it, in the order
            // Directory.GetFiles returned them; fewer than two files skip the loop.
            for (int i = 1; i < files.Length; i++)
            {

                string hash1=CommonLib.util.CommonUtils.getMd5HashOfFile(files[i-1]);
                string hash2=CommonLib.util.CommonUtils.getMd5HashOfFile(files[i]);


            } //for
            bw.Flush();
            bw.Close();
        }

        bool isBitmapsEqual (Bitmap b1, Bitmap b2, Rectangle rec1)
        {
            for (var i = rec1.Y; i < rec1.Y + rec1.Height; i++)
            {
                for (var j = rec1.X; j < rec1.X + rec1.Width ; j++)
                {
                    Color c1 = b1.GetPixel(j, i);
                    Color c2 = b2.GetPixel(j, i);

                    if (!c1.ToArgb().Equals( c2.ToArgb())) return false;
                }
            }

            return true;
        }

        byte[] getPngBytes(Bitmap b)
        {
            MemoryStream ms = new MemoryStream();
            b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            var b1 = ms.ToArray();
            return b1;
        }

        void writeFileToStream(BinaryWriter bw, Bitmap bmpNew, Rectangle rect, string dn)
        {
            var bytesPng = getPngBytes(bmpNew);
            var bytesJpg = Gdi.getJpegBytesFromBitmap(bmpNew, 60);

            if (bytesPng.Length > bytesJpg.Length)
            {

            }
            else
            {

            }
        }

        }
}
