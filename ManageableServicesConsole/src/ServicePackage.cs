/*
 * Defines the data that goes into service packages and static helpers that write and read those
 * packages with System.IO.Packaging and Ionic.Zip. A ServicePackage is a named list of text items
 * that AddServiceToPackage turns into XML parts. AddBinPackage copies assembly files in as binary
 * parts, and AddItemPackage adds a single text part. Some Package-based helpers take an open
 * package that the caller disposes, while others open a package by path and close it themselves.
 * The extract and list helpers rewind the given stream and read it as an archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;


namespace ManageableServicesConsole
{
    /// <summary>
    /// Describes one assembly file; AddBinPackage reads only Location, copying the file from it and
    /// keeping its file name.
    /// </summary>
    public class AssemblyItem
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Version { get; set; }
        public string Location { get; set; }
        public long Size { get; set; }
        public DateTime UpdatedDT { get; set; }
    }

    public class PackageItem
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// The list holds the items; Path prefixes every part name, and Name is used for any item that
    /// has no name of its own.
    /// </summary>
    public class ServicePackage:List<PackageItem>
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    class PackageHelp
    {
        private const string PackageRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/document";

        public static void AddServiceToPackage(Package package, ServicePackage service)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            if (service == null)
                throw new ArgumentNullException("service");

            foreach (PackageItem item in service)
            {
                // Path is joined as given, with no separator added: Path "/svc/", Name "Orders"
                // and an unnamed item with Extension "xml" give "/svc/Orders.xml".
                string fileName = string.Format("{0}{1}.{2}", service.Path, (string.IsNullOrEmpty(item.Name)) ? service.Name : item.Name, item.Extension);
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(fileName, UriKind.Relative));
                // Every part gets the text/xml type whatever its extension, and creating a part
                // whose URI already exists in the package throws.
                PackagePart contentPart = package.CreatePart(partUri, "text/xml", CompressionOption.Maximum);
                // An empty Body still leaves an empty part in the package, unlike AddItemPackage,
                // which then creates nothing.
                if (!string.IsNullOrEmpty(item.Body))
                {
                    using (StreamWriter sw = new StreamWriter(contentPart.GetStream()))
                    {
                        sw.Write(item.Body);
                        sw.Flush();
                    }
                }
            }
        } 

        /// <summary>
        /// A null stream gives a new in-memory package; the caller owns the returned package and
        /// must dispose it so its contents are saved.
        /// </summary>
        public static Package OpenOrCreatePackage(Stream stream)
        {
            if (stream == null)
                stream = new MemoryStream();
                
            return Package.Open(stream, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        public static void AddServiceToPackage(string packagePath, ServicePackage service)
        {
            // Disposing the package at the end of the using block writes the new parts to the
            // file.
            using (Package package = Package.Open(packagePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                AddServiceToPackage(package, service);
            }
        }

        public static void DeletePart(string packagePath, Uri part)
        {
            // OpenOrCreate turns a missing file into a new package; Flush writes the removal
            // before the package closes.
            using (Package package = Package.Open(packagePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                package.DeletePart(part);
                package.Flush();
            }
        }

        public static void AddBinPackage(Package package, string applicationName, List<AssemblyItem> bin)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            if (bin == null)
                throw new ArgumentNullException("bin");

            foreach (AssemblyItem item in bin)
            {
                // Only the assembly's file name is kept and placed under the application's Bin
                // folder: Location C:\build\Orders.dll with application Shop gives
                // \Shop\Bin\Orders.dll.
                string fileName = string.Format(@"\{0}\Bin\{1}", applicationName, Path.GetFileName(item.Location));
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(fileName, UriKind.Relative));
                // Unlike the text parts, no compression option is passed here, so the library's
                // default applies.
                PackagePart partContent = package.CreatePart(partUri, "application/zip");
                using (FileStream fs = new FileStream(item.Location, FileMode.Open, FileAccess.Read)) 
                {
                    using (Stream partStream = partContent.GetStream())
                        CopyStream(fs, partStream);
                    fs.Flush();
                };
                
            }
        }

        public static void AddItemPackage(Package package, string contentType, string filepath, string body)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            // With a null or empty body, no part is created at all.
            if (!string.IsNullOrEmpty(body))
            {
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(filepath, UriKind.Relative));
                PackagePart contentPart = package.CreatePart(partUri, contentType, CompressionOption.Maximum);
                using (StreamWriter sw = new StreamWriter(contentPart.GetStream()))
                {
                    sw.Write(body);
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Rewinds the stream, so it must be seekable. Each part is written to the destination
        /// joined with its URI string, creating folders as needed and overwriting existing files.
        /// </summary>
        public static void UnPackage(Stream source, string destinationFolderPath)
        {
            source.Position = 0;
            using(Package package = Package.Open(source, FileMode.Open, FileAccess.ReadWrite))
            {
                foreach(ZipPackagePart part in package.GetParts())
                {
                    string path = destinationFolderPath + part.Uri.OriginalString;
                    string dPath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dPath)) Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream fs = File.Create(path))
                    {
                        using (Stream partStream = part.GetStream())
                            CopyStream(partStream, fs);
                        fs.Flush();
                    }
                }
            }
        }

        public static void UnZipPackage(Stream stream, string destinationFolderPath)
        {
            stream.Position = 0; 
            // Appending a character and then taking the directory fixes the base folder. C:\out\
            // gives C:\out, while C:\out without a trailing separator gives C:\, which matches how
            // entry paths are joined by concatenation below.
            string baseFolder = Path.GetDirectoryName(Path.GetFullPath(destinationFolderPath + "_"));
            // The trailing separator keeps a sibling such as C:\outside from passing as inside
            // C:\out.
            string basePrefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (Ionic.Zip.ZipEntry ent in Ionic.Zip.ZipFile.Read(stream))
            {
                string path = destinationFolderPath + ent.FileName;
                // An entry that resolves outside the base, for example through .. segments, stops
                // extraction with an exception; entries already written stay on disk.
                if (!Path.GetFullPath(path).StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException(string.Format("Entry '{0}' is outside the destination folder.", ent.FileName));
                string dPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dPath)) Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Directory entries only get their folder created; file entries are written
                // through a file stream with a 65535-byte buffer.
                if (!ent.IsDirectory)
                {
                    using (FileStream fs = File.Create(path, 0xffff))
                    {
                        ent.Extract(fs);
                        fs.Flush();
                    }
                }
            }
        }


        /// <summary>
        /// Rewinds the stream, then returns the entry names in archive order, directory entries
        /// included.
        /// </summary>
        public static List<string> ListPackage(Stream stream)
        {
            stream.Position = 0;
            List<string> result = new List<string>();
            foreach (Ionic.Zip.ZipEntry ent in Ionic.Zip.ZipFile.Read(stream)) result.Add(ent.FileName);
            return result;
        }

        /// <summary>
        /// Copies in chunks of up to 65535 bytes until Read returns zero, leaving both streams open
        /// for their owners to close.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            byte[] buf = new byte[0xffff];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, 0xffff)) > 0)
                target.Write(buf, 0, bytesRead);
        } 

    }
}
