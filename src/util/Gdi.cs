/*
 * Encodes images as JPEG byte arrays. getResizedArray decodes a stream and redraws it at a
 * requested width, keeping the aspect ratio and using high-quality bicubic interpolation. It then
 * saves the result at quality 75. getJpegBytesFromBitmap encodes an existing bitmap at a
 * caller-chosen quality through createJpegParameters. That helper picks the encoder by MIME type
 * and builds a one-entry Quality parameter set. Both return the contents of an in-memory stream.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace CommonLib.util {
    public static class Gdi {

        /// <summary>
        /// w and h receive the source image's original size, not the resized one. customWidth must
        /// parse as an integer, or int.Parse throws.
        /// </summary>
        public static byte[] getResizedArray(Stream stream, out int w, out int h, string customWidth) {
            using Image imgPhoto = Image.FromStream(stream);

            int sou_w = imgPhoto.Width;
            int sou_h = imgPhoto.Height;
            w = sou_w;
            h = sou_h;

            //  2. Считаем пропорции картинки
            int imgWidth = int.Parse(customWidth);
            float imgRatio = (float)imgPhoto.Width / imgPhoto.Height;
            // Height follows the source ratio; for example, a 1000×500 source with customWidth
            // "300" gives ratio 2 and height 150. A very wide source can round the height down to
            // 0, which the Bitmap constructor rejects.
            int imgHeight = (int)(imgWidth / imgRatio);

            //  3. Рисуем уменьшенную картинку:
            using Bitmap bmPhoto = new Bitmap(imgWidth, imgHeight);
            using Graphics grPhoto = Graphics.FromImage(bmPhoto);

            grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The whole source is scaled into the new bitmap, which also enlarges it when the
            // requested width exceeds the original.
            grPhoto.DrawImage(imgPhoto, 0, 0, imgWidth, imgHeight);
            grPhoto.Flush();

            //  4. Сохраняем во временный поток
            MemoryStream tmpStream = new MemoryStream();

            #region jpeg
            ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            EncoderParameter myEncoderParameter;
            EncoderParameters myEncoderParameters;

            // Get an ImageCodecInfo object that represents the JPEG codec.
            myImageCodecInfo = null;
            // If several encoders report image/jpeg, the last one found is used; if none does, the
            // codec stays null.
            ImageCodecInfo[] arr = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < arr.Length; i++) {
                if (arr[i].MimeType == "image/jpeg")
                    myImageCodecInfo = arr[i];
            }

            // Create an Encoder object based on the GUID

            // for the Quality parameter category.
            myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Save the bitmap as a JPEG file with quality level 75.
            myEncoderParameters = new EncoderParameters(1);
            myEncoderParameter = new EncoderParameter(myEncoder, 75L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            #endregion

            // The single Quality parameter set above makes the encoder write at level 75.
            bmPhoto.Save(tmpStream, myImageCodecInfo, myEncoderParameters);

            //  5. Преобразуем поток в массив
            Byte[] bmpBytes = tmpStream.ToArray();
            return bmpBytes;

        }
        /// <summary>
        /// Same resize, discarding the original dimensions.
        /// </summary>
        public static byte[] getResizedArray(Stream stream, string customWidth) {
            int w, h;
            return getResizedArray(stream, out w, out h, customWidth);
        }

        /// <summary>
        /// qua is the JPEG quality level passed straight into the encoder parameter.
        /// </summary>
        public static byte[] getJpegBytesFromBitmap(Bitmap b, long qua) {
            #region writeas jpeg
            ImageCodecInfo myImageCodecInfo;
            EncoderParameters myEncoderParameters;
            createJpegParameters(out myImageCodecInfo, out myEncoderParameters, qua);

            MemoryStream tmpStream = new MemoryStream();

            b.Save(tmpStream, myImageCodecInfo, myEncoderParameters);
            #endregion

            Byte[] tmpBytes = tmpStream.ToArray();
            return tmpBytes;
        }

        /// <summary>
        /// qua is a long so that EncoderParameter stores it as the integer quality value the JPEG
        /// encoder reads.
        /// </summary>
        public static void createJpegParameters(out ImageCodecInfo myImageCodecInfo, out EncoderParameters myEncoderParameters, long qua) {
            myImageCodecInfo = null;
            ImageCodecInfo[] arr = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < arr.Length; i++) {
                if (arr[i].MimeType == "image/jpeg")
                    myImageCodecInfo = arr[i];
            }

            var myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new EncoderParameters(1);
            var myEncoderParameter = new EncoderParameter(myEncoder, qua);
            myEncoderParameters.Param[0] = myEncoderParameter;
        }

        /// <summary>
        /// Fixed-quality overload using level 75, matching getResizedArray.
        /// </summary>
        private static void createJpegParameters(out ImageCodecInfo myImageCodecInfo, out EncoderParameters myEncoderParameters) {
            createJpegParameters(out myImageCodecInfo, out myEncoderParameters, 75);
        }
    }
}
