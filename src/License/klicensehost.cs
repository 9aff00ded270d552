/*
 * Loads a license file from the assembly's directory and applies it to the Aspose Words, Pdf,
 * Cells and Slides libraries. Initialize reads the file, XORs every byte with a constant and keeps
 * the result in a read-only memory stream. Any exception there is logged and reported as false.
 * Each Active method applies that shared stream to one library at most once, guarded by its own
 * flag, and rewinds the stream first. Initialize must succeed before any Active call, because
 * m_stmLicense is null until then.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Pdfcore.Src.License
{
    class KLicenseHost
    {
        /// <summary>
        /// Read-only stream of the decoded bytes, shared by every Active method.
        /// </summary>
        protected Stream m_stmLicense = null;
        protected bool m_bActiveWord = false;
        protected bool m_bActivePdf = false;
        protected bool m_bActiveExcel = false;
        protected bool m_bActivePpt = false;
        protected bool m_bActiveCAD = false;
        protected bool m_bActiveSlides = false;


        public KLicenseHost()
        {
        }

        /// <summary>
        /// A missing file gives false without an exception; read errors are caught, logged and also
        /// give false.
        /// </summary>
        public bool Initialize()
        {
            bool bok = false;
            try
            {
                bok = ReadLicense();
            }
            catch (System.Exception e)
            {
                bok = false;
                Pdfcore.Src.Log.KLog.WriteLog("ReadLicense fail, error:" + e.Message);
            }

            return bok;
        }

        public void ActiveAll()
        {
            ActiveWord();
            ActivePdf();
            ActiveExcel();
            ActiveSlides();
        }

        public void ActiveWord()
        {
            if (m_bActiveWord)
                return;
            // The flag is set before SetLicense, so if that call throws, later calls return early
            // without trying again.
            m_bActiveWord = true;
            Aspose.Words.License license = new Aspose.Words.License();
            // Rewound because an earlier SetLicense call on another library may have left the
            // shared stream at its end.
            m_stmLicense.Seek(0, SeekOrigin.Begin);
            license.SetLicense(m_stmLicense);
        }

        public void ActivePdf()
        {
            if (m_bActivePdf)
                return;
            m_bActivePdf = true;
            Aspose.Pdf.License license = new Aspose.Pdf.License();
            m_stmLicense.Seek(0, SeekOrigin.Begin);
            license.SetLicense(m_stmLicense);
        }

        public void ActiveExcel()
        {
            if (m_bActiveExcel)
                return;
            m_bActiveExcel = true;
            Aspose.Cells.License license = new Aspose.Cells.License();
            m_stmLicense.Seek(0, SeekOrigin.Begin);
            license.SetLicense(m_stmLicense);
        }

        public void ActiveSlides()
        {
            if (m_bActiveSlides)
                return;
            m_bActiveSlides = true;
            Aspose.Slides.License license = new Aspose.Slides.License();
            m_stmLicense.Seek(0, SeekOrigin.Begin);
            license.SetLicense(m_stmLicense);
        }


        protected bool ReadLicense()
        {
            string strLicensePath = CalcLicensePath();
            if (!File.Exists(strLicensePath))
            {
                return false;
            }
            DecodeLicense(strLicensePath);
            return true;
        }

        protected string CalcLicensePath()
        {
            string self_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string maindir = System.IO.Path.GetDirectoryName(self_path);
            string license_path = System.IO.Path.Combine(maindir, "AppCer.config");
            return license_path;
        }

        protected void DecodeLicense(string strLicensePath)
        {
            byte[] licenseBuffer = System.IO.File.ReadAllBytes(strLicensePath);
            for (int i = 0; i < licenseBuffer.Length; i++)
            {
                // Each byte is XORed with the same constant, so applying the loop twice restores
                // the file's bytes.
                licenseBuffer[i] = (byte)(licenseBuffer[i] ^ 0x4E);
            }
            m_stmLicense = new MemoryStream(licenseBuffer, false);
            return;
        }
    }
}
