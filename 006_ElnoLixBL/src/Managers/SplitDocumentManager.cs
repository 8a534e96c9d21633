/*
 * Splits a PDF into page-range documents and uploads each one to an S3 bucket folder, either every
 * N pages or wherever a keyword appears in a watch zone. Both public split methods build a list of
 * boundary pages in which each pair of neighbours marks one output, running from the start page to
 * the page before the next boundary. They return the number of outputs at once and leave the
 * splitting to a background task. That task works through the boundaries in chunks and skips
 * ranges already in the folder, so a rerun picks up where it stopped; Cancel takes effect between
 * chunks.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.PDF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers
{
    public class SplitDocumentManager
    {
        /// <summary>
        /// An inclusive, 1-based page range, built from boundaries or parsed back from an uploaded
        /// file name.
        /// </summary>
        private class PageInterval
        {
            public int Start { get; set; }
            public int End { get; set; }
        }

        /// <summary>
        /// The background task checks this only before each chunk, so a chunk already being
        /// processed still finishes.
        /// </summary>
        private bool Canceled = false;
        private readonly NLogLogger logger;
        private readonly TextSharpManipulator textSharpManipulator;
        private readonly S3StorageManager s3StorageManager;

        /// <summary>
        /// The same setting sets the page window for the keyword search and the number of
        /// boundaries in each chunk.
        /// </summary>
        private static readonly int SplitDocumentChunkSize =
            int.Parse(System.Configuration.ConfigurationManager.AppSettings["SplitDocumentChunkSize"]);
        private static readonly string AmazonSplitBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonSplitBucketName"];

        public SplitDocumentManager()
        {
            logger = new NLogLogger("split-document-manager");
            textSharpManipulator = new TextSharpManipulator();
            s3StorageManager = new S3StorageManager(null, null, null);
        }

        public int SplitPdfByPage(string filePath, int splitPageCount, string splitDirectory, bool isSplit, out string error)
        {
            error = string.Empty;
            try
            {
                var intervals = GenerateSplitByPageIntervals(filePath, splitPageCount, isSplit);

                // The work runs in the background, so this returns before any file is uploaded;
                // only failures while building the boundaries reach the catch below.
                Task.Run(() => ProcessIntoChunks(filePath, splitDirectory, intervals));

                // For 10 pages split by 4, the boundaries are 1,5,9,11, so 3 documents result:
                // 1-4, 5-8 and 9-10. If the page count could not be read, the list is empty and -1
                // is returned.
                return intervals.Count() - 1;

        }
            catch (Exception ex) 
        {
                // On failure, the message goes to the caller and the count is 0.
                error = ex.Message;
                return 0;
            }
        }

        public int SplitPdfByKeyword(string filePath, string splitKeyword, string splitDirectory, float watchZoneX, float watchZoneY, float watchZoneWidth, float watchZoneHeight, int pageCount, out string error)
        {
            error = string.Empty;

            try
            {
                var intervals = new List<int>();
                IEnumerable<int> splitByKeyordIntervals = new List<int>();
                var i = 0;
                var keywordSearchPageSize = SplitDocumentChunkSize;

                // Searches the file in windows of SplitDocumentChunkSize pages, starting at i *
                // SplitDocumentChunkSize. It stops once the next window would start past the last
                // page.
                do
                {                    
                    var splitedByKeywordIndexes = i * SplitDocumentChunkSize;
                    // Each call searches only the window that starts at page i *
                    // SplitDocumentChunkSize, and its hits are collected as boundary pages.
                    splitByKeyordIntervals = textSharpManipulator.GenerateSplitByKeywordIntervals(filePath, splitKeyword, watchZoneX, watchZoneY, watchZoneWidth, watchZoneHeight, splitedByKeywordIndexes, keywordSearchPageSize);


                    intervals.AddRange(splitByKeyordIntervals);
                    i++;

                } while (i * SplitDocumentChunkSize < pageCount);

                // Page 1 and pageCount+1 close the first and last ranges. Distinct and Sort drop a
                // repeat such as a hit on page 1; hits on pages 4 and 7 in 10 pages give 1,4,7,11,
                // which means 1-3, 4-6 and 7-10.
                intervals.Add(1);
                intervals.Add(pageCount + 1);

                intervals = intervals.Distinct().ToList();
                intervals.Sort();

                Task.Run(() => ProcessIntoChunks(filePath, splitDirectory, intervals));

                return intervals.Count() - 1;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 0;
            }
        }

        public void Cancel()
        {
            Canceled = true;
        }

        private void ProcessIntoChunks(string filePath, string splitDirectory, IEnumerable<int> intervals)
        {
            // For example, 25 boundaries with a chunk size of 10 give 3 chunks.
            var chunksCount = (intervals.Count() / SplitDocumentChunkSize) + 1;           

            for (var i = 0; i < chunksCount; i++)
            {
                if (Canceled)
                {
                    return;
                }

                // Taking one extra boundary makes neighbouring chunks share one, so the range that
                // crosses between chunks is still produced: with a size of 10, chunk 0 takes
                // indexes 0-10 and chunk 1 takes indexes 10-20.
                var chunkOfIntervals = intervals.Skip(i * SplitDocumentChunkSize).Take(SplitDocumentChunkSize + 1).ToList();
                SplitByIntervals(filePath, splitDirectory, chunkOfIntervals);
            }
        }

        private void SplitByIntervals(string filePath, string splitDirectory, List<int> pages)
        {
            pages.Sort();

            // Starts are every boundary but the last, and ends are every boundary but the first,
            // minus one. For example, 1,5,9,11 gives starts 1,5,9 and ends 4,8,10.
            var startPages = pages.ToList();
            startPages.RemoveAt(startPages.Count - 1);

            var endPages = pages.ToList();
            endPages.RemoveAt(0);

            pages.Sort();
            endPages = endPages.Select(p => p - 1).ToList();

            // Names already uploaded to the folder, leaving out the "/" folder entry.
            var documents = s3StorageManager.GetFilesInBucket(AmazonSplitBucketName, splitDirectory).Where(x => x != "/").ToList();
            // The uploaded range with the highest end page; a name that cannot be parsed counts as
            // 0-0.
            var lastItemProcessed = documents.Select(x => GetPageInterval(x)).OrderByDescending(x => x.End).FirstOrDefault();

            // Empty ranges are dropped, and so are ranges that do not start after the last
            // uploaded one. This lets a rerun after cancelling or a crash continue from where it
            // stopped.
            var splitIntervals = startPages.Zip(endPages, (s, e) => new PageInterval { Start = s, End = e })
                .Where(x => x.Start <= x.End)
                .Where(x => lastItemProcessed == null || x.Start > lastItemProcessed.Start)
                .OrderBy(x => x.Start).ToArray();

            var itemsCount = splitIntervals.Count();

            // Start/end pairs in the form SplitFileToStreams takes; the streams it returns are
            // read by the same index i.
            int[][] indexesToSplit = new int[itemsCount][];

            for (int i = 0; i < itemsCount; i++)
            {
                indexesToSplit[i] = new int[2];
                indexesToSplit[i][0] = splitIntervals[i].Start;
                indexesToSplit[i][1] = splitIntervals[i].End;
            }

            var bucketToTransfer = $"{AmazonSplitBucketName}/{splitDirectory}";

            MemoryStream[] pdfFiles = textSharpManipulator.SplitFileToStreams(filePath, indexesToSplit);
            var fileName = Path.GetFileNameWithoutExtension(filePath);

            for (int i = 0; i < itemsCount; i++)
            {
                int startPage = indexesToSplit[i][0];
                int endPage = indexesToSplit[i][1];

                // The pages are padded to eight digits, giving a name like
                // "doc_00000005_00000008.pdf", which GetPageInterval reads back from the last two
                // underscore-separated parts.
                string savedName = string.Format("{0}_{1:00000000}_{2:00000000}{3}", fileName, startPage, endPage, ".pdf");

                // A range already uploaded under this exact name is not sent again.
                if (documents.Any(x => x == savedName))
                {
                    continue;
                }

                //save directly to amazon
                s3StorageManager.TransferStream(pdfFiles[i], bucketToTransfer, savedName);
            }
        }

        private PageInterval GetPageInterval(string documentName)
        {
            try
            {
                // The last two parts are used, so underscores in the base name do not matter. For
                // "my_doc_00000005_00000008.pdf", leading zeros and ".pdf" are stripped, giving 5
                // and 8.
                var documentNameSplited = documentName.Split('_');
                var startPage = documentNameSplited[documentNameSplited.Count() - 2].TrimStart('0');
                var endPage = documentNameSplited[documentNameSplited.Count() - 1].TrimStart('0');
                endPage = endPage.Substring(0, endPage.LastIndexOf(".pdf"));

                var startInt = int.Parse(startPage);
                var endInt = int.Parse(endPage);

                return new PageInterval() { Start = startInt, End = endInt };
            }
            catch(Exception ex)
            {
                logger.LogError("Error while filtering items that are already processed", ex);
                // An unparseable name becomes the range 0-0 instead of stopping the resume check.
                return new PageInterval();
            }
        }

        private IEnumerable<int> GenerateSplitByPageIntervals(string filePath, int splitPageCount, bool isSplit)
        {
            var pageCount = textSharpManipulator.GetPageCount(filePath, out string error);

            if (!string.IsNullOrWhiteSpace(error))
            {
                logger.LogError("Error getting page count. File path: " + filePath + ". Page count error: " + error);
            }

            // A page count of -1 means it could not be read, and an empty boundary list is
            // returned.
            if (pageCount == -1)
            {
                return new List<int>();
            }

            if (isSplit)
            {
                var intervals = GetSplitByPageIndexes(pageCount, splitPageCount).ToList();
                intervals.Add(1);
                intervals.Add(pageCount + 1);

                return intervals.Distinct();
            }
            else
            {
                // Without splitting, the whole document is one range.
                return new List<int>() { 1, pageCount + 1 };
            }
        }

        /// <summary>
        /// Yields 1, 1+step, 1+2*step and so on while the value is at most numberOfPages; step
        /// needs to be at least 1 for the loop to end.
        /// </summary>
        private IEnumerable<int> GetSplitByPageIndexes(int numberOfPages, int step)
        {
            for (int i = 1; i <= numberOfPages; i += step)
                yield return i;

        }
    }
}
