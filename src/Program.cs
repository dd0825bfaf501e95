/*
 * Prepares a static site folder for upload to an S3 bucket and writes the upload script. Main
 * copies the source tree into an emptied working folder, strips ".html" from page links, gzips
 * pages, referenced styles and scripts and all JSON files through a generated batch file, then
 * lists the files in two CSV reports: one for the gzipped files and one for the rest. Those
 * reports drive a generated sync.bat of AWS CLI put-object commands and a cloudfront.txt list of
 * object keys. The steps pass data only through files, the working folder and the config and
 * report files in the current directory, so their order in Main has to be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace AWSS3DeploymentTool
{
    public class Program
    {
        /// <summary>
        /// Expects the source folder as the first argument and the target folder as the second.
        /// Each failed check prints a message and returns before anything is created or deleted.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                System.Console.WriteLine("The source and target directory is not specified.");
                return;
            }

            string srcRoot = args[0];
            if (string.IsNullOrEmpty(srcRoot) || !Directory.Exists(srcRoot))
            {
                System.Console.WriteLine("The source directory is not specified.");
                return;
            }

            // A missing second argument becomes null here and is then rejected by the same check
            // as an empty one.
            string targetDirectory = args.Length > 1 ? args[1] : null;
            if (string.IsNullOrEmpty(targetDirectory))
            {
                System.Console.WriteLine("The target directory is not specified.");
                return;
            }

            string workingDirectory = targetDirectory;
            if (Path.TrimEndingDirectorySeparator(Path.GetFullPath(srcRoot)).Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(workingDirectory)), StringComparison.InvariantCultureIgnoreCase))
            {
                // When source and target are the same folder, however written, the work happens in
                // a "temp" folder inside the source. Otherwise the copied output would land among
                // the files being copied.
                workingDirectory = Path.Combine(srcRoot, "temp");
            }

            // Whatever the working folder already holds is deleted, so each run starts from an
            // empty folder. When source and target differ, the working folder is the target
            // itself, so its previous content is lost. In the same-folder case only the "temp"
            // folder inside the source is cleared.
            if (!Directory.Exists(workingDirectory))
            {
                Directory.CreateDirectory(workingDirectory);
            }
            else
            {
                Directory.Delete(workingDirectory, true);
                Directory.CreateDirectory(workingDirectory);
            }

            // mime_types.csv, like every config and output file the later steps use, is a relative
            // name and so is read from or written to the current directory, not the source or the
            // target.
            Dictionary<string, string> mimeTypes = LoadAllMimeTypes();
            // The returned absolute path is the root for every later step. The reports cut it off
            // file paths to form object keys.
            string copyedPagesRoot = CopyFiles(srcRoot, workingDirectory);
            RemovePageSuffix(copyedPagesRoot);
            // The remaining steps open each other's report files by name, so they must run in this
            // order: the compress report decides which files the general report leaves out, and
            // both reports feed the sync script and the key list.
            string compressReportFile = CompressPages(copyedPagesRoot, mimeTypes);
            string objectsReportFile = GeneralReport(copyedPagesRoot, compressReportFile, mimeTypes);
            SyncRepoToS3(copyedPagesRoot, compressReportFile, objectsReportFile);
            CreateUploadedFileNames(compressReportFile, objectsReportFile);

            // This only differs in the same-source-and-target case. The finished output is then
            // copied from "temp" back into the target, and "temp" is removed once that succeeded.
            if (!targetDirectory.Equals(workingDirectory, StringComparison.InvariantCultureIgnoreCase))
            {
                if (CopyDirectory(workingDirectory, targetDirectory, true))
                    DelectDir(workingDirectory);
                else
                    System.Console.WriteLine("The output could not be copied to the target directory. It is kept in " + workingDirectory + ".");
            }
        }

        #region Delete a directory
        /// <summary>
        /// deletes all the subdirectories and files in a directory
        /// </summary>
        public static void DelectDir(string srcPath)
        {
            // Children are removed first, and the root last without the recursive flag, which only
            // succeeds once the folder is empty. Any exception is rethrown, so a failed delete
            // propagates out of Main.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true); //delete the subdirectories
                    }
                    else
                    {
                        File.Delete(i.FullName); //delete the files present in folder
                    }
                }
                Directory.Delete(srcPath); //delete the root folder
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /*
     * This function is used to copy the folder and subfolders from source directory to  
     * destinations directory. 
     * For overwriting existing files set overwriteexisting=true else set overwriteexisting = false     
     */
        #region Copy Directory
        /// <summary>
        /// Copy the folder and subfolders from source directory to destinations directory
        /// </summary>
        private static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            // Returns true unless some copy threw. A source folder that doesn't exist copies
            // nothing and still returns true. Files copied before a failure are left in place.
            bool ret = true;
            try
            {
                // A trailing folder separator is added so the plain string concatenation below
                // forms valid child paths.
                SourcePath = SourcePath.EndsWith(Path.DirectorySeparatorChar) ? SourcePath : SourcePath + Path.DirectorySeparatorChar;
                DestinationPath = DestinationPath.EndsWith(Path.DirectorySeparatorChar) ? DestinationPath : DestinationPath + Path.DirectorySeparatorChar;

                if (Directory.Exists(SourcePath))
                {
                    if (!Directory.Exists(DestinationPath))
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        // With overwriteexisting false, a file already present in the destination
                        // makes CopyTo throw, which turns the result to false.
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }

                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        // A failure in a subtree is caught inside the recursive call and comes
                        // back as false.
                        if (!CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting))
                            ret = false;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Each line is split on commas. The third column becomes the key and the second the value.
        /// Callers look keys up with Path.GetExtension lowered, so a key has to be written that
        /// way, with its leading dot, as in ".css". A line with fewer than three columns throws,
        /// and a repeated key makes Add throw.
        /// </summary>
        private static Dictionary<string, string> LoadAllMimeTypes()
        {
            List<List<string>> rawTypes = System.IO.File.ReadAllLines("mime_types.csv").Select(c => c.Split(',').ToList()).ToList();
            Dictionary<string, string> results = new Dictionary<string, string>();
            foreach (List<string> rawType in rawTypes)
            {
                results.Add(rawType[2], rawType[1]);
            }
            return results;
        }

        private static string CopyFiles(string srcRoot, string targetDirectory)
        {
            // exclude.ini holds one suffix per line. It is read once and passed down the whole
            // recursion.
            List<string> suffixeExcludes = File.ReadAllLines("exclude.ini").ToList();
            CopyRepoDir(srcRoot, targetDirectory, suffixeExcludes);

            // Path.Combine returns targetDirectory unchanged when it is absolute. Only a relative
            // target is resolved against the current directory. A trailing separator is dropped,
            // since the keys are the paths with the root and one separator cut off.
            return Path.TrimEndingDirectorySeparator(Path.Combine(Directory.GetCurrentDirectory(), targetDirectory));
        }

        /// <summary>
        /// Copies the tree below sourceDirectory into targetDirectory, creating each subfolder
        /// before recursing into it.
        /// </summary>
        private static void CopyRepoDir(string sourceDirectory, string targetDirectory, List<string> suffixeExcludes)
        {
            string[] results = Directory.GetFileSystemEntries(sourceDirectory, "*", SearchOption.TopDirectoryOnly);
            foreach (string result in results)
            {
                // The target is skipped when it appears among the entries being copied. This is
                // the case for the "temp" working folder that Main sets up when source and target
                // are the same, and without the check the copy would recurse into its own output.
                // The comparison is on path text, case-insensitive.
                bool exclude = result.Equals(targetDirectory, StringComparison.InvariantCultureIgnoreCase);
                foreach (var excludeFile in suffixeExcludes)
                {
                    // Each line of exclude.ini is matched as a plain suffix of the full path. This
                    // applies to directories as well as files: a line "git" skips ".git" and also
                    // "digit".
                    if (result.EndsWith(excludeFile))
                    {
                        exclude = true;
                        break;
                    }
                }

                if (exclude)
                {
                    continue;
                }

                if (Directory.Exists(result))
                {
                    string temp = Path.Combine(targetDirectory, Path.GetFileName(result));
                    //create the directory
                    if (!Directory.Exists(temp))
                    {
                        Directory.CreateDirectory(temp);
                    }

                    // The recursion passes the new subfolder as target, so files keep their
                    // relative place, e.g. "src\css\a.css" lands in "target\css\a.css".
                    CopyRepoDir(result, temp, suffixeExcludes);
                }
                else
                {
                    // copy the file
                    File.Copy(result, Path.Combine(targetDirectory, Path.GetFileName(result)));
                }
                
            }
            
        }

        /// <summary>
        /// Rewrites every HTML page so its links lose the ".html" extension, matching the
        /// extensionless file names and keys that CompressPages gives pages. The replace is plain
        /// text on the whole file, so every ".html" in a page goes, e.g. href="about.html" becomes
        /// href="about".
        /// </summary>
        private static void RemovePageSuffix(string root)
        {
            List<string> htmlFilenames = Directory.GetFiles(root, "*.html", SearchOption.AllDirectories).ToList();

            for (int i = 0; i < htmlFilenames.Count; i++)
            {
                string htmlContent = File.ReadAllText(htmlFilenames[i]);
                htmlContent = htmlContent.Replace(".html", string.Empty);

                File.WriteAllText(htmlFilenames[i], htmlContent);
            }

            //  Process the ready.js
            List<string> scriptFilenames = Directory.GetFiles(root, "ready.js", SearchOption.AllDirectories).ToList();
            // For each ready.js anywhere under the root, only this one link is changed; all other
            // script text is left as it is.
            foreach (var scriptFilename in scriptFilenames)
            {
                string scriptContent = File.ReadAllText(scriptFilename);
                scriptContent = scriptContent.Replace("contactUs.html", "contactUs");
                File.WriteAllText(scriptFilename, scriptContent);
            }
        }

        /// <summary>
        /// Gzips, in place, the pages, the styles and scripts that some page names, and every JSON
        /// file. Each keeps its name, except that pages lose ".html". The work is done by a batch
        /// file that calls 7z.exe, so 7z.exe has to be found when the script runs. Afterwards a
        /// report of those files is written.
        /// </summary>
        private static string CompressPages(string root, Dictionary<string, string> mimeTypes)
        {
            List<string> pagefilenames = Directory.GetFiles(root, "*.html", SearchOption.AllDirectories).ToList();
            // Pages are read after RemovePageSuffix, so the reference check sees the rewritten
            // text. Style and script names in it still carry their extensions, since only ".html"
            // was removed.
            var htmlsContent = pagefilenames.Select(hp => System.IO.File.ReadAllText(hp)).ToList();
            var styles = GetReferencedPathes(Directory.GetFiles(root, "*.css", SearchOption.AllDirectories).ToList(), htmlsContent);
            var scripts = GetReferencedPathes(Directory.GetFiles(root, "*.js", SearchOption.AllDirectories).ToList(), htmlsContent);
            // JSON files are taken whether or not any page mentions them.
            var datas = Directory.GetFiles(root, "*.json", SearchOption.AllDirectories).ToList();

            //  Create the script for compressing all files.
            StringBuilder builder = new StringBuilder();
            // The script makes three passes over the same lists in a fixed order: compress each
            // file to name.gz, delete each original, then rename each .gz back. Deleting before
            // renaming is needed because ren fails when the new name is already taken.
            builder.Append("@echo off");
            foreach (var htmlfilename in pagefilenames)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("\"7z.exe\" a -tgzip \"{0}.gz\" \"{0}\"", htmlfilename);
            }
            foreach (var stylePath in styles)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("\"7z.exe\" a -tgzip \"{0}.gz\" \"{0}\"", stylePath);
            }
            foreach (var scriptPath in scripts)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("\"7z.exe\" a -tgzip \"{0}.gz\" \"{0}\"", scriptPath);
            }
            foreach (var dataPath in datas)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("\"7z.exe\" a -tgzip \"{0}.gz\" \"{0}\"", dataPath);
            }

            foreach (var htmlfilename in pagefilenames)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("del /F /S /Q \"{0}\"", htmlfilename);
            }
            foreach (var stylePath in styles)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("del /F /S /Q \"{0}\"", stylePath);
            }
            foreach (var scriptPath in scripts)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("del /F /S /Q \"{0}\"", scriptPath);
            }
            foreach (var dataPath in datas)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("del /F /S /Q \"{0}\"", dataPath);
            }

            foreach (var htmlfilename in pagefilenames)
            {
                builder.Append(System.Environment.NewLine);
                // Pages are renamed to their name without extension, so "C:\out\about.html.gz"
                // becomes "about" in the same folder. ren takes only a file name as its second
                // argument.
                builder.AppendFormat("ren \"{0}.gz\" \"{1}\"", htmlfilename, Path.GetFileNameWithoutExtension(htmlfilename));
            }
            foreach (var stylePath in styles)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("ren \"{0}.gz\" \"{1}\"", stylePath, Path.GetFileName(stylePath));
            }
            foreach (var scriptPath in scripts)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("ren \"{0}.gz\" \"{1}\"", scriptPath, Path.GetFileName(scriptPath));
            }
            foreach (var dataPath in datas)
            {
                builder.Append(System.Environment.NewLine);
                builder.AppendFormat("ren \"{0}.gz\" \"{1}\"", dataPath, Path.GetFileName(dataPath));
            }
            File.WriteAllText("compress.bat", builder.ToString());
            // The batch file is written to and started from the current directory. WaitForExit
            // holds back the report until the script has ended, since the report describes the
            // renamed files.
            Process p = new Process();
            p.StartInfo.FileName = "compress.bat";
            p.StartInfo.UseShellExecute = true;
            p.Start();
            p.WaitForExit();

            //  Write the report.
            StringBuilder compressReportBuilder = new StringBuilder();
            // Columns: the file path on disk after the renames, the object key, the content type,
            // and the fixed encoding "gzip". Content types are looked up by the original extension
            // through the indexer, so an extension missing from mime_types.csv throws
            // KeyNotFoundException.
            compressReportBuilder.Append("Path,Key,Content-Type,Content-Ecoding");
            foreach (var filenamepath in pagefilenames)
            {
                // A page path drops ".html" to match the renamed file. The key cuts off the root,
                // turns backslashes into slashes and removes the separator left at the front. With
                // root "C:\out", "C:\out\docs\a.html" gives the path "C:\out\docs\a" and the key
                // "docs/a".
                compressReportBuilder.Append(System.Environment.NewLine);
                
                //  Path
                compressReportBuilder.Append(filenamepath.Replace(".html", string.Empty));
                compressReportBuilder.Append(",");

                //  Key
                compressReportBuilder.Append(filenamepath.Replace(root, string.Empty).Replace(".html", string.Empty).Replace("\\", "/").Remove(0, 1));
                compressReportBuilder.Append(",");

                //  Content-Type
                compressReportBuilder.Append(mimeTypes[Path.GetExtension(filenamepath).ToLowerInvariant()]);
                compressReportBuilder.Append(",gzip");
            }
            foreach (var filenamepath in styles)
            {
                // Styles, scripts and data keep their extension in both path and key, e.g. with
                // root "C:\out", "C:\out\css\site.css" gives the key "css/site.css".
                compressReportBuilder.Append(System.Environment.NewLine);
                //  Path
                compressReportBuilder.Append(filenamepath);
                compressReportBuilder.Append(",");

                //  Key
                compressReportBuilder.Append(filenamepath.Replace(root, string.Empty).Replace("\\", "/").Remove(0, 1));
                compressReportBuilder.Append(",");

                //  Content-Type
                compressReportBuilder.Append(mimeTypes[Path.GetExtension(filenamepath).ToLowerInvariant()]);
                compressReportBuilder.Append(",gzip");
            }
            foreach (var filenamepath in scripts)
            {
                compressReportBuilder.Append(System.Environment.NewLine);

                //  Path
                compressReportBuilder.Append(filenamepath);
                compressReportBuilder.Append(",");

                //  Key
                compressReportBuilder.Append(filenamepath.Replace(root, string.Empty).Replace("\\", "/").Remove(0, 1));
                compressReportBuilder.Append(",");

                //  Content-Type
                compressReportBuilder.Append(mimeTypes[Path.GetExtension(filenamepath).ToLowerInvariant()]);
                compressReportBuilder.Append(",gzip");
            }
            foreach (var filenamepath in datas)
            {
                compressReportBuilder.Append(System.Environment.NewLine);

                //  Path
                compressReportBuilder.Append(filenamepath);
                compressReportBuilder.Append(",");

                //  Key
                compressReportBuilder.Append(filenamepath.Replace(root, string.Empty).Replace("\\", "/").Remove(0, 1));
                compressReportBuilder.Append(",");

                //  Content-Type
                compressReportBuilder.Append(mimeTypes[Path.GetExtension(filenamepath).ToLowerInvariant()]);
                compressReportBuilder.Append(",gzip");
            }

            // The report goes to the current directory, and its bare name is returned; the later
            // steps open it by that name.
            File.WriteAllText("objs-compress-report.csv", compressReportBuilder.ToString());
            return "objs-compress-report.csv";
        }

        /// <summary>
        /// Keeps a path when its file name occurs as plain text in any page, e.g. "site.css" inside
        /// href="css/site.css". Folders are ignored, so two files with the same name in different
        /// folders are both kept if that name appears in any page. Paths not kept stay uncompressed
        /// and go into the general report.
        /// </summary>
        private static List<string> GetReferencedPathes(List<string> originalsPath, List<string> htmlsContent)
        {
            List<string> results = new List<string>();

            foreach (var path in originalsPath)
            {
                bool isReferenced = false;
                string filename = Path.GetFileName(path);
                for (int i = 0; i < htmlsContent.Count; i++)
                {
                    if (htmlsContent[i].Contains(filename))
                    {
                        isReferenced = true;
                    }
                }

                if (isReferenced)
                {
                    results.Add(path);
                }
            }

            return results;
        }

        /// <summary>
        /// Lists every file under root whose path is not in the first column of the
        /// compressed-files report. That column holds the paths after renaming, so it matches the
        /// gzipped files now on disk and leaves them out. The header "Path" also ends up in the
        /// list but matches no file.
        /// </summary>
        private static string GeneralReport(string root, string reportFile, Dictionary<string, string> mimeTypes)
        {
            List<string> excludes = File.ReadAllLines(reportFile).Select(c=>c.Split(',')[0]).ToList();

            StringBuilder generalReportBuilder = new StringBuilder();
            generalReportBuilder.Append("Path,Key,Content-Type");

            GeneralReportDir(root, root, generalReportBuilder, excludes, mimeTypes);

            File.WriteAllText("objs-general-report.csv", generalReportBuilder.ToString());
            return "objs-general-report.csv";
        }

        private static void GeneralReportDir(string dir, string root, StringBuilder content, List<string> excludes, Dictionary<string, string> mimeTypes)
        {
            string[] results = Directory.GetFileSystemEntries(dir, "*", SearchOption.TopDirectoryOnly);
            foreach (string result in results)
            {
                if (Directory.Exists(result))
                {
                    GeneralReportDir(result, root, content, excludes, mimeTypes);
                }
                else
                {
                    bool exclude = false;
                    foreach (var excludeFile in excludes)
                    {
                        // Exact, case-sensitive comparison. It matches because both reports take
                        // their paths from listings that start with the same root string.
                        if (result.Equals(excludeFile))
                        {
                            exclude = true;
                            break;
                        }
                    }

                    if (!exclude)
                    {
                        content.Append(System.Environment.NewLine);

                        //  Path
                        content.Append(result);
                        content.Append(",");

                        //  Key
                        content.Append(result.Replace(root, string.Empty).Replace("\\", "/").Remove(0, 1));
                        content.Append(",");

                        // An extension with no entry writes nothing after the last comma, so the
                        // row still splits into three columns, with an empty content type.
                        if (mimeTypes.ContainsKey(Path.GetExtension(result).ToLowerInvariant()))
                        {
                            content.Append(mimeTypes[Path.GetExtension(result).ToLowerInvariant()]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// S3.ini is read by position, one value per line, each taken after the last '=': first the
        /// bucket, second a max-age in seconds, third whether uncompressed files are uploaded,
        /// fourth whether the script is run here. Fewer than four lines makes the indexing throw.
        /// </summary>
        private static void SyncRepoToS3(string root, string pagesReportFile, string generalReportFile)
        {
            var s3Configs = File.ReadAllLines("S3.ini").Select(c => c.Split('=').Last()).ToList();
            // Only the exact text "true" turns this on; "True" or "yes" count as off.
            bool uploadNonCompressedFiles = s3Configs[2].Equals("true");

            List<List<string>> pageReports = File.ReadAllLines(pagesReportFile).Select(c => c.Split(',').ToList()).ToList();
            pageReports.RemoveAt(0); //  Remove the header.

            List<List<string>> generalReports = File.ReadAllLines(generalReportFile).Select(c => c.Split(',').ToList()).ToList();
            generalReports.RemoveAt(0);  //  Remove the header.

            StringBuilder syncBuilder = new StringBuilder();
            syncBuilder.Append("@echo off");

            int index = 0;
            // The general rows count in the total only when they are uploaded.
            int globleTotalCount = pageReports.Count + (uploadNonCompressedFiles ? generalReports.Count : 0);

            syncBuilder.Append(System.Environment.NewLine);
            syncBuilder.AppendFormat("@echo ({0}/{1})", index++, globleTotalCount);
            if(uploadNonCompressedFiles)
            {
                foreach (var report in generalReports)
                {
                    syncBuilder.Append(System.Environment.NewLine);
                    // A max-age above zero adds a Cache-Control header; zero or less leaves it
                    // out. A value that isn't an integer makes Convert.ToInt32 throw.
                    if (Convert.ToInt32(s3Configs[1]) > 0)
                    {
                        var cmdFormat = @"aws s3api put-object --acl public-read --body ""{0}"" --bucket {1} --content-type ""{2}"" --cache-control ""max-age={3}"" --key ""{4}"" ";
                        syncBuilder.AppendFormat(cmdFormat, report[0], s3Configs[0], report[2], s3Configs[1], report[1]);
                    }
                    else
                    {
                        var cmdFormat = @"aws s3api put-object --acl public-read --body ""{0}"" --bucket {1} --content-type ""{2}"" --key ""{3}"" ";
                        syncBuilder.AppendFormat(cmdFormat, report[0], s3Configs[0], report[2], report[1]);
                    }

                    syncBuilder.Append(System.Environment.NewLine);
                    syncBuilder.AppendFormat("@echo ({0}/{1})", index++, globleTotalCount);
                }
            }
            // Compressed files are uploaded after the others and also pass the report's fourth
            // column, always "gzip", as Content-Encoding.
            foreach (var report in pageReports)
            {
                syncBuilder.Append(System.Environment.NewLine);
                if (Convert.ToInt32(s3Configs[1]) > 0)
                {
                    var cmdFormat = @"aws s3api put-object --acl public-read --body ""{0}"" --bucket {1} --content-type ""{2}"" --content-encoding ""{3}"" --cache-control ""max-age={4}"" --key ""{5}"" ";
                    syncBuilder.AppendFormat(cmdFormat, report[0], s3Configs[0], report[2], report[3], s3Configs[1], report[1]);
                }
                else
                {
                    var cmdFormat = @"aws s3api put-object --acl public-read --body ""{0}"" --bucket {1} --content-type ""{2}"" --content-encoding ""{3}"" --key ""{4}"" ";
                    syncBuilder.AppendFormat(cmdFormat, report[0], s3Configs[0], report[2], report[3], report[1]);
                }

                syncBuilder.Append(System.Environment.NewLine);
                syncBuilder.AppendFormat("@echo ({0}/{1})", index++, globleTotalCount);
            }

            // sync.bat is always written. It is started and awaited here only when the fourth
            // setting is exactly "true".
            File.WriteAllText("sync.bat", syncBuilder.ToString());
            if (s3Configs[3].Equals("true"))
            {
                Process p = new Process();
                p.StartInfo.FileName = "sync.bat";
                p.StartInfo.UseShellExecute = true;
                p.Start();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Writes every uploaded object key, one per line, to cloudfront.txt in the same order as
        /// sync.bat: the uncompressed files first, included only when the third setting is "true",
        /// then the compressed ones. It reads S3.ini and both reports again, so it depends on them
        /// being unchanged since SyncRepoToS3.
        /// </summary>
        private static void CreateUploadedFileNames(string pagesReportFile, string generalReportFile)
        {
            var s3Configs = File.ReadAllLines("S3.ini").Select(c => c.Split('=').Last()).ToList();
            bool uploadNonCompressedFiles = s3Configs[2].Equals("true");

            List<List<string>> pageReports = File.ReadAllLines(pagesReportFile).Select(c => c.Split(',').ToList()).ToList();
            pageReports.RemoveAt(0); //  Remove the header.

            List<List<string>> generalReports = File.ReadAllLines(generalReportFile).Select(c => c.Split(',').ToList()).ToList();
            generalReports.RemoveAt(0);  //  Remove the header.


            List<string> nameKeys = new List<string>();

            if(uploadNonCompressedFiles)
            {
                foreach (var report in generalReports)
                {
                    nameKeys.Add(report[1]);
                }
            }
            foreach(var report in pageReports)
            {
                nameKeys.Add(report[1]);
            }
            string fileName = @"cloudfront.txt";

            File.WriteAllLines(fileName, nameKeys.ToArray());
        }
    }
}
