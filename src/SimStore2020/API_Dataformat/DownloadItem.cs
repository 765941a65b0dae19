/*
 * Describes one file to download: its URL, its expected size and MD5 if known, and a local file
 * name derived from the URL.
 */
using System;
using System.IO;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class DownloadItem
    {
        public string URL { get; set; }
        public string LocalFile { get; set; }
        public long Size { get; set; }
        public string MD5 { get; set; }

        public DownloadItem(string url, long size = 0, string md5 = null)
        {
            Size = size;
            MD5 = md5;
            URL = url;
            // The local name is the last path segment with a SupportMaterial_ prefix, so a path
            // ending in /a/pic.png gives SupportMaterial_pic.png. A URL that Uri cannot parse
            // throws here.
            LocalFile = "SupportMaterial_" + Path.GetFileName((new Uri(url)).LocalPath);
        }
    }
}
