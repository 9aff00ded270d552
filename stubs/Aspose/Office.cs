// Part of the Aspose stand-in: temporary files, outside programs (LibreOffice headless and
// poppler's tools) and the checks on a file's own bytes that the four products share.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Aspose
{
    internal static class Office
    {
        internal static string TempPath(string strExt)
        {
            string strDir = Path.Combine(Path.GetTempPath(), "aspose_stub");
            Directory.CreateDirectory(strDir);
            return Path.Combine(strDir, Guid.NewGuid().ToString("N") + strExt);
        }

        internal static string Run(string strFile, string strArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(strFile, strArgs);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string strOut = process.StandardOutput.ReadToEnd();
                string strErr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception(strFile + " failed: " + strErr);
                }
                return strOut;
            }
        }

        /// <summary>
        /// Converts strSource with LibreOffice into strTarget; strType is the --convert-to
        /// argument, strInFilter the import filter or null.
        /// </summary>
        internal static void Convert(string strSource, string strType, string strInFilter, string strTarget)
        {
            string strOutDir = TempPath("");
            Directory.CreateDirectory(strOutDir);
            string strProfile = "file://" + Path.Combine(Path.GetTempPath(), "aspose_stub_lo" + Process.GetCurrentProcess().Id);
            string strArgs = string.Format("--headless --norestore -env:UserInstallation={0} {1}--convert-to \"{2}\" --outdir \"{3}\" \"{4}\"",
                strProfile, strInFilter == null ? "" : "--infilter=" + strInFilter + " ", strType, strOutDir, strSource);
            Run("soffice", strArgs);
            string strOut = Directory.GetFiles(strOutDir).FirstOrDefault();
            if (strOut == null)
            {
                throw new Exception("LibreOffice could not convert " + strSource);
            }
            File.Copy(strOut, strTarget, true);
            Directory.Delete(strOutDir, true);
        }

        /// <summary>
        /// Converts a file into a temporary one of the extension strExt and returns its path.
        /// </summary>
        internal static string ConvertToTemp(string strSource, string strExt)
        {
            string strTarget = TempPath("." + strExt);
            Convert(strSource, strExt, null, strTarget);
            return strTarget;
        }

        internal static byte[] ReadPart(DocumentFormat.OpenXml.Packaging.OpenXmlPart part)
        {
            using (Stream stream = part.GetStream())
            {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static byte[] EncodeJpeg(Image img, long nQuality)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, nQuality);
            MemoryStream ms = new MemoryStream();
            img.Save(ms, codec, parameters);
            return ms.ToArray();
        }

        /// <summary>
        /// An encrypted Office file is an OLE compound file: OOXML keeps an EncryptionInfo
        /// stream; Word 97 sets fEncrypted in its FIB; Excel 97 has a FILEPASS record after its
        /// BOF; PowerPoint 97 keeps an EncryptedSummary stream.
        /// </summary>
        internal static bool IsEncrypted(string strPath)
        {
            byte[] head = new byte[8];
            using (FileStream fs = File.OpenRead(strPath))
            {
                fs.Read(head, 0, head.Length);
            }
            if (!head.SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }))
            {
                return false;
            }

            using (FileStream fs = File.OpenRead(strPath))
            {
                NPOI.POIFS.FileSystem.POIFSFileSystem poifs = new NPOI.POIFS.FileSystem.POIFSFileSystem(fs);
                NPOI.POIFS.FileSystem.DirectoryNode root = poifs.Root;
                if (root.HasEntry("EncryptionInfo") || root.HasEntry("EncryptedSummary"))
                {
                    return true;
                }
                if (root.HasEntry("WordDocument"))
                {
                    byte[] fib = ReadStream(root, "WordDocument", 12);
                    return (fib[11] & 0x01) != 0;
                }
                if (root.HasEntry("Workbook"))
                {
                    byte[] wb = ReadStream(root, "Workbook", 4096);
                    int nPos = 0;
                    // Records: a 2-byte type and a 2-byte length, then the data.
                    while (nPos + 4 <= wb.Length)
                    {
                        int nType = BitConverter.ToUInt16(wb, nPos);
                        int nLen = BitConverter.ToUInt16(wb, nPos + 2);
                        if (nType == 0x002F)
                            return true;
                        if (nType == 0x0042 || nType == 0x0031)
                            break;
                        nPos += 4 + nLen;
                    }
                }
            }
            return false;
        }

        private static byte[] ReadStream(NPOI.POIFS.FileSystem.DirectoryNode root, string strName, int nMax)
        {
            using (NPOI.POIFS.FileSystem.DocumentInputStream stream = root.CreateDocumentInputStream(strName))
            {
                byte[] data = new byte[Math.Min(nMax, stream.Available())];
                stream.Read(data, 0, data.Length);
                return data;
            }
        }
    }
}
