/*
 * Keeps the page ranges that split an inbound post item into separate documents, each stored as a
 * row with a start page, an end page, a document type id and an optional name, keyed by
 * InboundPostItemId. AddNewSplitItem appends a one-page range just after the highest stored end
 * page, and stops once that would pass the item's page count read through InboundPostItemManager.
 * SaveSplitConfiguration reconciles a submitted list against the stored rows by Base64-encoded id:
 * it deletes rows the list leaves out, updates rows it names and inserts entries that carry no id,
 * then commits everything with one SaveChanges.
 */
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class InboundPostItemsSplitManager : BaseManager
    {
        private readonly InboundPostItemManager _inboundPostItemManager;

        public InboundPostItemsSplitManager()
        {
            _inboundPostItemManager = new InboundPostItemManager();
        }

        /// <summary>
        /// Returns false and writes nothing when the pages are already covered up to the item's
        /// page count; otherwise the new range is saved at once.
        /// </summary>
        public bool AddNewSplitItem(int inboundPostId)
        {
            var newItem = GetNextSplitItem(inboundPostId);

            if (newItem != null)
            {
                DbContext.InboundPostSplitItems.Add(newItem);
                DbContext.SaveChanges();
                return true;
            }

            return false;
        }


        /// <summary>
        /// The id is compared with InboundPostItemId, so callers pass the inbound post item's id;
        /// the query runs immediately and the models come back as a list.
        /// </summary>
        public IEnumerable<InboundPostSplitItemModel> GetSplitItems(int inboundPostId)
        {
            return DbContext
                .InboundPostSplitItems
                .Where(x => x.InboundPostItemId == inboundPostId)
                .To<InboundPostSplitItemModel>()
                .ToList();
        }

        public IEnumerable<InboundSplitDocumentTypeModel> GetDocumentTypes()
        {
            return DbContext
                .InboundSplitDocumentType
                .To<InboundSplitDocumentTypeModel>()
                .ToList();
        }


        /// <summary>
        /// Submitted entries with an EncodedId are decoded to int ids. Stored rows for this item
        /// whose Id is absent from that set are deleted, rows whose Id is present take the
        /// submitted pages and type, and entries with a blank id become new rows. For example,
        /// stored ids 4 and 5 with a submission of encoded 5 plus one blank entry deletes 4,
        /// updates 5 and inserts one row.
        /// </summary>
        public void SaveSplitConfiguration(int inboundPostId, IEnumerable<InboundPostSplitItemModel> splitItems)
        {
            var existingSplitItems = DbContext
                .InboundPostSplitItems
                .Where(x => x.InboundPostItemId == inboundPostId);
            //Delete items

            var existingItems = splitItems.Where(x => !string.IsNullOrWhiteSpace(x.EncodedId)).Select(x => int.Parse(StringHelper.Base64Decode(x.EncodedId)));
            var itemsToDelete = existingSplitItems.Where(x => !existingItems.Any(i => i == x.Id));

            foreach (var itemToDelete in itemsToDelete)
            {
                DbContext.Entry(itemToDelete).State = System.Data.Entity.EntityState.Deleted;
            }

            //Update values
            var itemsToUpdate = existingSplitItems.Where(x => existingItems.Any(i => i == x.Id));

            foreach (var itemToUpdate in itemsToUpdate)
            {
                var encodedId = StringHelper.Base64Encode(itemToUpdate.Id.ToString());
                // The stored Id is re-encoded to find its entry, so a submitted EncodedId must
                // match StringHelper.Base64Encode output exactly.
                var existingItem = splitItems.FirstOrDefault(x => x.EncodedId == encodedId);

                itemToUpdate.StartPage = existingItem.StartPage;
                itemToUpdate.EndPage = existingItem.EndPage;
                itemToUpdate.InboundSplitDocumentTypeId = existingItem.DocumentTypeId;

                DbContext.Entry(itemToUpdate).State = System.Data.Entity.EntityState.Modified;
            }

            //Insert new items
            var itemsToAdd = splitItems.Where(x => string.IsNullOrWhiteSpace(x.EncodedId));

            foreach (var itemToAdd in itemsToAdd)
            {
                var item = new InboundPostSplitItem()
                {
                    InboundPostItemId = inboundPostId,
                    StartPage = itemToAdd.StartPage,
                    EndPage = itemToAdd.EndPage,
                    InboundSplitDocumentTypeId = itemToAdd.DocumentTypeId
                };

                DbContext.InboundPostSplitItems.Add(item);
            }

            // Deletions, updates and inserts are committed together by this single call.
            DbContext.SaveChanges();

        }

        /// <summary>
        /// The next range starts one page after the largest stored EndPage, or at page 1 when none
        /// exist. For example, with ranges ending at 3 and 7 it starts at 8; if the item has 7
        /// pages, null is returned.
        /// </summary>
        private InboundPostSplitItem GetNextSplitItem(int inboundPostId)
        {
            var splitItems = GetSplitItems(inboundPostId);

            int firstPage = splitItems.Any() ? splitItems.Max(x => x.EndPage) + 1 : 1;

            var inbountItem = _inboundPostItemManager.GetById(inboundPostId);

            if (firstPage > inbountItem.NumberOfPages)
            {
                return null;
            }

            var newItem = new InboundPostSplitItem()
            {
                InboundPostItemId = inboundPostId,
                InboundSplitDocumentTypeId = 1,
                StartPage = firstPage,
                EndPage =firstPage,
                CreatedDate = DateTime.UtcNow
            };

            return newItem;
        }

        /// <summary>
        /// An unknown splitId is ignored without error, and an empty or whitespace-only name is
        /// stored as null.
        /// </summary>
        public void UpdateSplitDocumentName(int splitId, string documentName)
        {
            var inboundSplitItem = DbContext.InboundPostSplitItems
                .FirstOrDefault(x => x.Id == splitId);

            if (inboundSplitItem == null)
                return;

            inboundSplitItem.DocumentName = !string.IsNullOrWhiteSpace(documentName) ? documentName : null;

            DbContext.SaveChanges();
        }
    }
}
