/*
 * Describes one workflow row with its ids, display text, folder path, user details and attached
 * server data, plus a derived edit link. Equality is decided by Name alone, so two rows with
 * different ids but the same Name count as equal.
 */
using ElnoLix.CommonModels.Results;
using System;

namespace CyneTro.Models
{
    public class WorkflowGridDataModel
    {
        #region Public Properties
        public int Id { get; set; }
        public string PostboxId { get; set; }
        public string Name { get; set; }
        public string Split { get; set; }
        public string Printed { get; set; }
        public string Delivery { get; set; }
        public int DeliveryTypeId { get; set; }
        public bool IsValid { get; set; }
        public string FolderPath { get; set; }
        public string Tag { get; set; }
        public string UserEmail { get; set; }
        public string UserId { get; set; }
        public PostboxModel ServerData { get; set; }
        public string EditLink
        {
            get
            {
                // The result is Setting.Matrix with "dashboard/send" appended directly and no
                // separator inserted, so the link is well formed only when that value ends with a
                // slash.
                return $"{Setting.Matrix}dashboard/send";
            }
        }
        #endregion Public Properties

        #region Methods
        public override bool Equals(object obj)
        {
            // A null or a non-model argument fails this test and falls through to object's
            // reference equality, which returns false for null.
            if (obj is WorkflowGridDataModel)
            {
                return Name == (obj as WorkflowGridDataModel).Name;
            }
            else
            {
                return base.Equals(obj);
            }
        }
        #endregion Methods
    }
}
