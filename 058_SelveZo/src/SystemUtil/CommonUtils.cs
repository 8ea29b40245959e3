/*
 * Helpers for local file and image checks: a SHA-256 over a file's leading bytes, uppercase hex
 * formatting of byte arrays, file-type detection from the first two bytes mapped through the
 * FileExtension enum's display text, PNG thumbnails returned as Base64, and decode and size checks
 * against a screen. Errors from reading and decoding are caught and logged, and failure comes back
 * through the return value as null, false, an empty string or a LogoSettingError code.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Evritra.VantageService.Utilities;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace SelveZo.SystemUtil
{
    public class CommonUtils
    {
        /// <summary>
        /// 41943040 equals 40 × 1024 × 1024; CheckImageSizeExceeded compares the file length
        /// against it before decoding, and a file of exactly this length still passes.
        /// </summary>
        public const long MaxSupportedImageSize = 41943040;//40MB , size in bytes
        public static string ConvertByte2Hex(byte[] array)
        {
            // Appends two uppercase hex digits per byte in array order, so {0x0A, 0xFF} gives
            // "0AFF" and an empty array gives an empty string.
            string retVal = string.Empty;
            for (int i = 0; i < array.Length; i++)
            {
                retVal += string.Format("{0:X2}", array[i]);
            }
            return retVal;
        }

        public static byte[] GetSHA256(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // Stays null for a missing file or any read or hash failure, so callers must check the
            // result for null.
            byte[] signature = null;
            if (fileInfo.Exists)
            {
                FileStream fileStream = null;
                try
                {
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read);
                        fileStream.Position = 0;
                        // A single Read into a 20 MiB buffer means the hash covers at most the
                        // file's first 20 MiB, whatever its full length.
                        int maxFileLegth = 20 * 1024 * 1024; //Read first 20MB length
                        var maxFileByte = new byte[maxFileLegth];
                        int realLength = fileStream.Read(maxFileByte, 0, maxFileLegth);
                        // Copying only the bytes actually read keeps the zero-filled tail of the
                        // buffer out of the hash; an empty file hashes zero bytes.
                        var realFileByte = new byte[realLength];
                        Array.Copy(maxFileByte, realFileByte, realLength);
                        signature = sha256.ComputeHash(realFileByte);
                        LogUtil.Logger.Info("GetSHA256() " + filePath + " SHA256: " + ConvertByte2Hex(signature));
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error("GetSHA256() calc sha256 failed. " + e.Message);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }
            else
            {
                LogUtil.Logger.Error("GetSHA256() file does not exist, filePath:" + filePath);
            }
            return signature;
        }
        public static bool CheckImageExt(string path, ref string fileExt)
        {
            string ext = string.Empty;
            // res carries the outcome across both stages: a read failure skips parsing and leaves
            // fileExt as the caller passed it.
            bool res = true;
            try
            {
                using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fStream))
                    {
                        // Reads at most two bytes; bytes 0x12, 0xAB become "12AB".
                        ext = ConvertByte2Hex(br.ReadBytes(2));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CheckImage Read file failed " + ex.Message);
                res = false;
            }

            if (res)
            {
                try
                {
                    // The hex text is parsed as base 16 and cast to FileExtension, so "12AB"
                    // becomes 0x12AB = 4779. A value the enum does not define gets "Unknown" from
                    // Display and makes the result false; text that cannot be parsed throws and is
                    // caught below.
                    var fileExtension = (FileExtension)Convert.ToInt32("0x" + ext, 16);
                    fileExt = fileExtension.Display();
                    res = fileExt != EnumExtensions.UnknownExtension;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("CheckImage Parse file extension failed " + ex.Message);
                    res = false;
                }
            }
            return res;
        }

        public static string MakeThumbnailBase64(string imagePath, double ratio, ref int orgWidth, ref int orgHeight)
        {
            Image srcImage = null;
            Image destImage = null;
            Graphics g = null;
            string strImg64 = string.Empty;
            try
            {

                // A file that cannot be decoded returns null, unlike the empty string returned
                // when a later step fails.
                try
                {
                    srcImage = Image.FromFile(imagePath);
                }
                catch (Exception ex)
                {
                    srcImage?.Dispose();
                    LogUtil.Logger.Error("MakeThumbnailBase64 Read " + imagePath + " failed. " + ex.Message);
                    return null;
                }
                // The original size reaches the ref parameters before resizing, so callers get it
                // even if the thumbnail step fails.
                orgWidth = srcImage.Width;
                orgHeight = srcImage.Height;

                // Sizes are truncated: 1001×750 at ratio 0.5 gives 500×375. A ratio that yields a
                // zero dimension makes the Bitmap constructor throw, and the outer catch leaves
                // the result empty.
                int newWidth = (int)(orgWidth * ratio);
                int newHeight = (int)(orgHeight * ratio);
                destImage = new Bitmap(newWidth, newHeight);
                g = Graphics.FromImage(destImage);
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                // Clearing to transparent first keeps source transparency, which the PNG encoding
                // below preserves.
                g.Clear(Color.Transparent);
                g.DrawImage(srcImage, new Rectangle(0, 0, newWidth, newHeight)
                                    , new Rectangle(0, 0, orgWidth, orgHeight)
                                    , GraphicsUnit.Pixel);

                MemoryStream stream = new MemoryStream();
                destImage.Save(stream, ImageFormat.Png);
                strImg64 = Convert.ToBase64String(stream.ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine("MakeThumbnailBase64 Compress image " + imagePath + " failed. " + ex.Message);
            }
            finally
            {
                // Image.FromFile keeps the file locked until the image is disposed, so disposal
                // here releases it whether or not resizing succeeded.
                srcImage?.Dispose();
                destImage?.Dispose();
                g?.Dispose();
            }
            return strImg64;
        }

        public static bool IsImage(string path)
        {
            bool result = false;
            Image image = null;
            try
            {
                Path.GetExtension(path).ToLower();
                // The file counts as an image exactly when GDI+ can decode it; any exception,
                // including a missing file, yields false.
                image = Image.FromFile(path);
                image.Dispose();
                result = true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Target file is not an image: " + ex.Message);
            }
            finally
            {
                image?.Dispose();
            }
            return result;
        }

        public static LogoSettingError CheckImageSizeExceeded(string path, uint screenWidth, uint screenHeight)
        {
            Image image = null;
            LogoSettingError error = LogoSettingError.None;
            try
            {
                FileInfo fileInfo = new FileInfo(path);

                // Checks run cheapest first, length before decoding, then width before height, so
                // only the first failing check is reported and a missing file ends in
                // OtherException. On a 1920×1080 screen a 2000×500 image gives WidthOverSize, a
                // 1000×1200 one HeightOverSize, and 1920×1080 exactly passes.
                if (fileInfo.Length <= MaxSupportedImageSize)
                {
                    image = Image.FromFile(path);
                    int width = image.Width;
                    int height = image.Height;
                    if (width > screenWidth)
                    {
                        error = LogoSettingError.WidthOverSize;
                    }
                    else if (height > screenHeight)
                    {
                        error = LogoSettingError.HeightOverSize;
                    }
                }
                else
                {
                    error = LogoSettingError.OverLength;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("CheckImageSizeExceeded error:" + ex.Message);
                error = LogoSettingError.OtherException;
            }
            finally
            {
                image?.Dispose();
            }
            return error;
        }
    }
}
