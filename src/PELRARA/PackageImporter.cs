using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using eaft.decrypter;
using SHIELD.Helpers;

namespace PELRARA
{
    /// <summary>
    /// Adds the packages of a package folder to the library (Adapter). A package folder is a
    /// drive's MediaPath folder (App.config) holding the PkgInfo file, our own plain XML:
    /// <code>
    /// &lt;Packages&gt;
    ///   &lt;Package Name="Physics" Token="..." SecurityKey="..." StartDate="1735689600000" ExpiryDate="" /&gt;
    /// &lt;/Packages&gt;
    /// </code>
    /// Dates are milliseconds since the epoch; either may be empty. An online package also carries
    /// BaseUrl="http://...", the server its files are downloaded and streamed from. A package's content lies in
    /// &lt;folder&gt;\&lt;Name&gt;\, the tests in &lt;folder&gt;\.tests\, as FoldersNFilesAdapter shows them.
    /// </summary>
    public static class PackageImporter
    {
        public class PkgInfoEntry
        {
            public string Name;
            public string Token;
            public string SecurityKey;
            public string StartDate;
            public string ExpiryDate;
            public string BaseUrl;
        }

        /// <summary>
        /// The package folders of the fixed and removable drives, found as Login finds them.
        /// </summary>
        public static List<string> FindPackageFolders()
        {
            List<string> folders = new List<string>();
            string mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
            foreach (var drive in DriveInfo.GetDrives().Where(d => (d.IsReady == true && d.DriveType == DriveType.Fixed) || d.DriveType == DriveType.Removable))
            {
                string folder = drive.ToString() + mediaPath;
                if (File.Exists(folder + "\\" + ConfigurationManager.AppSettings.Get("PkgInfo")))
                    folders.Add(folder);
            }
            return folders;
        }

        public static List<PkgInfoEntry> ReadPkgInfo(string pkgInfoFile)
        {
            return XDocument.Load(pkgInfoFile).Root.Elements("Package").Select(p => new PkgInfoEntry
            {
                Name = ((string)p.Attribute("Name") ?? "").Trim(),
                Token = ((string)p.Attribute("Token") ?? "").Trim(),
                SecurityKey = ((string)p.Attribute("SecurityKey") ?? "").Trim(),
                StartDate = ((string)p.Attribute("StartDate") ?? "").Trim(),
                ExpiryDate = ((string)p.Attribute("ExpiryDate") ?? "").Trim(),
                BaseUrl = ((string)p.Attribute("BaseUrl") ?? "").Trim()
            }).ToList();
        }

        /// <summary>
        /// Registers every package the folder's PkgInfo file names; returns how many it names.
        /// </summary>
        public static int AddPackages(string folder, string pkgInfoName)
        {
            List<PkgInfoEntry> entries = ReadPkgInfo(Path.Combine(folder, pkgInfoName));
            foreach (var entry in entries)
                AddPackage(folder, entry);
            return entries.Count;
        }

        /// <summary>
        /// Writes the package row, its token and a media row for each content file not yet in the
        /// library, each file checked and described by ConvertAndAdd as
        /// FoldersNFilesAdapter.startImportingFile does for one file. Returns the files added.
        /// </summary>
        public static int AddPackage(string folder, PkgInfoEntry entry)
        {
            DB_Helper db = DB_Helper.getInstance();
            int packageId = db.addPackage(new Package(entry.Name, folder, Utils.Millis.ToString(), true, "Imported", entry.StartDate, entry.ExpiryDate, ""));
            if (!db.isSecurityKeyExists(entry.Token))
                db.insertTokenDetails(entry.Token, entry.SecurityKey);
            // A package with a BaseUrl is an online package: the browser downloads and streams its
            // missing files from there.
            if (entry.BaseUrl != "")
                db.addOnlinePackage(new TBL_ONLINE_PACKAGE { package_name = entry.Name, package_base_url = entry.BaseUrl, PackageLocalPath = folder });

            ServerSettings ss = db.getServerSettings();
            if (ss == null)
                return 0;
            string int_MAC_ADDRESS = Utils.GetMACAddress(null);
            ConvertAndAdd convertAndAdd = new ConvertAndAdd(folder, db.getStudentLoginID(), db.getStudentLoginPassword(), ss.getIP(), ss.getPort(), "Windows", "Windows-Build");

            List<string> files = new List<string>();
            foreach (string contentFolder in new[] { Path.Combine(folder, entry.Name), Path.Combine(folder, ".tests") })
            {
                if (Directory.Exists(contentFolder))
                    files.AddRange(Directory.GetFiles(contentFolder, "*", SearchOption.AllDirectories).Where(f => new[] { FileTypesExtension.pdf, FileTypesExtension.mp4, FileTypesExtension.swf, FileTypesExtension.epub, FileTypesExtension.xml, FileTypesExtension.mp3 }.Contains(Path.GetExtension(f))));
            }

            int added = 0;
            foreach (string filePath in files)
            {
                if (db.isMediaExists(filePath.Replace(folder, "")))
                    continue;
                if (convertAndAdd.startReEncryption(int_MAC_ADDRESS, filePath, entry.Token) != 1)
                    continue;
                eaft.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();
                string tempFilePath = mr.getFilePath().Replace(folder, "");
                string thumbs = "";
                try
                {
                    string thumbFolder = ConfigurationManager.AppSettings.Get("thumbsFolder");
                    string fileFolder = ConfigurationManager.AppSettings.Get("TestsFolder");
                    if (mr.getThumbname() != null)
                    {
                        Regex rgx = new Regex(Regex.Escape(tempFilePath.Contains(fileFolder) ? fileFolder : entry.Name));
                        thumbs = rgx.Replace(tempFilePath, thumbFolder, 1);
                        int commaIndex = thumbs.LastIndexOf('.');
                        if (commaIndex >= 0)
                            thumbs = thumbs.Substring(0, commaIndex) + "_" + thumbs.Substring(commaIndex + 1);
                        thumbs = thumbs + ".png";
                    }
                }
                catch (Exception exx) { }
                MediaRecord record = new MediaRecord();
                record.filePath = tempFilePath;
                record.title = mr.getTitle().Split('\\').Last();
                record.thumbname = thumbs.Replace("/", "\\");
                record.key = mr.getKey();
                record.token = mr.getToken();
                record.enabled = true;
                record.PackageID = packageId;
                if (db.addMediaItemToDB(record))
                    added++;
            }
            return added;
        }
    }
}
