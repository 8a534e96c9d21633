/*
 * Lists the fields an email notification can fill in. Each member pairs a readable label from the
 * standard Description attribute with a bracketed token string from NotificationField. No member
 * has an explicit value, so they number 0 to 18 in source order, with AccountName at 0 and
 * Recipient at 18.
 */
using ElnoLix.Utilities.Attributes;
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum EmailNotificationFields
    {
        [Description("Account name")]
        [NotificationField("[account-name]")]
        AccountName,
        [Description("Account number")]
        [NotificationField("[account-number]")]
        AccountNumber,
        [Description("Sender's first name")]
        [NotificationField("[user-firstname]")]
        FirstName,
        [Description("Sender's last name")]
        [NotificationField("[user-lastname]")]
        LastName,
        [Description("Sender's email")]
        [NotificationField("[user-email]")]
        Email,
        [Description("Original document name")]
        [NotificationField("[document-name]")]
        DocumentName,
        [Description("Document URN")]
        [NotificationField("[urn]")]
        URN,
        [Description("Document original pagecount")]
        [NotificationField("[pagecount-original]")]
        PageCountOriginal,
        [Description("Document final pagecount")]
        [NotificationField("[pagecount-final]")]
        PageCountFinal,
        [Description("Post class (first / second ")]
        [NotificationField("[post-class]")]
        PostClass,
        [Description("Single-sided / Double-sided")]
        [NotificationField("[print-type]")]
        PrintType,
        [Description("Colour / Black")]
        [NotificationField("[print-colour]")]
        PrintColor,
        [Description("Stream - e.g. DM2")]
        [NotificationField("[stream]")]
        Stream,
        [Description("Document sent date")]
        [NotificationField("[sent-date]")]
        SentDate,
        /// <summary>
        /// This member is named Tag, but its label reads Postbox ID and its token is [pbid], so a
        /// search by token or label will not turn up the name Tag.
        /// </summary>
        [Description("Postbox ID")]
        [NotificationField("[pbid]")]
        Tag,
        [Description("Address")]
        [NotificationField("[address]")]
        Address,
        [Description("Document error")]
        [NotificationField("[document-error]")]
        DocumentError,
        /// <summary>
        /// Members are numbered by position, so inserting one above Cost would move Cost from 17 to
        /// 18 and Recipient from 18 to 19.
        /// </summary>
        [Description("Cost")]
        [NotificationField("[cost]")] 
        Cost,
        [Description("Recipient")]
        [NotificationField("[recipient]")]
        Recipient
    }
}
