/*
 * Turns a bitmap into a data-URI string for embedding as an image. It encodes a clone of the
 * bitmap with ImageConverter and returns an empty string on null input, a null conversion result,
 * or any exception.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrivoRix.Common
{
    public static class AppLibraryHelpers
    {
        public static string ImageToBase64(Bitmap imageIcon)
        {
            try
            {
                if(imageIcon == null)
                {
                    return string.Empty;
                }
                ImageConverter converter = new ImageConverter();
                byte[] imageBytes;
                // The bytes are taken from a disposable clone rather than the caller's bitmap, and
                // the clone is released as soon as the bytes exist.
                using (Bitmap clone = (Bitmap)imageIcon.Clone())
                {
                    imageBytes = (byte[])converter.ConvertTo(clone, typeof(byte[]));
                }
                if (imageBytes == null)
                {
                    return string.Empty;
                }
                // The "image/png" media type and the space after the comma are fixed text,
                // whatever format ImageConverter produced.
                return "data:image/png;base64, " + System.Convert.ToBase64String(imageBytes);
            }
            catch(Exception ex)
            {
                // Failures are only logged, so callers see the same empty string as for a null
                // bitmap.
                Logger.Error("Exception in ImageToBase64 conversion " + ex.Message);
                return string.Empty;
            }
        }
    }
}
