/*
 * Registers the application's setting definitions with ABP: subscription billing, payment and
 * overdraft options, face-to-face payment intervals, SMS provider credentials and defaults, and
 * default SMS template ids for subscription events. ABP calls Define when it builds its setting
 * definitions. Each entry carries a string default and localizable labels created through the L
 * helper. Some entries restrict which value providers may supply them, and the rest accept any
 * registered provider.
 */
using Zaltavan.EC.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Settings;

namespace Zaltavan.EC.Settings;

/// <summary>
/// Setting names come from the ECSettings constants. Stored values are keyed by those names, so
/// renaming a constant leaves any value already saved under the old name unread.
/// </summary>
public class ECSettingDefinitionProvider : SettingDefinitionProvider
{
    /// <summary>
    /// None of these definitions passes the client-visibility, inheritance or encryption arguments,
    /// so ABP's constructor defaults apply to all of them.
    /// </summary>
    public override void Define(ISettingDefinitionContext context)
    {
        // Every default is stored as text and parsed by whoever reads it, so "7" must stay
        // parseable as a number. WithProviders limits the value sources to tenant, global and
        // default-value providers. A tenant value wins over the global one, which wins over "7",
        // and values from user or configuration providers are ignored.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.SubscriptionExpireNotifyDayCount, "7", L("DisplayName:Subscription:SubscriptionExpireNotifyDayCount"), L("Description:Subscription:SubscriptionExpireNotifyDayCount")).
            WithProviders(
                TenantSettingValueProvider.ProviderName,
                GlobalSettingValueProvider.ProviderName,
                DefaultValueSettingValueProvider.ProviderName
                )
        );

        // The charging mode defaults to the string "10", which the reading code must map to a
        // mode. It has the same three-provider restriction, so each tenant can choose its own
        // mode.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.SubscriptionChargingMode, "10", L("DisplayName:Subscription:SubscriptionChargingMode"), L("Description:Subscription:SubscriptionChargingMode")).
            WithProviders(
                TenantSettingValueProvider.ProviderName,
                GlobalSettingValueProvider.ProviderName,
                DefaultValueSettingValueProvider.ProviderName
                )
        );

        // Boolean flags are kept as the text "false" or "true". How any other text behaves depends
        // on the code that parses it.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.AllowSubscriptionInterruptAndRestart, "false", L("DisplayName:Subscription:AllowSubscriptionInterruptAndRestart"), L("Description:Subscription:AllowSubscriptionInterruptAndRestart")).
            WithProviders(
                TenantSettingValueProvider.ProviderName,
                GlobalSettingValueProvider.ProviderName,
                DefaultValueSettingValueProvider.ProviderName
                )
        );

        // The billing legal name, address and VAT number have no WithProviders call, so any
        // registered value provider, including a per-user one, may supply them.
        context.Add(new SettingDefinition(ECSettings.Subscription.BillingLegalName, "", L("DisplayName:Subscription:BillingLegalName"), L("Description:Subscription:BillingLegalName")));
        context.Add(new SettingDefinition(ECSettings.Subscription.BillingAddress, "", L("DisplayName:Subscription:BillingAddress"), L("Description:Subscription:BillingAddress")));
        context.Add(new SettingDefinition(ECSettings.Subscription.BillingTaxVatNo, "", L("DisplayName:Subscription:BillingTaxVatNo"), L("Description:Subscription:SubscriptioBillingTaxVatNonChargingMode")));


        // Subscription payment timing: the minimum placement interval defaults to 10. The unit is
        // fixed by the code that reads it.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.MinimumPaymentPlacementInterval, "10", L("DisplayName:Subscription:MinimumPaymentPlacementInterval"), L("Description:Subscription:MinimumPaymentPlacementInterval"))
        );

        // Payment guid regeneration for subscriptions defaults to 60, in whatever unit the reading
        // code uses.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.RegeneratePaymentGuidInterval, "60", L("DisplayName:Subscription:RegeneratePaymentGuidInterval"), L("Description:Subscription:RegeneratePaymentGuidInterval"))
        );

        // Overdraft settings form one group. This flag defaults to "false", so the count and fee
        // settings below stay at their defaults unless something overrides them.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.AllowOverdraft, "false", L("DisplayName:FaceToFacePay:AllowOverdraft"), L("Description:FaceToFacePay:AllowOverdraft"))
        );

        // The overdraft count defaults to "3" and must parse as an integer.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.OverdraftCount, "3", L("DisplayName:Subscription:MinimumPaymentPlacementInterval"), L("Description:Subscription:MinimumPaymentPlacementInterval"))
        );

        // The additional overdraft fee defaults to "0". How it is applied depends on the
        // by-percentage flag below.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.OverdraftAdditionalFee, "0", L("DisplayName:Subscription:OverdraftCount"), L("Description:Subscription:OverdraftCount"))
        );

        // The by-percentage flag defaults to "true". Changing it changes how the reading code
        // interprets the fee above without changing that fee's value.
        context.Add(
            new SettingDefinition(ECSettings.Subscription.OverdraftAdditionalFeeByPercentage, "true", L("DisplayName:Subscription:OverdraftAdditionalFeeByPercentage"), L("Description:Subscription:OverdraftAdditionalFeeByPercentage"))
        );

        // Face-to-face payment has its own keys, independent of the subscription ones. Its minimum
        // placement interval also defaults to 10.
        context.Add(
            new SettingDefinition(ECSettings.FaceToFacePay.MinimumPaymentPlacementInterval, "10", L("DisplayName:FaceToFacePay:MinimumPaymentPlacementInterval"), L("Description:FaceToFacePay:MinimumPaymentPlacementInterval"))
        );

        // Face-to-face guid regeneration defaults to 30, against 60 for subscriptions, so the two
        // can be tuned separately.
        context.Add(
            new SettingDefinition(ECSettings.FaceToFacePay.RegeneratePaymentGuidInterval, "30", L("DisplayName:FaceToFacePay:RegeneratePaymentGuidInterval"), L("Description:FaceToFacePay:RegeneratePaymentGuidInterval"))
        );


        // The SMS provider group starts here. EndPoint, DefaultExtendCode and DefaultSenderId
        // default to null, so reading them returns null unless some provider sets a value. This
        // group passes null as the description.
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.EndPoint, null, L("EndPoint"), null));
        // The secret id, secret key and SDK app id have fixed literal defaults and no
        // WithProviders. Any registered provider can override them, and the values are stored
        // without the encryption flag.
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultSecretId, "YOUR_SECRET_ID", L("DefaultSecretId"), null));
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultSecretKey, "YOUR_SECRET_KEY", L("DefaultSecretKey"), null));
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultSmsSdkAppid, "YOUR_SMS_SDK_APP_ID", L(""), null));
        // The default sign is literal text that any provider can override.
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultSign, "示例签名", L("DefaultSign"), null));
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultExtendCode, null, L("DefaultExtendCode"), null));
        context.Add(new SettingDefinition(ECSettings.SmsTencentCloudSettings.DefaultSenderId, null, L("DefaultSenderId"), null));


        // The master switch for SMS sending defaults to "true". Only a display name is passed, so
        // its description stays null.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Enabled,
            "true",
            L("SmsSenderEnabled"))
        );

        // Subscription-creation template id sent to the subscriber. Template ids are digit strings
        // kept as text. The entries up to the rollback pair have no WithProviders, so any
        // registered provider can override them.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.CreatedToSubscriberTemplateId,
            "2150039",
            L("DisplayName:SmsSender.Subscription.CreatedToSubscriberTemplateId"),
            L("Description:SmsSender.Subscription.CreatedToSubscriberTemplateId")
            )
        );

        // The contact-person counterpart of the creation template. Each subscription event has one
        // template for the subscriber and one for the contact person.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId,
            "2150060",
            L("DisplayName:SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId"),
            L("Description:SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId")

            )
        );

        // The OneTimeOneDay keys give the one-time, one-day case its own creation templates, with
        // the same subscriber and contact-person pairing.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.OneTimeOneDayCreatedToSubscriberTemplateId,
            "2150207",
            L("DisplayName:SmsSender.Subscription.OneTimeOneDay.CreatedToSubscriberTemplateId"),
            L("Description:SmsSender.Subscription.OneTimeOneDay.CreatedToSubscriberTemplateId")
            )
        );

        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.OneTimeOneDayCreatedToSubscriberContactPersonTemplateId,
            "2150213",
            L("DisplayName:SmsSender.Subscription.OneTimeOneDay.CreatedToSubscriberContactPersonTemplateId"),
            L("Description:SmsSender.Subscription.OneTimeOneDay.CreatedToSubscriberContactPersonTemplateId")
            )
        );

        // The extension templates mirror the creation pair: subscriber first, then contact person.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.ExtendedToSubscriberTemplateId,
            "2150093",
            L("DisplayName:SmsSender.Subscription.ExtendedToSubscriberTemplateId"),
            L("Description:SmsSender.Subscription.ExtendedToSubscriberTemplateId")
            )
        );

        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId,
            "2150190",
            L("DisplayName:SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId"),
            L("Description:SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId")

            )
        );

        // The _ByTimes keys repeat the created and extended pairs with their own defaults. A
        // sender has to pick the key with or without the suffix to match the case it handles.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.CreatedToSubscriberTemplateId_ByTimes,
            "1946996",
            L("DisplayName:SmsSender.Subscription.CreatedToSubscriberTemplateId_ByTimes"),
            L("Description:SmsSender.Subscription.CreatedToSubscriberTemplateId_ByTimes")
            )
        );

        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId_ByTimes,
            "1946997",
            L("DisplayName:SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId_ByTimes"),
            L("Description:SmsSender.Subscription.CreatedToSubscriberContactPersonTemplateId_ByTimes")
            )
        );

        // This is the extended pair of the _ByTimes set.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.ExtendedToSubscriberTemplateId_ByTimes,
            "1946999",
            L("DisplayName:SmsSender.Subscription.ExtendedToSubscriberTemplateId_ByTimes"),
            L("Description:SmsSender.Subscription.ExtendedToSubscriberTemplateId_ByTimes")
            )
        );

        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId_ByTimes,
            "1947000",
            L("DisplayName:SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId_ByTimes"),
            L("Description:SmsSender.Subscription.ExtendedToSubscriberContactPersonTemplateId_ByTimes")

            )
        );

        // The rollback-of-extension pair has no _ByTimes variant in these definitions.
        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.RollbackExtendedToSubscriberTemplateId,
            "1102730",
            L("DisplayName:SmsSender.Subscription.RollbackExtendedToSubscriberTemplateId"),
            L("Description:SmsSender.Subscription.RollbackExtendedToSubscriberTemplateId")
            )
        );

        context.Add(new SettingDefinition(
            ECSettings.SmsSender.Subscription.RollbackExtendedToSubscriberContactPersonTemplateId,
            "1102727",
            L("DisplayName:SmsSender.Subscription.RollbackExtendedToSubscriberContactPersonTemplateId"),
            L("Description:SmsSender.Subscription.RollbackExtendedToSubscriberContactPersonTemplateId")

            )
        );


        // From here on, each template definition is limited to tenant, global and default
        // providers, so tenants can override templates but user-level values are not read. These
        // pairs address the subscriber and the subscriber's parents rather than a contact person.
        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionWillExpireNotifyToSubscriberTemplateId,
                "1078186",
                L("DisplayName:SmsSender:Subscription:SubscriptionWillExpireNotifyToSubscriberTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionWillExpireNotifyToSubscriberTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionWillExpireNotifyToSubscriberParentsTemplateId,
                "1078201",
                L("DisplayName:SmsSender:Subscription:SubscriptionWillExpireNotifyToSubscriberParentsTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionWillExpireNotifyToSubscriberParentsTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );


        // The expired-notification pair has the same provider restriction and the same subscriber
        // and parents pairing as the will-expire pair.
        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionExpiredNotifyToSubscriberTemplateId,
                "1078563",
                L("DisplayName:SmsSender:Subscription:SubscriptionExpiredNotifyToSubscriberTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionExpiredNotifyToSubscriberTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionExpiredNotifyToSubscriberParentsTemplateId,
                "1078567",
                L("DisplayName:SmsSender:Subscription:SubscriptionExpiredNotifyToSubscriberParentsTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionExpiredNotifyToSubscriberParentsTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        // The consumption templates for subscription items come in two sets: plain keys and
        // _ByTimes keys, each with a subscriber and a parents entry.
        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberTemplateId,
                "2150238",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberParentsTemplateId,
                "2150256",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberParentsTemplateId"),
                L("Description:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberParentsTemplateId")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberTemplateId_ByTimes,
                "1947003",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberTemplateId_ByTimes"),
                L("Description:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberTemplateId_ByTimes")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberParentsTemplateId_ByTimes,
                "1947005",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberParentsTemplateId_ByTimes"),
                L("Description:SmsSender:Subscription:SubscriptionItem:ConsumedNotifyToSubscriberParentsTemplateId_ByTimes")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );


        // Undo-consume templates are defined only in the _ByTimes form. A lookup of a plain
        // undo-consume key would find no definition here.
        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.UndoConsumeNotifyToSubscriberTemplateId_ByTimes,
                "2357550",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:UndoConsumeNotifyToSubscriberTemplateId_ByTimes"),
                L("Description:SmsSender:Subscription:SubscriptionItem:UndoConsumeNotifyToSubscriberTemplateId_ByTimes")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );

        // This is the parents counterpart of the undo-consume template, and the last definition
        // added.
        context.Add(new SettingDefinition(
                ECSettings.SmsSender.Subscription.SubscriptionItem.UndoConsumeNotifyToSubscriberParentsTemplateId_ByTimes,
                "2356526",
                L("DisplayName:SmsSender:Subscription:SubscriptionItem:UndoConsumeNotifyToSubscriberParentsTemplateId_ByTimes"),
                L("Description:SmsSender:Subscription:SubscriptionItem:UndoConsumeNotifyToSubscriberParentsTemplateId_ByTimes")
            )
        .WithProviders(
            TenantSettingValueProvider.ProviderName,
            GlobalSettingValueProvider.ProviderName,
            DefaultValueSettingValueProvider.ProviderName
            )
        );
    }

    /// <summary>
    /// The helper wraps a key as a LocalizableString bound to ECResource. No text is looked up when
    /// the definition is registered, only when a label is shown.
    /// </summary>
    private static LocalizableString L(string name)
    {
        return LocalizableString.Create<ECResource>(name);
    }
}
