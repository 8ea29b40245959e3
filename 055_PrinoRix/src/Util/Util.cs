/*
 * Static helpers for clipboard work: text similarity by shared-character counts, picture
 * similarity on shrunk copies, URL detection by regular expression, image and Base64 conversion,
 * SHA-256 hex hashing, millisecond timestamps, running an action under a time limit, and reading
 * an ignore tag over RPC. The methods share no state beyond the constants. Most catch their own
 * exceptions and either return a fallback (0, false, null, an empty string or the default tag) or,
 * in ClearFolder, just log. CallWithTimeout throws TimeoutException when the limit passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evritra.VantageService.Utilities.Contract;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using PrinoRix.Model;
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace PrinoRix.Util
{
    public class Util
    {
        /// <summary>
        /// Upper bounds for the shrunk copies compared in GetSimilarityForPicture.
        /// </summary>
        private const int THUMB_WIDTH = 176;
        private const int THUMB_HEIGHT = 95;

        /// <summary>
        /// Default tag, returned whenever GetClipboardIgnoreTagFromHyp gets no usable result.
        /// </summary>
        private const string clipboardIgnoreTag = "Clipboard Viewer Ignore";

        public static decimal GetSimilarityWith(string sourceString, string str)
        {
            // Shared characters weigh 2 and unshared ones 1, so the result is 2*same / (2*same +
            // s1 + s2).
            decimal n = 2,
                n1 = 1,
                n2 = 1;
            // Null or empty on either side gives 0, even when both are empty.
            if (String.IsNullOrEmpty(sourceString) || String.IsNullOrEmpty(str)) return 0;

            char[] ss = sourceString.ToCharArray();
            char[] ds = str.ToCharArray();
            // Shared characters are counted with multiplicity, so "aab" against "ab" gives same = 2,
            // s1 = 1, s2 = 0, value 4/5 = 0.8.
            int same = ss.GroupBy(c => c).Sum(g => Math.Min(g.Count(), ds.Count(c => c == g.Key)));
            int s1 = ss.Length - same;
            int s2 = ds.Length - same;
            // Range 0 to 1; strings with the same characters in any order, such as "abc" and
            // "cba", give 1.
            return (n * same) / (n * same + n1 * s2 + n2 * s1);
        }

        public static void ClearFolder(string dir)
        {
            try
            {
                // Files and subfolders inside dir are removed, but dir itself is kept.
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(d))
                    {
                        FileInfo fi = new FileInfo(d);
                        // The read-only flag is cleared first, because File.Delete refuses
                        // read-only files.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;
                        File.Delete(d);
                    }
                    else
                    {
                        DirectoryInfo subDirectory = new DirectoryInfo(d);
                        // Recursion runs whenever the subfolder has any entries, so it is empty
                        // before Directory.Delete.
                        if (subDirectory.GetFileSystemInfos().Length != 0)
                        {
                            ClearFolder(subDirectory.FullName);
                        }
                        Directory.Delete(d);
                    }
                }
            }
            catch (Exception ex)
            {
                // The single try wraps the whole loop, so the first failure stops the walk and
                // leaves later entries in place.
                LogUtil.Logger.Info("ClearFolder exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 判断图片的相似度
        /// </summary>
        /// <returns>相似度0~1，1代表完全相同</returns>
        public static float GetSimilarityForPicture(Bitmap map1, Bitmap map2)
        {
            if (map1 == null || map2 == null)
            {
                return 0;
            }
            try
            {
                // The smaller width and height of the two pictures are used, so both thumbnails
                // get one size and pixel coordinates line up.
                int width = (map1.Width < map2.Width) ? (map1.Width) : (map2.Width);
                int height = (map1.Height < map2.Height) ? (map1.Height) : (map2.Height);
                float proportion = ((float)height) / ((float)width);
                // Height is capped first at 95 with the aspect ratio kept. Example: 190x380 gives
                // proportion 2, so height 95 and width (int)(95/2) = 47.
                if (height > THUMB_HEIGHT)
                {
                    height = THUMB_HEIGHT;
                    width = (int)(THUMB_HEIGHT / proportion);
                }
                else if (width > THUMB_WIDTH)
                {
                    width = THUMB_WIDTH;
                    height = (int)(THUMB_WIDTH * proportion);
                }

                //缩小图片
                using (Image thumb1 = map1.GetThumbnailImage(width, height, () => false, IntPtr.Zero))
                using (Image thumb2 = map2.GetThumbnailImage(width, height, () => false, IntPtr.Zero))
                using (Bitmap b_map1 = new Bitmap(thumb1))
                using (Bitmap b_map2 = new Bitmap(thumb2))
                {
                    long count = 0;
                    //创建临时图片
                    using (Bitmap temp = new Bitmap(width, height))
                    {
                        //进行比较
                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                //取得像素点
                                Color map1_color = b_map1.GetPixel(x, y);
                                Color map2_color = b_map2.GetPixel(x, y);
                                // Pixels count as equal only when red, green and blue all match.
                                if (map1_color.R == map2_color.R && map1_color.G == map2_color.G && map1_color.B == map2_color.B)
                                {
                                    // Both branches also write a marker pixel into temp for each
                                    // point compared.
                                    temp.SetPixel(x, y, Color.FromArgb(0, 0, 0));//用黑色表示相同点
                                }
                                else
                                {
                                    temp.SetPixel(x, y, Color.FromArgb(1, 1, 1));
                                    count++;
                                }
                            }
                        }
                    }
                    // The product is taken as long, and value is the fraction of differing pixels.
                    // Example: 25 differing out of 100 gives 1 - 0.25 = 0.75.
                    long sum = (long)width * (long)height;
                    float value = (float)count / (float)sum;
                    return 1 - value;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("GetSimilarityForPicture exception: " + ex.Message);
                // Any failure while scaling or reading pixels reports no similarity.
                return 0;
            }
        }

        /// <summary>
        /// 判断字符串是不是url
        /// </summary>
        public static bool IsUrl(string str)
        {
            try
            {
                String pattern = "^(https?:\\/\\/[a-zA-Z0-9](-?[a-zA-Z0-9])+(\\.[a-zA-Z0-9](-?[a-zA-Z0-9])+)*\\.?[a-zA-Z0-9]?)(:\\d+)?(\\/.*)?(\\?.*)?(#.*)?$";
                // Null, empty, or a space left inside after trimming rules the string out before
                // the regex runs.
                if (String.IsNullOrEmpty(str) || str.Trim().Contains(" "))
                {
                    return false;
                }
                return Regex.IsMatch(str.Trim(), pattern);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 图片转化成base64字符串
        /// </summary>
        public static string ImageToBase64(Image bmp)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The image is always re-encoded as JPEG, and the result has no data-URI
                    // prefix.
                    bmp.Save(ms, ImageFormat.Jpeg);
                    byte[] arr = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(arr, 0, (int)ms.Length);
                    return Convert.ToBase64String(arr);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Convert image to base64 exception: " + ex.Message);
                // Null signals failure, for instance when bmp is null or cannot be encoded.
                return null;
            }
        }

        /// <summary>
        /// base64编码的文本 转为图片
        /// </summary> 
        /// <param name="base64String">图片的base64字符串</param> 
        /// <returns>Bitmap</returns> 
        public static Image Base64ToImage(string base64String)
        {
            try
            {
                // Convert Base64 String to byte[] 
                byte[] imageBytes = Convert.FromBase64String(base64String);
                // The stream is left open, as GDI+ expects the stream of an image from FromStream
                // to stay open for the image's lifetime.
                MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
                {
                    // Convert byte[] to Image 
                    ms.Write(imageBytes, 0, imageBytes.Length);
                    // The returned Image belongs to the caller, who must dispose it.
                    return System.Drawing.Image.FromStream(ms);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Convert base64 to image exception: " + ex.Message);
                // Invalid Base64 or bytes that are not a readable image give null.
                return null;
            }
        }

        /// <summary>
        /// 获取SHA256
        /// </summary>
        public static string GetHash(string input)
        {
            try
            {
                byte[] hash;
                using (var sha256 = SHA256.Create())
                {
                    // The input is hashed as UTF-8 bytes, so equal text always yields the same
                    // hash.
                    hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // Two lowercase hex digits per byte; the 32-byte digest becomes 64 characters.
                    sb.Append(hash[i].ToString("x2"));//Format the byte data into string
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetHash exception:" + e.Message);
                // An empty string signals failure, for example on null input.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the current ticks for js.
        /// </summary>
        public static long GetCurrentTicksForJs()
        {
            // Midnight at the start of 1970, taken as local time so it can be subtracted from
            // DateTime.Now.
            DateTime Jan1st_1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // There are 10,000 ticks in a millisecond. Example: a difference of 10,000,000 ticks
            // returns 1000.
            return (DateTime.Now.Ticks - Jan1st_1970.Ticks) / 10000;
        }

        public static void CallWithTimeout(int timeoutMilliseconds, Action action)
        {
            Thread threadToKill = null;
            Action wrappedAction = () =>
            {
                // The wrapper records the worker thread so the timeout branch can abort it; it
                // stays null if the work never started.
                threadToKill = Thread.CurrentThread;
                action();
            };

            // Starts the action asynchronously and waits on its handle for at most
            // timeoutMilliseconds.
            IAsyncResult result = wrappedAction.BeginInvoke(null, null);
            if (result.AsyncWaitHandle.WaitOne(timeoutMilliseconds))
            {
                // EndInvoke finishes the call and rethrows any exception the action raised.
                wrappedAction.EndInvoke(result);
            }
            else
            {
                // On timeout the worker is aborted if it started, then TimeoutException reaches
                // the caller.
                threadToKill?.Abort();
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Gets the clipboard ignore tag from hyp.
        /// </summary>
        /// <returns>The clipboard ignore tag.</returns>
        public static string GetClipboardIgnoreTagFromHyp()
        {
            string str = clipboardIgnoreTag;
            // The payload names the variable the DeviceFilter "calc" command is asked to compute.
            string param = "{\"var\":\"HypothesisGroups.ClipboardIgnoreTag\"}";
            RpcClient client = new RpcClient("<APP_ID>");
            Request request = new Request
            {
                Contract = "Utilities.DeviceFilter",
                Command = "calc",
                Payload = param
            };
            try
            {
                string response = client.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Log(LogUtil.Logger.Level.Info, "DeviceFilter response: " + response);
                // The response JSON is parsed as a Response, and its Payload is parsed again as a
                // DeviceFilterResult.
                var message = Serialization<DeviceFilterResult>.FromJson((Response.FromJson(response)).Payload);
                object resultObj = message?.Result;
                if (resultObj != null)
                {
                    // Any non-null result is used through ToString, whatever its JSON type.
                    str = resultObj.ToString();
                }
            }
            catch (Exception e)
            {
                // On any failure the warning is logged and the default tag is returned.
                LogUtil.Logger.Warn("GetClipboardIgnoreTagFromHyp exception: " + e.Message);
            }
            return str;
        }
    }

}
