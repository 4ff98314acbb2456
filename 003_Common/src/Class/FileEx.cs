using System.Windows.Forms;
using System.Linq.Expressions;
using System.IO;
using Common.EditorClasses;
using System.Net;

namespace Common.Class
{
    public class FileEx
    {
        /// <summary>
        /// Checks if the specified URL/file exists
        /// </summary>
        /// <param name="file">The URL to check</param>
        /// <returns>True if exists, false otherwise</returns>
        public static bool UrlExists(string file)
        {
            bool exists = false;
            HttpWebResponse response = null;
            // A malformed address throws here, before the try, to the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(file);
            request.Method = "HEAD";
            request.Timeout = 3000;
            // Redirects are not followed, so a 3xx answer counts as not existing.
            request.AllowAutoRedirect = false;     // don't download just check file
            try
            {
                response = (HttpWebResponse)request.GetResponse();

                // Only 200 counts. Any error status, a failure, or no answer within 3 seconds
                // gives false.
                exists = (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
                exists = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return exists;
        }
    }
}
