/*
 * Builds the application's single AutoMapper configuration by handing a registration callback to
 * ElnolixAutomapperWrapper.Initialize. The callback registers hand-written maps between business
 * models, data entities, Stripe objects and CSV export rows. When an assembly is supplied, it also
 * discovers maps from that assembly's public types. The static isInitialized flag makes Configure
 * idempotent, so only the first successful call decides which maps, and which assembly's types,
 * are registered.
 */
using System;
using System.Linq.Expressions;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.FileProcessing;
using ElnoLix.DL.Entities;
using System.Reflection;
using AutoMapper;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.BL.Managers;
using System.Linq;
using System.Collections.Generic;
using AutoMapper.Configuration;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Mapper
{
    /// <summary>
    /// Static holder for the one-time mapping setup; callers only need to call Configure before any
    /// mapping is done through the wrapper.
    /// </summary>
    public static class AutoMapperConfig
    {
        /// <summary>
        /// Shared by every caller; it is flipped only after Initialize returns, so if registration
        /// throws it stays false and a later Configure call runs the whole registration again.
        /// </summary>
        private static bool isInitialized = false;
        private static BalanceManager balanceManager = new BalanceManager();

        /// <summary>
        /// The assembly argument is optional: with null the scan for IMapFrom, IMapTo and
        /// ICustomMappings types is skipped, and on any call after the first the argument is
        /// ignored entirely.
        /// </summary>
        public static void Configure(Assembly assembly = null)
        {
            if (!isInitialized)
            {
                // Every map inside this callback is registered on the same configuration
                // expression, and the callback runs as part of Initialize.
                ElnolixAutomapperWrapper.Initialize(cfg =>
                {
                    // ReverseMap registers both directions, with members matched by AutoMapper's
                    // name conventions unless a ForMember below overrides them.
                    cfg.CreateMap<UserProfileModel, UserProfile>().ReverseMap();
                    cfg.CreateMap<PermissionModel, Permission>().ReverseMap();
                    cfg.CreateMap<PostItemModel, PostItem>().ReverseMap();
                    // PostItemModel is the model side of two entity maps, PostItem and DataItem,
                    // so either entity can be turned into the same model.
                    cfg.CreateMap<PostItemModel, DataItem>().ReverseMap();
                    cfg.CreateMap<PostBatchModel, PostBatch>().ReverseMap();
                    cfg.CreateMap<PackageSpecModel, PackageSpec>().ReverseMap();
                    cfg.CreateMap<PackageModel, Package>().ReverseMap();
                    cfg.CreateMap<OrganizationModel, Organization>().ReverseMap();
                    // Organization is the entity side of several model maps (full, details and
                    // no-balance variants, plus the parameter types further down); each keeps its
                    // own member set.
                    cfg.CreateMap<OrganizationDetailsModel, Organization>().ReverseMap();
                    cfg.CreateMap<OrganizationNoBalanceModel, Organization>().ReverseMap();
                    cfg.CreateMap<NotificationModel, Notification>().ReverseMap();
                    cfg.CreateMap<ConfigurationModel, Configuration>().ReverseMap();
                    cfg.CreateMap<QuantityConfigModel, QuantityConfig>().ReverseMap();
                    cfg.CreateMap<AddressModel, Address>().ReverseMap();
                    cfg.CreateMap<AddressErrorModel, AddressError>().ReverseMap();
                    // The ForMember after ReverseMap applies to the DocumentRule to
                    // DocumentRuleModel direction: the stored comma-separated text is split and
                    // trimmed, so "Sales, HR" becomes ["Sales", "HR"], and a null column becomes
                    // an empty list rather than null.
                    cfg.CreateMap<DocumentRuleModel, DocumentRule>().ReverseMap()
                        .ForMember(x => x.RuleDepartments, 
                            opt => opt.MapFrom(rule => rule.RuleDepartments == null ? new List<string>() : rule.RuleDepartments.Split(new[] { ',' }).Select(x => x.Trim()).ToList()));
                    cfg.CreateMap<DocumentRuleParameter, DocumentRuleModel>().ReverseMap();
                    cfg.CreateMap<OrganisationParameter, Organization>().ReverseMap();
                    cfg.CreateMap<RuleActionModel, RuleAction>().ReverseMap();
                    cfg.CreateMap<TriggerConditionModel, TriggerCondition>().ReverseMap();
                    cfg.CreateMap<DocumentRuleTypeModel, DocumentRuleType>().ReverseMap();
                    cfg.CreateMap<EmailNotificationModel, EmailNotification>().ReverseMap();
                    cfg.CreateMap<EmailNotificationFieldModel, EmailNotificationField>().ReverseMap();
                    cfg.CreateMap<BarcodeConfigurationModel, BarcodeConfiguration>().ReverseMap();
                    cfg.CreateMap<AddressConfigurationModel, AddressConfiguration>().ReverseMap();
                    cfg.CreateMap<EnvelopeModel, Envelope>().ReverseMap();
                    cfg.CreateMap<OperatorModel, Operator>().ReverseMap();
                    cfg.CreateMap<TriggerModel, Trigger>().ReverseMap();
                    cfg.CreateMap<DocumentRuleUsersModel, DocumentRuleUsers>().ReverseMap();
                    cfg.CreateMap<MenuItemModel, MenuItem>().ReverseMap();
                    cfg.CreateMap<CountryModel, Country>().ReverseMap();
                    cfg.CreateMap<PostItemExtractedDataModel, PostItemExtractedData>().ReverseMap();
                    cfg.CreateMap<PostItemAttachmentModel, PostItemAttachment>().ReverseMap();
                    cfg.CreateMap<PostboxModel, PostBox>().ReverseMap();
                    cfg.CreateMap<DocumentLibrary, DocumentLibraryModel>().ReverseMap();
                    cfg.CreateMap<InvoiceModel, Invoice>().ReverseMap();
                    cfg.CreateMap<InvoiceConfigurationModel, InvoiceConfiguration>().ReverseMap();
                    cfg.CreateMap<InvoiceRuleModel, InvoiceRule>().ReverseMap();
                    cfg.CreateMap<DocumentSubmissionModel, DocumentSubmission>().ReverseMap();
                    cfg.CreateMap<PostBatchParameters, PostBatch>().ReverseMap();
                    cfg.CreateMap<UserProfileParameters, UserProfile>().ReverseMap();
                    cfg.CreateMap<OrganizationParameters, Organization>().ReverseMap();
                    cfg.CreateMap<PackageParameters, Package>().ReverseMap();
                    cfg.CreateMap<DocumentSubmissionAttachmentModel, DocumentSubmissionAttachment>().ReverseMap();
                    // ForMember calls before ReverseMap configure FileError to
                    // DocumentSubmissionError, and those after it configure the way back, so the
                    // Split page names and the plain StartPage/EndPage names are paired in both
                    // directions.
                    cfg.CreateMap<FileError, DocumentSubmissionError>()
                        .ForMember(x => x.StartPage, opt => opt.MapFrom(x => x.SplitStartPage))
                        .ForMember(x => x.EndPage, opt => opt.MapFrom(x => x.SplitEndPage))
                        .ReverseMap()
                        .ForMember(x => x.SplitStartPage, opt => opt.MapFrom(x => x.StartPage))
                        .ForMember(x => x.SplitEndPage, opt => opt.MapFrom(x => x.EndPage));
                    // Only the entity-to-model direction has custom members. PostLinkUrn and
                    // PostLinkAccount read from the live PostItem when present, otherwise from the
                    // ArchivedPostItem, and fall back to "Unidentified" when neither is set. The
                    // account is reached through batch, user profile and organization in turn.
                    cfg.CreateMap<InboundPostItemModel, InboundPostItem>()
                        .ReverseMap()
                        .ForMember(x => x.PostLinkUrn, opt => opt.MapFrom(x => x.PostItem != null ? x.PostItem.UniqueNumberReference : x.ArchivedPostItem != null ? x.ArchivedPostItem.UniqueNumberReference : "Unidentified"))
                        .ForMember(x => x.PostLinkAccount, opt => opt.MapFrom(x => x.PostItem != null ? x.PostItem.PostBatch.UserProfile.Organization.AccountNumber : x.ArchivedPostItem != null ? x.ArchivedPostItem.ArchivedPostBatch.UserProfile.Organization.AccountNumber : "Unidentified"))
                        .ForMember(x => x.IsSharedWithSupport, opt => opt.MapFrom(x => x.ShareDetails != null && x.ShareDetails.EndDate > DateTime.UtcNow));
                    cfg.CreateMap<InboundPostItemShareModel, InboundPostItemShare>().ReverseMap();
                    // The model's DocumentTypeId and the entity's InboundSplitDocumentTypeId hold
                    // the same value under different names, so the rename is configured separately
                    // for each direction.
                    cfg.CreateMap<InboundPostSplitItemModel, InboundPostSplitItem>()
                        .ForMember(x => x.InboundSplitDocumentTypeId, opt => opt.MapFrom(x => x.DocumentTypeId))
                        .ReverseMap()
                        .ForMember(x => x.DocumentTypeId, opt => opt.MapFrom(x => x.InboundSplitDocumentTypeId));
                    cfg.CreateMap<InboundSplitDocumentTypeModel, InboundSplitDocumentType>().ReverseMap();
                    // One-way only. Value prefers the text of the linked predefined option and
                    // uses the free-text Value only when no predefined option is linked; Name
                    // comes from the related field definition.
                    cfg.CreateMap<DataCollectionFieldValue, DataCollectionFieldValueModel>()
                        .ForMember(x => x.Name, opt => opt.MapFrom(x => x.DataCollectionField.Name))
                        .ForMember(x => x.Value, opt => opt.MapFrom(x => (x.DataCollectionFieldPredefinedValue != null ? x.DataCollectionFieldPredefinedValue.Value : x.Value)));
                    // Live and archived post items and batches all map to and from shared base
                    // types, and live and archived entities map directly into each other, so
                    // records can be copied between the live and archived tables.
                    cfg.CreateMap<PostItem, PostItemBase>().ReverseMap();
                    cfg.CreateMap<ArchivedPostItem, PostItemBase>().ReverseMap();
                    cfg.CreateMap<PostItemBase, PostItemBase>().ReverseMap();
                    cfg.CreateMap<PostBatch, PostBatchBase>().ReverseMap();
                    cfg.CreateMap<ArchivedPostBatch, PostBatchBase>().ReverseMap();
                    cfg.CreateMap<PostBatchBase, PostBatchBase>().ReverseMap();
                    cfg.CreateMap<PostBatch, ArchivedPostBatch>().ReverseMap();
                    cfg.CreateMap<PostItem, ArchivedPostItem>().ReverseMap();
                    // One-way from Stripe's card object. Last4 "4242" becomes "**** 4242", and
                    // brand "visa" becomes "Visa" by upper-casing only the first character.
                    // ExpYear.ToString().Skip(2) drops the first two digits, so month 7 of a
                    // four-digit year yields "07/" followed by the year's last two digits.
                    // FriendlyName falls back to an empty string when the metadata key is absent.
                    cfg.CreateMap<Stripe.PaymentMethod, PaymentMethodModel>()
                        .ForMember(x => x.CardNumber, opt => opt.MapFrom(x => string.Format("**** {0}", x.Card.Last4)))
                        .ForMember(x => x.CardType, opt => opt.MapFrom(x => (char.ToUpper(x.Card.Brand[0]) + x.Card.Brand.Substring(1))))
                        .ForMember(x => x.ExpiryDate, opt => opt.MapFrom(x => string.Format("{0}/{1}", x.Card.ExpMonth.ToString("D2"), string.Join("", x.Card.ExpYear.ToString().Skip(2)))))
                        .ForMember(x => x.FriendlyName, opt => opt.MapFrom(x => (x.Metadata.ContainsKey("FriendlyName") ? x.Metadata["FriendlyName"] : string.Empty)));
                    // Cogs stores the goods type as an int, and the model exposes it as the
                    // GoodsTypes enum; the value is cast in both directions, so the numbers must
                    // line up with the enum members.
                    cfg.CreateMap<Cogs, CogsModel>()
                        .ForMember(x => x.GoodsType, opt => opt.MapFrom(x => (GoodsTypes)x.GoodsTypeId)).ReverseMap().ForMember(x => x.GoodsTypeId, opt => opt.MapFrom(x => (int)x.GoodsType));
                    // No custom members, so PaymentIntentModel is filled only where its member
                    // names match Stripe's PaymentIntent.
                    cfg.CreateMap<Stripe.PaymentIntent, PaymentIntentModel>();
                    // Convention-based maps from the scanned assembly are registered after the
                    // explicit maps above and before the ones that follow, in the order IMapFrom,
                    // IMapTo, then ICustomMappings.
                    if (assembly != null)
                    {
                        // GetExportedTypes returns only publicly visible types, so non-public
                        // models in the assembly are never picked up by the three scans.
                        var types = assembly.GetExportedTypes();
                        LoadStandardMappings(types, cfg);
                        LoadReverseMappings(types, cfg);
                        LoadCustomMappings(types, cfg);
                    }

                    cfg.CreateMap<ProductCategory, ProductCategoryModel>().ReverseMap();


                    cfg.CreateMap<ApiKeyModel, ApiKey>().ReverseMap();
                    // Flattens a live PostItem into one CSV row, turning batch flags into text.
                    // IsFirstClass true gives "1st", IsMono false gives "Colour", and IsSimplex
                    // true gives "Single-sided". RecalledByUserName joins first and last name with
                    // a single space. ShareEndDate becomes DateTime.MinValue when there are no
                    // share details, and IsFromTeamBox becomes false when the batch has no
                    // PostBox. Type is the batch's DocumentTypeId cast to the DocumentTypes enum.
                    cfg.CreateMap<PostItem, PostTableCSVModel>()
                        .ForMember(x => x.PDF, opt => opt.MapFrom(x => x.PDFId))
                        .ForMember(x => x.Submitted, opt => opt.MapFrom(x => x.CreatedDate))
                        .ForMember(x => x.Pages, opt => opt.MapFrom(x => x.PageCount))
                        .ForMember(x => x.Archived, opt => opt.MapFrom(x => x.Archived))
                        .ForMember(x => x.Type, opt => opt.MapFrom(x => (DocumentTypes)x.PostBatch.DocumentTypeId))
                        .ForMember(x => x.RecalledByUserName, opt => opt.MapFrom(x => x.RecalledByUserProfile.FirstName + " " + x.RecalledByUserProfile.LastName))
                        .ForMember(x => x.IsFirstClass, opt => opt.MapFrom(x => x.PostBatch.IsFirstClass))
                        .ForMember(x => x.FailedReason, opt => opt.MapFrom(x => x.Error))
                        .ForMember(x => x.Postage, opt => opt.MapFrom(x => (x.PostBatch.IsFirstClass ? "1st" : "2nd")))
                        .ForMember(x => x.Ink, opt => opt.MapFrom(x => (x.PostBatch.IsMono ? "Black" : "Colour")))
                        .ForMember(x => x.Printed, opt => opt.MapFrom(x => ((x.PostBatch.IsSimplex ? "Single-sided" : "Double-sided"))))
                        .ForMember(x => x.SenderFirstName, opt => opt.MapFrom(x => x.PostBatch.UserProfile.FirstName))
                        .ForMember(x => x.SenderLastName, opt => opt.MapFrom(x => x.PostBatch.UserProfile.LastName))
                        .ForMember(x => x.ShareEndDate, opt => opt.MapFrom(x => (x.ShateDetails != null ? x.ShateDetails.EndDate : DateTime.MinValue)))
                        .ForMember(x => x.AttachmentsCount, opt => opt.MapFrom(x => x.Attachments.Count()))
                        .ForMember(x => x.IsFromTeamBox, opt => opt.MapFrom(x => (x.PostBatch.PostBox != null ? x.PostBatch.PostBox.IsTeamBox : false)))
                        .ForMember(x => x.OriginalFileId, opt => opt.MapFrom(x => x.PostBatch.OriginalFileId))
                        .ForMember(x => x.DocumentSumbissionId, opt => opt.MapFrom(x => x.PostBatch.DocumentSubmissionId))
                        .ForMember(x => x.StatusId, opt => opt.MapFrom(x => x.StatusId))
                        .ForMember(x => x.ClearSendCertifiedDate, opt => opt.MapFrom(x => x.ClearSendCertifiedDate));
                    // Same row layout as the live map, but every batch value is read through
                    // ArchivedPostBatch. StatusId and ClearSendCertifiedDate have no explicit
                    // lines here, so they are filled only by AutoMapper's name matching.
                    cfg.CreateMap<ArchivedPostItem, PostTableCSVModel>()
                        .ForMember(x => x.PDF, opt => opt.MapFrom(x => x.PDFId))
                        .ForMember(x => x.Submitted, opt => opt.MapFrom(x => x.CreatedDate))
                        .ForMember(x => x.Pages, opt => opt.MapFrom(x => x.PageCount))
                        .ForMember(x => x.Archived, opt => opt.MapFrom(x => x.Archived))
                        .ForMember(x => x.Type, opt => opt.MapFrom(x => (DocumentTypes)x.ArchivedPostBatch.DocumentTypeId))
                        .ForMember(x => x.RecalledByUserName, opt => opt.MapFrom(x => x.RecalledByUserProfile.FirstName + " " + x.RecalledByUserProfile.LastName))
                        .ForMember(x => x.IsFirstClass, opt => opt.MapFrom(x => x.ArchivedPostBatch.IsFirstClass))
                        .ForMember(x => x.FailedReason, opt => opt.MapFrom(x => x.Error))
                        .ForMember(x => x.Postage, opt => opt.MapFrom(x => (x.ArchivedPostBatch.IsFirstClass ? "1st" : "2nd")))
                        .ForMember(x => x.Ink, opt => opt.MapFrom(x => (x.ArchivedPostBatch.IsMono ? "Black" : "Colour")))
                        .ForMember(x => x.Printed, opt => opt.MapFrom(x => ((x.ArchivedPostBatch.IsSimplex ? "Single-sided" : "Double-sided"))))
                        .ForMember(x => x.SenderFirstName, opt => opt.MapFrom(x => x.ArchivedPostBatch.UserProfile.FirstName))
                        .ForMember(x => x.SenderLastName, opt => opt.MapFrom(x => x.ArchivedPostBatch.UserProfile.LastName))
                        .ForMember(x => x.ShareEndDate, opt => opt.MapFrom(x => (x.ShateDetails != null ? x.ShateDetails.EndDate : DateTime.MinValue)))
                        .ForMember(x => x.AttachmentsCount, opt => opt.MapFrom(x => x.Attachments.Count()))
                        .ForMember(x => x.IsFromTeamBox, opt => opt.MapFrom(x => (x.ArchivedPostBatch.PostBox != null ? x.ArchivedPostBatch.PostBox.IsTeamBox : false)))
                        .ForMember(x => x.OriginalFileId, opt => opt.MapFrom(x => x.ArchivedPostBatch.OriginalFileId))
                        .ForMember(x => x.DocumentSumbissionId, opt => opt.MapFrom(x => x.ArchivedPostBatch.DocumentSubmissionId));
                });

                // Set only after all registrations succeed; from here on, Configure returns
                // immediately without touching the configuration.
                isInitialized = true;
            }
        }

        /// <summary>
        /// A concrete type implementing IMapFrom&lt;T&gt; gets a map from T to itself. A type
        /// implementing IMapFrom for two different sources gets one map per source, and abstract
        /// types and interfaces are never registered.
        /// </summary>
        private static void LoadStandardMappings(IEnumerable<Type> types, IMapperConfigurationExpression mapperConfiguration)
        {
            // ToArray runs the reflection query once, before any CreateMap call, so the loop works
            // over a fixed list.
            var maps = (from t in types
                        from i in t.GetInterfaces()
                        where i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMapFrom<>) &&
                              !t.IsAbstract &&
                              !t.IsInterface
                        select new { Source = i.GetGenericArguments()[0], Destination = t }).ToArray();

            foreach (var map in maps)
            {
                mapperConfiguration.CreateMap(map.Source, map.Destination);
            }
        }

        /// <summary>
        /// Every exported, concrete type that implements IMapTo&lt;T&gt; is registered here with the
        /// type itself as the source and T as the destination.
        /// </summary>
        private static void LoadReverseMappings(IEnumerable<Type> types, IMapperConfigurationExpression mapperConfiguration)
        {
            // Mirror of the IMapFrom scan: the scanned type is the source and the generic argument
            // is the destination, with one map registered per implemented IMapTo interface.
            var maps = (from t in types
                        from i in t.GetInterfaces()
                        where i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMapTo<>) &&
                              !t.IsAbstract &&
                              !t.IsInterface
                        select new { Source = t, Destination = i.GetGenericArguments()[0] }).ToArray();

            foreach (var map in maps)
            {
                mapperConfiguration.CreateMap(map.Source, map.Destination);
            }
        }

        /// <summary>
        /// Each concrete ICustomMappings type is instantiated through Activator.CreateInstance,
        /// which needs a public parameterless constructor. Each instance then adds its own maps
        /// directly to the same configuration expression.
        /// </summary>
        private static void LoadCustomMappings(IEnumerable<Type> types, IMapperConfigurationExpression mapperConfiguration)
        {
            // Instances are created as the query is materialised by ToArray, so any constructor
            // exception surfaces here, before any custom CreateMappings call has run.
            var maps = (from t in types
                        from i in t.GetInterfaces()
                        where typeof(ICustomMappings).IsAssignableFrom(t) &&
                              !t.IsAbstract &&
                              !t.IsInterface
                        select (ICustomMappings)Activator.CreateInstance(t)).ToArray();

            foreach (var map in maps)
            {
                map.CreateMappings(mapperConfiguration);
            }
        }
    }

}
