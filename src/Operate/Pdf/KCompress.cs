/*
 * Compresses a PDF by splitting it into single-page files in a temporary folder. Each page's
 * images and resources are compressed at a quality and resolution chosen by compress_type. The
 * pages are then merged back in order, and the resource optimizations run again on the merged
 * document before it is saved to the target path. Progress is reported only at 20 and 100. Any
 * exception is logged and returns false with the full exception text, and the temporary folder is
 * deleted with every intermediate file whether or not the work succeeded.
 */
using Aspose.Pdf;
using Aspose.Pdf.Optimization;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.App;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol.Operate;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Pdfcore.Src.Operate.Pdf
{
    class KCompress : KOperateWorkBase
    {
        public KCompress(IDispatcher dispatcher) : base(dispatcher)
        {
        }
        protected override bool ProcessImpl(int nTaskId, JObject json, out string strError)
        {
            strError = "";

            KCompressInput param = KCompressInput.Parse(json);
            if (param == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            UpdateProgress(20, "");
            CheckAbort();

            var filePathList = new List<string>();
            // The folder is named from the source file name plus a timestamp, under the TEMP
            // environment folder. It is created outside the try, so a failure here is not caught
            // by this method.
            var tempFolder = GetTempFolder(param.source_path);
            Directory.CreateDirectory(tempFolder);
            try
            {
                using (var doc = new Document(param.source_path, param.password))
                {
                    for (int i = 1; i <= doc.Pages.Count; ++i)
                    {
                        // Pages are 1-based. Naming files 1.pdf, 2.pdf and so on, and adding them
                        // to the list in loop order, lets MergeToOne rebuild the original page
                        // order.
                        var destPath = $"{tempFolder}/{i}.pdf";
                        CompressOnePage(doc.Pages[i], param.compress_type, destPath);
                        filePathList.Add(destPath);

                        // Forces a full collection and waits for finalizers after every page, so
                        // objects from the finished page's document are reclaimed before the next
                        // page is processed.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    MergeToOne(tempFolder, filePathList, param.target_path);
                    UpdateProgress(100, "");
                }
            }
            catch (Exception e)
            {
                strError = e.ToString();
                KLog.WriteLog("Compress pdf failed, source path:" + param.source_path + "  err:" +e.StackTrace);
                return false;
            }
            finally
            {
                Directory.Delete(tempFolder,true);
            }

            return true;
        }

        /// <summary>
        /// Appends the pages of each single-page file in list order, then runs one optimization
        /// option per pass on the merged document. Each pass saves to a temp-folder file named
        /// after its option, and only the final UnembedFonts pass writes to targetPath. All passes
        /// act on the same in-memory document, so each pass starts from the state the previous one
        /// left.
        /// </summary>
        protected void MergeToOne(string tempfolder, List<string> filePathList,string targetPath)
        {
            Document doc = new Document();
            foreach (var filePath in filePathList)
            {
                var src = new Document(filePath);
                doc.Pages.Add(src.Pages);
                src.Dispose();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            var tempPath = tempfolder + "/RemoveUnusedObjects.pdf";
            var optimizationOptions = new OptimizationOptions();
            optimizationOptions.RemoveUnusedObjects = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);


            tempPath = tempfolder + "/RemoveUnusedStreams.pdf";
            optimizationOptions = new OptimizationOptions();
            optimizationOptions.RemoveUnusedStreams = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);

            tempPath = tempfolder + "/LinkDuplcateStreams.pdf";
            optimizationOptions = new OptimizationOptions();
            optimizationOptions.LinkDuplcateStreams = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);

            tempPath = tempfolder + "/AllowReusePageContent.pdf";
            optimizationOptions = new OptimizationOptions();
            optimizationOptions.AllowReusePageContent = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);

            tempPath = tempfolder + "/SubsetFonts.pdf";
            optimizationOptions = new OptimizationOptions();
            optimizationOptions.SubsetFonts = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);

            tempPath = tempfolder + "/RemovePrivateInfo.pdf";
            optimizationOptions = new OptimizationOptions();
            optimizationOptions.RemovePrivateInfo = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(tempPath);

            optimizationOptions = new OptimizationOptions();
            optimizationOptions.UnembedFonts = true;
            doc.OptimizeResources(optimizationOptions);
            doc.Save(targetPath);
        }

        protected string GetTempFolder(string sourcePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(sourcePath);
            var tempFolder = Environment.GetEnvironmentVariable("TEMP");
            return $"{tempFolder}/{fileName}{KUtils.GetTimeStamp()}";
        }

        /// <summary>
        /// Copies the page into a fresh document, saves it, and reopens it from disk, so the
        /// optimization runs on a standalone file holding just that page. All resource options and
        /// image compression are applied in one pass, and the result overwrites the same file.
        /// </summary>
        protected void CompressOnePage(Page page, int compressType,string filePath)
        {
            var doc = new Document();
            doc.Pages.Add(page);
            doc.Save(filePath);
            doc.Dispose();

            doc = new Document(filePath);
                var optimizationOptions = new OptimizationOptions();
                optimizationOptions.RemoveUnusedObjects = true;
                optimizationOptions.RemoveUnusedStreams = true;
                optimizationOptions.LinkDuplcateStreams = true;
                optimizationOptions.AllowReusePageContent = true;
                optimizationOptions.SubsetFonts = true;
                optimizationOptions.RemovePrivateInfo = true;
                optimizationOptions.UnembedFonts = true;
                optimizationOptions.ImageCompressionOptions.CompressImages = true;
                optimizationOptions.ImageCompressionOptions.ImageQuality = GetImageQualityByType(compressType);
                // Encoding Unchanged keeps each image's existing encoding while quality and
                // resizing still apply. With ResizeImages on, MaxResolution from
                // GetImageSizeByType caps the image resolution.
                optimizationOptions.ImageCompressionOptions.Encoding = ImageEncoding.Unchanged;
                optimizationOptions.ImageCompressionOptions.Version = ImageCompressionVersion.Mixed;
                optimizationOptions.ImageCompressionOptions.ResizeImages = true;
                optimizationOptions.ImageCompressionOptions.MaxResolution = GetImageSizeByType(compressType);
                doc.OptimizeResources(optimizationOptions);
                doc.Save(filePath);
                doc.Dispose();
        }
        /// <summary>
        /// compress_type 1, 2 and 3 map to image quality 75, 50 and 25; any other value gives 100.
        /// </summary>
        protected int GetImageQualityByType(int compressType)
        {
            switch (compressType)
            {
                case 1:
                    return 75;
                case 2:
                    return 50;
                case 3:
                    return 25;
            }
            return 100;
        }
        /// <summary>
        /// compress_type 1 and any unknown value give a maximum resolution of 100, while 2 and 3
        /// both give 75.
        /// </summary>
        protected int GetImageSizeByType(int compressType)
        {
            switch (compressType)
            {
                case 1:
                    return 100;
                case 2:
                    return 75;
                case 3:
                    return 75;
            }
            return 100;
        }
    }
}
