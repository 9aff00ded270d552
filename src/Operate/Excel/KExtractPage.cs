/*
 * Copies the requested worksheets of a workbook, chosen by 1-based number, into a new workbook and
 * saves it to the target path. Each sheet copy is tried on its own, so a bad number records its
 * error and the loop moves on. The workbook is saved if at least one sheet copied, and progress
 * advances once per requested sheet.
 */
using System;
using System.Linq;
using Aspose.Cells;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol.Operate;

namespace Pdfcore.Src.Operate.Excel
{
    internal class KExtractPage : KOperateWorkBase
    {
        public KExtractPage(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";
            bool bok = false;

            KPdfExtractPageInput extract_input = KPdfExtractPageInput.Parse(json);
            if (extract_input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(0);
            CheckAbort();

            // Outside any try, so a failure to load the source workbook throws to the caller.
            Workbook wb = new Workbook(extract_input.source_path);
            // The default sheet of a new workbook is cleared so that the output holds only the
            // requested sheets.
            Workbook extract_wb = new Workbook();
            extract_wb.Worksheets.Clear();

            for (int i = 0; i < extract_input.pages.Count; i++)
            {
                try
                {
                    // Page numbers are 1-based, so page 1 is index 0; a number outside the
                    // workbook throws and is caught below.
                    Worksheet page = wb.Worksheets[extract_input.pages[i] - 1];
                    // Appended after the sheets already copied, so a failed request leaves no gap.
                    int nIndex = extract_wb.Worksheets.Count;
                    extract_wb.Worksheets.Insert(nIndex, page.Type);
                    extract_wb.Worksheets[nIndex].Copy(page);
                    extract_wb.Worksheets[nIndex].Name = page.Name;
                    bok = true;
                }
                catch (System.Exception ex)
                {
                    // Only the last failure's message is kept, and it can be set even when the
                    // method returns true.
                    strError = ex.Message;
                }

                UpdateProgress((i + 1) * 100 / extract_input.pages.Count);
                CheckAbort();
            }

            // With an empty page list or no successful copy, nothing is saved and false is
            // returned.
            if (bok)
            {
                extract_wb.Save(extract_input.target_path);
                UpdateProgress(100);
            }

            return bok;
        }
    }
}
