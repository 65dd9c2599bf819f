using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Obtanix.Firmware;

namespace Obtanix.Xcp
{
    /// <summary>
    /// A WApp file: a device application for XCP devices, as a zip package. Its entry WApp.xml
    /// names the platform the application runs on, optionally the identifier of its SID, the
    /// softboot (the programming kernel) and the application's blocks, each an entry of the
    /// package holding the bytes to load at its address (decimal):
    /// &lt;WApp PlatformId="..." SidId="..."&gt;&lt;SoftBoot Address="..." File="..."/&gt;&lt;Block Address="..." File="..."/&gt;...&lt;/WApp&gt;
    /// </summary>
    public class WAppDocument
    {
        private const string ManifestName = "WApp.xml";

        private WAppDocument(IFirmware firmware)
        {
            Firmware = firmware;
        }

        public IFirmware Firmware { get; private set; }

        /// <summary>
        /// Throws FormatException when the file is not a WApp package.
        /// </summary>
        public static WAppDocument Open(string path)
        {
            try
            {
                using (ZipArchive package = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                {
                    XmlDocument manifest = new XmlDocument();
                    using (Stream manifestStream = OpenEntry(package, ManifestName))
                    {
                        manifest.Load(manifestStream);
                    }

                    XmlElement root = manifest.DocumentElement;
                    XmlElement softBoot = root["SoftBoot"];
                    if (root.Name != "WApp" || softBoot == null)
                        throw new FormatException(path + " is not a WApp file: its manifest names no softboot.");

                    List<WAppFirmware.Image> blocks = new List<WAppFirmware.Image>();
                    foreach (XmlElement block in root.GetElementsByTagName("Block"))
                    {
                        blocks.Add(ReadImage(package, block));
                    }
                    if (blocks.Count == 0)
                        throw new FormatException(path + " is not a WApp file: its manifest names no block.");

                    return new WAppDocument(new WAppFirmware(root.GetAttribute("PlatformId"), root.GetAttribute("SidId"), ReadImage(package, softBoot), blocks));
                }
            }
            catch (InvalidDataException exception)
            {
                throw new FormatException(path + " is not a WApp file.", exception);
            }
            catch (XmlException exception)
            {
                throw new FormatException(path + " is not a WApp file.", exception);
            }
        }

        private static WAppFirmware.Image ReadImage(ZipArchive package, XmlElement element)
        {
            using (Stream entry = OpenEntry(package, element.GetAttribute("File")))
            using (MemoryStream data = new MemoryStream())
            {
                entry.CopyTo(data);
                return new WAppFirmware.Image(XmlConvert.ToUInt32(element.GetAttribute("Address")), data.ToArray());
            }
        }

        private static Stream OpenEntry(ZipArchive package, string name)
        {
            ZipArchiveEntry entry = package.GetEntry(name);
            if (entry == null)
                throw new FormatException("The WApp file has no " + name + ".");
            return entry.Open();
        }
    }
}
