/*
 * These tests drive the deployment tool's entry point, Program.Main, against a small generated
 * site and then check everything it leaves behind. Each test builds a site tree under its temp
 * folder and writes an S3.ini with the bucket, max-age and upload settings. It then runs Main with
 * a source and a target folder. It checks the output tree, the two CSV reports, sync.bat and
 * cloudfront.txt. Compressed outputs are read back through GZipStream, and upload commands are
 * reduced to their keys so they can be compared.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace AWSS3DeploymentTool.Tests
{
    // Program.Main reads its settings from and writes its scripts to the current folder, so each
    // test runs in a temp folder of its own; the tests of one class never run in parallel.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Five levels up from the test build folder; src and stubs must live directly under it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh temp folder
        /// holding site, out and work.
        /// </summary>
        readonly string temp = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the folder in use
        /// before the test switches to work.
        /// </summary>
        readonly string previous = Directory.GetCurrentDirectory();

        static ProgramTests()
        {
            // The static constructor runs once per class; the stubs folder goes ahead of the
            // existing PATH, so names looked up through PATH resolve there first, for this process
            // and the processes it starts.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public ProgramTests()
        {
            // Work is a sibling of site and out, so reports and scripts written to the current
            // folder never land inside the tree being deployed.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(temp, "work")).FullName);
            // Main reads these settings from the current folder; a test may overwrite its copy, as
            // the same-folder test does with exclude.ini.
            File.Copy(Path.Combine(Root, "src", "mime_types.csv"), "mime_types.csv");
            File.Copy(Path.Combine(Root, "src", "exclude.ini"), "exclude.ini");
        }

        public void Dispose()
        {
            // The current folder lies inside temp, so it must be restored before the recursive
            // delete can remove it.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// index.html links style.css, js/ready.js and blog/about.html; unused.css is linked from
        /// nowhere; .git and .gitignore are the entries the tests expect exclude.ini to drop.
        /// </summary>
        string MakeSite()
        {
            string site = Path.Combine(temp, "site");
            Directory.CreateDirectory(Path.Combine(site, "blog"));
            Directory.CreateDirectory(Path.Combine(site, "js"));
            Directory.CreateDirectory(Path.Combine(site, "img"));
            Directory.CreateDirectory(Path.Combine(site, ".git"));
            File.WriteAllText(Path.Combine(site, "index.html"), "<link href=\"style.css\"><script src=\"js/ready.js\"></script><a href=\"blog/about.html\">About</a>");
            File.WriteAllText(Path.Combine(site, "blog", "about.html"), "<a href=\"../index.html\">Home</a>");
            File.WriteAllText(Path.Combine(site, "style.css"), "body{}");
            File.WriteAllText(Path.Combine(site, "unused.css"), "p{}");
            File.WriteAllText(Path.Combine(site, "js", "ready.js"), "location = \"contactUs.html\";");
            File.WriteAllText(Path.Combine(site, "data.json"), "{\"a\":1}");
            File.WriteAllBytes(Path.Combine(site, "img", "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2 });
            File.WriteAllText(Path.Combine(site, ".git", "HEAD"), "ref");
            File.WriteAllText(Path.Combine(site, ".gitignore"), "bin/");
            return site;
        }

        static void Deploy(string site, string target, string maxAge = "86400", string uploadNonCompressed = "true")
        {
            File.WriteAllLines("S3.ini", new[] { "Bucket=test-bucket", "MaxAge=" + maxAge, "UploadNonCompressedFiles=" + uploadNonCompressed, "RunSync=false" });
            Program.Main(new[] { site, target });
        }

        static string Gunzip(string path)
        {
            using var gzip = new GZipStream(File.OpenRead(path), CompressionMode.Decompress);
            return new StreamReader(gzip).ReadToEnd();
        }

        /// <summary>
        /// For a line ending in --key "js/ready.js" followed by a space, the split keeps the text
        /// after --key plus its quote, and TrimEnd leaves js/ready.js; this only works when --key
        /// is the last option.
        /// </summary>
        static string Key(string upload) => upload.Split("--key \"")[1].TrimEnd(' ', '"');

        /// <summary>
        /// Each line starting with "aws " counts as one upload, in script order.
        /// </summary>
        static string[] SyncKeys() => File.ReadAllLines("sync.bat").Where(l => l.StartsWith("aws ")).Select(Key).ToArray();

        [Fact]
        public void MissingArgumentsArePrinted()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(new string[0]);
                // Only the source is missing here, so just the source message is expected.
                Program.Main(new[] { Path.Combine(temp, "missing"), Path.Combine(temp, "out") });
                // With a single argument, only the target message is expected.
                Program.Main(new[] { temp });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(new[] { "The source and target directory is not specified.", "The source directory is not specified.", "The target directory is not specified." },
                output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void DeployCompressesReportsAndScriptsTheUpload()
        {
            string site = MakeSite(), output = Path.Combine(temp, "out");
            Deploy(site, output + Path.DirectorySeparatorChar);

            Assert.False(Directory.Exists(Path.Combine(output, ".git")));
            Assert.False(File.Exists(Path.Combine(output, ".gitignore")));
            Assert.False(File.Exists(Path.Combine(output, "index.html")));
            // The page loses its .html suffix, and so does the blog/about link inside it, while
            // the css and js links stay unchanged.
            Assert.Equal("<link href=\"style.css\"><script src=\"js/ready.js\"></script><a href=\"blog/about\">About</a>", Gunzip(Path.Combine(output, "index")));
            Assert.Equal("<a href=\"../index\">Home</a>", Gunzip(Path.Combine(output, "blog", "about")));
            Assert.Equal("body{}", Gunzip(Path.Combine(output, "style.css")));
            Assert.Equal("location = \"contactUs\";", Gunzip(Path.Combine(output, "js", "ready.js")));
            Assert.Equal("{\"a\":1}", Gunzip(Path.Combine(output, "data.json")));
            Assert.Equal("p{}", File.ReadAllText(Path.Combine(output, "unused.css")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(site, "img", "logo.png")), File.ReadAllBytes(Path.Combine(output, "img", "logo.png")));
            // The rewrites apply only to the output copies; the source files keep their original
            // links.
            Assert.Contains("blog/about.html", File.ReadAllText(Path.Combine(site, "index.html")));
            Assert.Contains("contactUs.html", File.ReadAllText(Path.Combine(site, "js", "ready.js")));

            Assert.Equal(new[]
            {
                $"{output}/blog/about,blog/about,text/html,gzip",
                $"{output}/data.json,data.json,application/json,gzip",
                $"{output}/index,index,text/html,gzip",
                $"{output}/js/ready.js,js/ready.js,application/javascript,gzip",
                $"{output}/style.css,style.css,text/css,gzip",
                "Path,Key,Content-Type,Content-Ecoding",
            }, File.ReadAllLines("objs-compress-report.csv").OrderBy(l => l, StringComparer.Ordinal));
            Assert.Equal(new[]
            {
                $"{output}/img/logo.png,img/logo.png,image/png",
                $"{output}/unused.css,unused.css,text/css",
                "Path,Key,Content-Type",
            }, File.ReadAllLines("objs-general-report.csv").OrderBy(l => l, StringComparer.Ordinal));

            var uploads = File.ReadAllLines("sync.bat").Where(l => l.StartsWith("aws s3api put-object ")).ToList();
            // Seven uploads: five gzip objects from the compress report plus two from the general
            // report.
            Assert.Equal(7, uploads.Count);
            Assert.All(uploads, l => Assert.Contains("--bucket test-bucket ", l));
            Assert.All(uploads, l => Assert.Contains("--cache-control \"max-age=86400\"", l));
            Assert.Equal(new[] { "blog/about", "data.json", "index", "js/ready.js", "style.css" },
                uploads.Where(l => l.Contains("--content-encoding \"gzip\"")).Select(Key).OrderBy(k => k, StringComparer.Ordinal));
            // cloudfront.txt must list the same keys in the same order as the upload lines in
            // sync.bat.
            Assert.Equal(SyncKeys(), File.ReadAllLines("cloudfront.txt"));
        }

        [Theory]
        [InlineData("0", "true", 7)]
        [InlineData("86400", "false", 5)]
        public void S3SettingsShapeTheUpload(string maxAge, string uploadNonCompressed, int uploads)
        {
            Deploy(MakeSite(), Path.Combine(temp, "out"), maxAge, uploadNonCompressed);

            var sync = File.ReadAllLines("sync.bat");
            Assert.Equal(uploads, SyncKeys().Length);
            Assert.Equal(maxAge != "0", sync.Any(l => l.Contains("--cache-control")));
            Assert.Equal(uploadNonCompressed == "true", SyncKeys().Contains("img/logo.png"));
            // The script ends by echoing the final count, such as (5/5) for five uploads.
            Assert.Equal($"@echo ({uploads}/{uploads})", sync.Last());
            Assert.Equal(SyncKeys(), File.ReadAllLines("cloudfront.txt"));
        }

        [Fact]
        public void SameSourceAndTargetWorksInTempAndCopiesBack()
        {
            // An empty exclude list keeps .git and .gitignore in play while source and target are
            // the same folder.
            File.WriteAllText("exclude.ini", "");
            string site = MakeSite();
            Deploy(site, site + Path.DirectorySeparatorChar);

            Assert.Equal("<a href=\"../index\">Home</a>", Gunzip(Path.Combine(site, "blog", "about")));
            Assert.Equal("body{}", Gunzip(Path.Combine(site, "style.css")));
            // The original index.html stays in place beside the new compressed outputs, and no
            // temp folder is left in the site.
            Assert.True(File.Exists(Path.Combine(site, "index.html")));
            Assert.False(Directory.Exists(Path.Combine(site, "temp")));
        }
    }
}
