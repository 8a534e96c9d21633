/*
 * Records a failed or pending post item on a SuccessResponse by incrementing the matching counter
 * and adding a readable message. When the submission is treated as split, both methods read a page
 * range from the last two underscore-separated parts of the file name, such as name_3_5. AddError
 * also adds a FileError with the original file name and, if the range parses, its start and end
 * pages.
 */
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using System;
using System.IO;

namespace ElnoLix.BL.Extensions
{
    public static class SuccessResponseExtensions
    {
        /// <summary>
        /// Any submission type other than Regular whose name has at least two parts is treated as
        /// split. For example, report_7_7 gives "Page 7: error" and report_2_4 gives "2 to 4:
        /// error".
        /// </summary>
        public static void AddError(this SuccessResponse res, PostItemProcessInfo info, string file, string error)
        {
            res.Errors++;
            var chunks = Path.GetFileNameWithoutExtension(file).Split('_');
            if (info.DocumentSubmission.TypeId != (int)ElnoLix.Utilities.Enums.PostTypes.Regular && chunks.Length > 1)
            {
                try
                {
                    var start = chunks[chunks.Length - 2];
                    var end = chunks[chunks.Length - 1];

                    if (start == end)
                    {
                        // If either part is not an integer, int.Parse throws before Add runs, so
                        // no partial entry is stored. The catch then adds an entry without pages
                        // and with the bare message.
                        res.FileErrors.Add(new FileError
                        {
                            OriginalFilename = info.FileName,
                            SplitStartPage = int.Parse(start),
                            SplitEndPage = int.Parse(end),
                            Reason = error
                        });
                        res.ErrorsDescritions.Add($"Page {start}: {error}");
                    }
                    else
                    {
                        res.FileErrors.Add(new FileError
                        {
                            OriginalFilename = info.FileName,
                            SplitStartPage = int.Parse(start),
                            SplitEndPage = int.Parse(end),
                            Reason = error
                        });
                        res.ErrorsDescritions.Add($"{start} to {end}: {error}");
                    }
                }
                catch (Exception)
                {
                    res.FileErrors.Add(new FileError
                    {
                        OriginalFilename = info.FileName,
                        Reason = error
                    });
                    res.ErrorsDescritions.Add(error);
                }

            }
            else
            {
                res.FileErrors.Add(new FileError
                {
                    OriginalFilename = info.FileName,
                    Reason = error
                });
                res.ErrorsDescritions.Add(error);
            }
        }

        /// <summary>
        /// The split state comes from the info flags rather than the submission type. Pending items
        /// add only a description, with no FileError, and the range parts are used as plain text
        /// without parsing.
        /// </summary>
        public static void AddPending(this SuccessResponse res, PostItemProcessInfo info, string file, string error)
        {
            res.WaitingValidation++;
            if (info.IsSplitByKeyword || info.IsSplittedByPage)
            {
                var chunks = Path.GetFileNameWithoutExtension(file).Split('_');
                var start = chunks[chunks.Length - 2];
                var end = chunks[chunks.Length - 1];

                if (start == end)
                {
                    res.ErrorsDescritions.Add($"Page {start}: {error}");
                }
                else
                {
                    res.ErrorsDescritions.Add($"{start} to {end}: {error}");
                }
            }
            else
            {
                res.ErrorsDescritions.Add(error);
            }
        }
    }
}
