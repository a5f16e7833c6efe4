// Stand-in: the online package index server, which can't be had. A small HTTP server on
// 127.0.0.1 that serves, from one folder, the XML index that PelbeRex.Core.PackageManager
// reads (GetRemotePackageTypes / LoadOnlinePackage) and the .ssimpkg files it lists.
//
// usage: PackageIndexServer.exe <port> [folder]
//   GET /index.xml        <packages><package name version [displayName] [description] location/>...</packages>
//   GET /<file>.ssimpkg   the package file, for PackageManager.InstallFromWeb
//   GET /<file>.ssim      a template library, for the Studio's new library from an online template
// The index is built anew on each request from the package.xml inside each .ssimpkg (a zip).
// A library file <package name>.<template name>.ssim in the folder is listed as an onlineLibrary
// of that package (its picture: <package name>.<template name>.png, when there is one).

using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PackageIndexServer
{
    static class Program
    {
        private const string IndexPath = "/index.xml";

        private static int Main(string[] args)
        {
            int port;

            if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: PackageIndexServer.exe <port> [folder]");
                return -1;
            }

            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : ".");

            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("The folder was not found: {0}", folder);
                return -1;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();

            Console.WriteLine("Package index: http://127.0.0.1:{0}{1}  (folder: {2})", port, IndexPath, folder);

            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context, folder));
            }

            return 0;
        }

        private static void Serve(HttpListenerContext context, string folder)
        {
            HttpListenerResponse response = context.Response;

            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);

                if (context.Request.HttpMethod != "GET" && context.Request.HttpMethod != "HEAD")
                {
                    response.StatusCode = 405;
                }
                else if (path == IndexPath)
                {
                    string baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
                    byte[] body = new UTF8Encoding(false).GetBytes(CreateIndex(folder, baseUrl));

                    response.ContentType = "text/xml; charset=utf-8";
                    Write(response, context.Request.HttpMethod, body);
                }
                else
                {
                    // Only a plain file name ending in .ssimpkg, .ssim or .png is served, and only from the folder.
                    string fileName = path.TrimStart('/');
                    string fullName = Path.Combine(folder, fileName);

                    if (fileName.Length > 0
                     && fileName == Path.GetFileName(fileName)
                     && (fileName.EndsWith(".ssimpkg", StringComparison.OrdinalIgnoreCase)
                      || fileName.EndsWith(".ssim", StringComparison.OrdinalIgnoreCase)
                      || fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                     && File.Exists(fullName))
                    {
                        response.ContentType = "application/octet-stream";
                        Write(response, context.Request.HttpMethod, File.ReadAllBytes(fullName));
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }

                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, response.StatusCode);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static void Write(HttpListenerResponse response, string method, byte[] body)
        {
            response.ContentLength64 = body.Length;

            if (method == "GET")
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// One package element per readable .ssimpkg file, in file name order. An empty
        /// displayName or description is left out, since the reader refuses empty attributes.
        /// </summary>
        private static string CreateIndex(string folder, string baseUrl)
        {
            XElement packages = new XElement("packages");
            string[] files = Directory.GetFiles(folder, "*.ssimpkg");

            Array.Sort(files, StringComparer.Ordinal);

            foreach (string file in files)
            {
                XElement metaData;

                try
                {
                    metaData = ReadPackageElement(file);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Skipped {0}: {1}", Path.GetFileName(file), e.Message);
                    continue;
                }

                if (metaData == null || string.IsNullOrWhiteSpace((string)metaData.Attribute("name")) || string.IsNullOrWhiteSpace((string)metaData.Attribute("version")))
                {
                    Console.Error.WriteLine("Skipped {0}: no package name or version in package.xml", Path.GetFileName(file));
                    continue;
                }

                XElement package = new XElement("package",
                    new XAttribute("name", ((string)metaData.Attribute("name")).Trim()),
                    new XAttribute("version", ((string)metaData.Attribute("version")).Trim()));

                foreach (string attributeName in new string[] { "displayName", "description" })
                {
                    string value = (string)metaData.Attribute(attributeName);

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        package.Add(new XAttribute(attributeName, value.Trim()));
                    }
                }

                package.Add(new XAttribute("location", baseUrl + Uri.EscapeDataString(Path.GetFileName(file))));
                AddOnlineLibraries(package, folder, baseUrl);
                packages.Add(package);
            }

            return new XDocument(packages).ToString();
        }

        /// <summary>
        /// One onlineLibrary element for each template library of the package in the folder.
        /// </summary>
        private static void AddOnlineLibraries(XElement package, string folder, string baseUrl)
        {
            string prefix = (string)package.Attribute("name") + ".";
            string[] files = Directory.GetFiles(folder, prefix + "*.ssim");

            Array.Sort(files, StringComparer.Ordinal);

            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string name = Path.GetFileNameWithoutExtension(fileName).Substring(prefix.Length);

                package.Add(new XElement("onlineLibrary",
                    new XAttribute("name", name),
                    new XAttribute("displayName", name),
                    new XAttribute("description", "Template library " + name + " of " + (string)package.Attribute("name")),
                    new XAttribute("libraryLocation", baseUrl + Uri.EscapeDataString(fileName)),
                    new XAttribute("imageLocation", baseUrl + Uri.EscapeDataString(Path.ChangeExtension(fileName, ".png")))));
            }
        }

        /// <summary>
        /// The package element of the first entry named package.xml, as the package manager
        /// finds it.
        /// </summary>
        private static XElement ReadPackageElement(string packageFileName)
        {
            using (ZipArchive archive = ZipFile.OpenRead(packageFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name == "package.xml")
                    {
                        using (Stream stream = entry.Open())
                        {
                            return XDocument.Load(stream).Element("package");
                        }
                    }
                }
            }

            return null;
        }
    }
}
