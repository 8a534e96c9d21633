/*
 * Derives routing, billing and invoice text for post items from their batch settings and flags,
 * and filters item collections into processing groups. TransferFileName builds an
 * underscore-joined key from colour, stock, envelope, destination or class, sort state and insert
 * tags, taking the destination part from GetPostType. The billing and invoice methods turn class,
 * destination, weight and page count into labels. The Where filters split in-memory items into
 * fast-tracked, sorted and unsorted groups by page count, class and residue, while WhereInStatus
 * narrows live or archived queryable items by status id.
 */
using ElnoLix.Utilities.Helper;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Extensions
{
    public static class PostItemExtensions
    {
        /// <summary>
        /// Tags are checked in a fixed priority (BRE, then DRE, then offline insert, then custom
        /// outer name, then none), so an item with both BreTag and HasDRE gets only the BRE form.
        /// Each branch adds MAN when pages exceed 60 duplex or 30 simplex; for example a mono,
        /// standard-stock, second-class, non-EU, non-international, unsorted item in a C5 envelope
        /// with 31 simplex pages gives BLK_STD_C5_2ND_UNS_MAN.
        /// </summary>
        public static string TransferFileName(this PostItem item, bool sorted)
        {
            var colour = item.PostBatch.IsMono ? "BLK" : "COL";
            var stock = item.CustomStock ? "CUS" : "STD";
            var envelope = item.Envelope;
            var postClass = item.PostBatch.IsFirstClass ? "1ST" : "2ND";
            string postType = GetPostType(item, postClass);
            // When sorted is true, the residue code fills this slot; otherwise fast-tracked items
            // get FAST and all others UNS.
            var sortType = sorted ? item.SSCResidue : item.IsFastTracked ? "FAST" : "UNS";
            if (item.BreTag)
            {
                var accountCode = item.PostBatch.UserProfile.Organization.AccountNumber;
                // && binds tighter than ||, so this reads (duplex and at most 60 pages) or
                // (simplex and at most 30). A null PageCount makes both comparisons false, and so
                // does a batch that is neither duplex nor simplex, so the MAN name is used.
                if (item.PostBatch.IsDuplex && item.PageCount <= 60 || item.PostBatch.IsSimplex && item.PageCount <= 30)
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"BRE"}_{item.InsertTypeCode}_{accountCode}";
                }
                else
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"BRE"}_{item.InsertTypeCode}_{accountCode}_MAN";
                }
            }
            else if (item.HasDRE)
            {
                var accountCode = item.PostBatch.UserProfile.Organization.AccountNumber;
                if (item.PostBatch.IsDuplex && item.PageCount <= 60 || item.PostBatch.IsSimplex && item.PageCount <= 30)
                {
                    // Unlike the BRE and offline forms, the DRE name carries no insert type code
                    // or account number.
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"DRE"}";
                }
                else
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"DRE"}_MAN";
                }
            }
            else if (item.OfflineInsertTag)
            {
                var accountCode = item.PostBatch.UserProfile.Organization.AccountNumber;
                if (item.PostBatch.IsDuplex && item.PageCount <= 60 || item.PostBatch.IsSimplex && item.PageCount <= 30)
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"OFF"}_{item.InsertTypeCode}_{accountCode}";
                }
                else
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_{"OFF"}_{item.InsertTypeCode}_{accountCode}_MAN";
                }
            }
            else if (!string.IsNullOrWhiteSpace(item.CustomOuterName))
            {
                if (item.PostBatch.IsDuplex && item.PageCount <= 60 || item.PostBatch.IsSimplex && item.PageCount <= 30)
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_OUT_{item.CustomOuterName}";
                }
                else
                {
                    // In this branch MAN comes before the OUT segment and the outer name, whereas
                    // the tag branches put MAN last.
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_MAN_OUT_{item.CustomOuterName}";
                }
            }
            else
            {
                if (item.PostBatch.IsDuplex && item.PageCount <= 60 || item.PostBatch.IsSimplex && item.PageCount <= 30)
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}";
                }
                else
                {
                    return $"{colour}_{stock}_{envelope}_{postType}_{sortType}_MAN";
                }
            }
        }

        /// <summary>
        /// Destination overrides the class text: Eu and International replace the
        /// first/second-class label. Weight bands use inclusive upper bounds, so 250 falls in 101 -
        /// 250g and 251 in 251 - 500g. Only a C5 envelope at or under 100 gets the plain 0 - 100g
        /// band; any other envelope at that weight gets the large-letter band.
        /// </summary>
        public static string GetPostageBillingReport(this PostItemBase item)
        {
            string classCode = item.PostItemPostBatch.IsFirstClass ? "1st Class Postage" : "2nd Class Postage";

            if (item.DestinationCode == DestinationCode.Eu)
            {
                classCode = "International Postage(Europe)";
            }
            if (item.DestinationCode == DestinationCode.International)
            {
                classCode = "International Postage(RoW)";
            }

            var packageSize = string.Empty;
            if (item.Weight <= 100)
            {
                if (item.Envelope == "C5")
                {
                    packageSize = "0 - 100g";
                }
                else
                {
                    packageSize = "(Lg Letter) 0 - 100g";
                }
            }
            else if (item.Weight <= 250)
            {
                packageSize = "(Lg Letter) 101 - 250g";
            }
            else if (item.Weight <= 500)
            {
                packageSize = "(Lg Letter) 251 - 500g";
            }
            else
            {
                packageSize = "(Lg Letter) 500g +";
            }

            return $"{classCode} {packageSize}";
        }

        /// <summary>
        /// Produces text such as Colour Single-sided 3 pages. A null PageCount prints 0 with the
        /// singular page, since null &gt; 1 is false, and any batch that is not simplex is
        /// described as Double-sided.
        /// </summary>
        public static string InvoicePrintDescription(this PostItem item)
        {
            //Colour Single-sided 1 page
            var envelope = item.Envelope;
            string color = item.PostBatch.IsMono ? "Black" : "Colour";
            string duplex = item.PostBatch.IsSimplex ? "Single-sided" : "Double-sided";
            int pc = item.PageCount ?? 0;
            string s = item.PageCount > 1 ? "s" : string.Empty;

            return $"{color} {duplex} {pc} page{s}";
        }

        /// <summary>
        /// Simplex uses one sheet per page. Duplex halves the page count and rounds up by adding
        /// the remainder, so 7 pages give 3 + 1 = 4 sheets. A null page count, or a batch that is
        /// neither simplex nor duplex, returns 0.
        /// </summary>
        public static int Sheets(this PostItem item)
        {
            int sheets = 0;
            if (item.PageCount.HasValue)
            {
                if (item.PostBatch.IsSimplex)
                {
                    sheets = item.PageCount.Value;
                }
                else if (item.PostBatch.IsDuplex)
                {
                    var i = (item.PageCount / 2) + (item.PageCount % 2);
                    sheets = i.Value;
                }
            }
            return sheets;
        }

        public static string InvoicePostDescription(this PostItem item)
        {
            // Eu maps to EUR and International to ROW; any other destination falls back to the
            // batch's first or second class.
            string classCode = item.DestinationCode == DestinationCode.Eu || item.DestinationCode == DestinationCode.International ? (item.DestinationCode == DestinationCode.Eu ? "EUR " : "ROW ") : (item.PostBatch.IsFirstClass ? "1st " : "2nd ");
            string fastTrack = item.IsFastTracked ? "FT " : string.Empty;
            string offline = item.OfflineInsertTag ? "OFF " : string.Empty;
            string bre = item.BreTag ? "BRE " : string.Empty;
            string dre = item.HasDRE ? "DRE " : string.Empty;
            // This counts sheets against 60, while TransferFileName compares raw pages. A 61-page
            // duplex item (31 sheets) therefore gets no MAN here, but 121 duplex pages (61 sheets)
            // do.
            var totalPage = item.PostBatch.IsSimplex ? item.PageCount : item.PageCount / 2 + item.PageCount % 2;
            string manual = totalPage > 60 ? "MAN " : string.Empty;
            // An item failed by a workflow is flagged as FBW.
            string failedByWorkflow = item.DocumentErrorTypeId == (int)ReasonTypes.ItemFailedByWorkflow ? "FBW " : string.Empty;
            // Flags are joined in a fixed order, each with a trailing space, so the result always
            // ends in a space, e.g. "2nd FT BRE ".
            return $"{classCode}{fastTrack}{offline}{bre}{dre}{manual}{failedByWorkflow}";
        }

        /// <summary>
        /// Keeps items that are not fast-tracked and are second class and local, have a residue
        /// code, have no BRE or offline tag, use standard stock, and have at most 20 duplex or 10
        /// simplex pages.
        /// </summary>
        public static IEnumerable<PostItem> WhereSorted(this IEnumerable<PostItem> items)
        {
            return items.Where(x => !x.IsFastTracked)
                        .Where(x => (x.PostBatch.IsDuplex && x.PageCount <= 20) || (x.PostBatch.IsSimplex && x.PageCount <= 10))
                        .Where(x => !x.PostBatch.IsFirstClass && !string.IsNullOrEmpty(x.SSCResidue) && x.DestinationCode == DestinationCode.Local && !x.BreTag && !x.OfflineInsertTag && !x.CustomStock);
        }

        /// <summary>
        /// This is not the complement of WhereSorted. A non-fast-tracked item lands here if it is
        /// over the page limit, or if it meets the sorted rules except that it uses custom stock. A
        /// first-class item within the limit lands in neither set.
        /// </summary>
        public static IEnumerable<PostItem> WhereUnsorted(this IEnumerable<PostItem> items)
        {
            return items.Where(x => !x.IsFastTracked)
                        .Where(x => ((x.PostBatch.IsDuplex && x.PageCount > 20) || (x.PostBatch.IsSimplex && x.PageCount > 10))
                        || (!x.PostBatch.IsFirstClass && !string.IsNullOrEmpty(x.SSCResidue) && x.DestinationCode == DestinationCode.Local && !x.BreTag && !x.OfflineInsertTag && x.CustomStock));
        }

        /// <summary>
        /// Same tests as WhereSorted, and ReprintsWhereUnsorted mirrors WhereUnsorted, but
        /// fast-tracked items are not excluded.
        /// </summary>
        public static IEnumerable<PostItem> ReprintsWhereSorted(this IEnumerable<PostItem> items)
        {
            return items.Where(x => ((x.PostBatch.IsDuplex && x.PageCount <= 20) || (x.PostBatch.IsSimplex && x.PageCount <= 10))
                                        && (!x.PostBatch.IsFirstClass && !string.IsNullOrEmpty(x.SSCResidue) && x.DestinationCode == DestinationCode.Local && !x.BreTag && !x.OfflineInsertTag && !x.CustomStock));
        }

        public static IEnumerable<PostItem> ReprintsWhereUnsorted(this IEnumerable<PostItem> items)
        {
            return items.Where(x => ((x.PostBatch.IsDuplex && x.PageCount > 20) || (x.PostBatch.IsSimplex && x.PageCount > 10))
                        || (!x.PostBatch.IsFirstClass && !string.IsNullOrEmpty(x.SSCResidue) && x.DestinationCode == DestinationCode.Local && !x.BreTag && !x.OfflineInsertTag && x.CustomStock));
        }

        public static IEnumerable<PostItem> WhereFastTracked(this IEnumerable<PostItem> items)
        {
            return items.Where(x => x.IsFastTracked);
        }

        /// <summary>
        /// Returning IQueryable lets the status filter compose into the provider's query instead of
        /// running in memory.
        /// </summary>
        public static IQueryable<PostItem> WhereInStatus(this IQueryable<PostItem> items, PostStatusTypes status)
        {
            return items.Where(pi => pi.StatusId == (int)status);
        }

        public static IQueryable<ArchivedPostItem> WhereInStatus(this IQueryable<ArchivedPostItem> items, PostStatusTypes status)
        {
            return items.Where(pi => pi.StatusId == (int)status);
        }

        /// <summary>
        /// For Eu or International, the destination's ToDescription text replaces the class, so the
        /// file name segment carries the destination instead of 1ST or 2ND.
        /// </summary>
        private static string GetPostType(PostItem item, string postClass)
        {
            if (item.DestinationCode == DestinationCode.Eu || item.DestinationCode == DestinationCode.International)
            {
                return item.DestinationCode.ToDescription();
            }
            else
            {
                return postClass;
            }
        }
    }
}
