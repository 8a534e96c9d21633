/*
 * Identifies each kind of notification email, with the Description attribute holding its readable
 * name; the using directive lets these attributes be written as plain Description.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Descriptions are not unique. UserFirstSignIn and SSOUserFirstSignIn share one, so a lookup
    /// from Description back to a value cannot tell them apart. Values run from 1 to 27 with no
    /// gaps.
    /// </summary>
    public enum CustomNotificationEmailType
    {
        /// <summary>
        /// This Description text is the same as Messages.Email.RegistrationConfirmation.
        /// </summary>
        [Description("Elnolix Registration Confirmation")]
        Signup = 1,

        [Description("New user added")]
        UserAdded = 2,


        [Description("First item sent")]
        FirstItemSent = 3,

        /// <summary>
        /// This Description matches Messages.Email.InvitationSubject as well as the Description of
        /// SSOUserFirstSignIn.
        /// </summary>
        [Description("Welcome to Elnolix")]
        UserFirstSignIn = 4,

        [Description("First top up")]
        FirstTopUp = 5,

        /// <summary>
        /// The three trial reminders take 6, 7 and 8 as the days left fall from 7 to 1, so a larger
        /// value means a nearer end of trial.
        /// </summary>
        [Description("Trial ending in 7 days")]
        TrialEnding7Days = 6,

        [Description("Trial ending in 3 days")]
        TrialEnding3Days = 7,

        [Description("Trial ending in 1 day")]
        TrialEnding1Day = 8,

        [Description("Account downgraded")]
        AccountDowngraded = 9,

        [Description("Account upgraded")]
        AccountUpgraded = 10,

        [Description("First time item fails")]
        FirstItemFails = 11,

        /// <summary>
        /// This Description also holds a literal "x%", but its wording differs from
        /// TopUpNotification's, so the two texts stay distinct.
        /// </summary>
        [Description("Balance warning at x% of previous top up")]
        BalanceWarning = 12,

        [Description("Post Tray more than 24h")]
        PostTrayOneDay = 13,

        [Description("Shared item")]
        SharedItem = 14,

        [Description("Reset password")]
        ResetPassword = 15,

        [Description("Edit balance")]
        EditBalance = 16,

        [Description("First auto top up")]
        FirstTopUpAuto = 17,

        [Description("Webhook disabled")]
        WebhookDisabled = 18,

        [Description("Webhook retry")]
        WebhookRetry = 19,

        [Description("Confirm Email")]
        ConfirmEmail = 20,

        [Description("Welcome to Elnolix")]
        SSOUserFirstSignIn = 21,

        [Description("Main super user created")]
        MainSuperUserCreated = 22,

        [Description("Low credit reminder")]
        LowCreditReminder = 23,

        [Description("No top up")]
        NoTopUpNotification = 24,

        /// <summary>
        /// The "x%" is replaced by the balance warning percentage.
        /// </summary>
        [Description("Balance at x% of previous top up")]
        TopUpNotification = 25,

        [Description("Insufficient funds for Post Tray items")]
        PostTrayInsufficientFunds = 26,

        /// <summary>
        /// To keep the run of values free of gaps, a member added after this one takes 28.
        /// </summary>
        [Description("User signed in")]
        SignInNotification = 27
    }
}
