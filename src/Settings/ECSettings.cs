/*
 * Gathers string keys as compile-time constants, grouped by nested static classes for face-to-face
 * payment, SMS sending and its subscription templates, Tencent Cloud SMS, and subscription
 * behaviour. Most keys interpolate a prefix constant with a literal dotted tail, while ten
 * subscription keys are written out as plain literal text. Because the members are const, their
 * values are copied into referencing code at compile time, so changing a string needs those
 * callers rebuilt. No logic lives here, and nothing ties a key to a value type or a default.
 */
namespace Zaltavan.EC.Settings;

/// <summary>
/// Its Prefix, "EC", is used by every nested class except SmsTencentCloudSettings, which declares
/// its own.
/// </summary>
public static class ECSettings
{
    /// <summary>
    /// Private, yet visible to every nested class. For example,
    /// FaceToFacePay.RegeneratePaymentGuidInterval becomes
    /// "EC.FaceToFacePay.RegeneratePaymentGuidInterval". Renaming the value changes every
    /// interpolated key at once.
    /// </summary>
    private const string Prefix = "EC";
    /// <summary>
    /// Both keys sit under "EC.FaceToFacePay", so they are different strings from the like-named
    /// members of the outer Subscription class below, which sit under "EC.Subscription".
    /// </summary>
    public static class FaceToFacePay
    {
        /// <summary>
        /// 收付款地点最小收款间隔
        /// </summary>
        public const string MinimumPaymentPlacementInterval = $"{Prefix}.FaceToFacePay.MinimumPaymentPlacementInterval";
        /// <summary>
        /// 变更收付款地点收付款标识间隔
        /// </summary>
        public const string RegeneratePaymentGuidInterval = $"{Prefix}.FaceToFacePay.RegeneratePaymentGuidInterval";
    }
    /// <summary>
    /// Groups the SMS switch, signature and template keys. Each key joins Prefix and
    /// SmsSenderPrefix with no extra dot, so Enabled becomes "EC.SmsSender.Enabled".
    /// </summary>
    public static class SmsSender
    {
        /// <summary>
        /// Starts with a dot because the interpolations place it straight after Prefix; without the
        /// dot, keys would read like "ECSmsSender.Enabled". It is public, so code outside this
        /// class can read it too.
        /// </summary>
        public const string SmsSenderPrefix = ".SmsSender";
        /// <summary>
        /// 是否启用短信通知
        /// </summary>
        public const string Enabled = $"{Prefix}{SmsSenderPrefix}.Enabled";
        /// <summary>
        /// 短信签名
        /// </summary>
        public const string SmsSign = $"{Prefix}{SmsSenderPrefix}.SmsSign";
        /// <summary>
        /// Template keys add a literal ".Subscription." segment after SmsSenderPrefix. The
        /// OneTimeOneDay members insert a further ".OneTimeOneDay." segment and drop that word from
        /// the key's tail, so OneTimeOneDayCreatedToSubscriberTemplateId becomes
        /// "EC.SmsSender.Subscription.OneTimeOneDay.CreatedToSubscriberTemplateId". The _ByTimes
        /// suffix, by contrast, stays in the key text as written.
        /// </summary>
        public static class Subscription
        {
            /// <summary>
            /// 订阅创建成功短信（按量）
            /// </summary>
            public const string CreatedToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.CreatedToSubscriberTemplateId";
            /// <summary>
            /// 订阅创建成功短信-付款人（按量）
            /// </summary>
            public const string CreatedToSubscriberContactPersonTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.CreatedToSubscriberContactPersonTemplateId";
            /// <summary>
            /// 单次单日订阅创建成功短信
            /// </summary>
            public const string OneTimeOneDayCreatedToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.OneTimeOneDay.CreatedToSubscriberTemplateId";
            /// <summary>
            /// 单次单日订阅创建成功短信-付款人
            /// </summary>
            public const string OneTimeOneDayCreatedToSubscriberContactPersonTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.OneTimeOneDay.CreatedToSubscriberContactPersonTemplateId";
            /// <summary>
            /// 订阅续费成功短信（按量）
            /// </summary>
            public const string ExtendedToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.ExtendedToSubscriberTemplateId";
            /// <summary>
            /// 订阅续费成功短信-付款人（按量）
            /// </summary>
            public const string ExtendedToSubscriberContactPersonTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.ExtendedToSubscriberContactPersonTemplateId";
            /// <summary>
            /// 订阅创建成功短信（按次）
            /// </summary>
            public const string CreatedToSubscriberTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.CreatedToSubscriberTemplateId_ByTimes";
            /// <summary>
            /// 订阅创建成功短信-付款人（按次）
            /// </summary>
            public const string CreatedToSubscriberContactPersonTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.CreatedToSubscriberContactPersonTemplateId_ByTimes";
            /// <summary>
            /// 订阅续费成功短信（按次）
            /// </summary>
            public const string ExtendedToSubscriberTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.ExtendedToSubscriberTemplateId_ByTimes";
            /// <summary>
            /// 订阅续费成功短信-付款人（按次）
            /// </summary>
            public const string ExtendedToSubscriberContactPersonTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.ExtendedToSubscriberContactPersonTemplateId_ByTimes";
            /// <summary>
            /// 订阅回退续费成功短信
            /// </summary>
            public const string RollbackExtendedToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.RollbackExtendedToSubscriberTemplateId";
            /// <summary>
            /// 订阅回退续费成功短信-付款人
            /// </summary>
            public const string RollbackExtendedToSubscriberContactPersonTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.RollbackExtendedToSubscriberContactPersonTemplateId";
            /// <summary>
            /// 订阅即将到期提醒短信
            /// </summary>
            public const string SubscriptionWillExpireNotifyToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionWillExpireNotifyToSubscriberTemplateId";
            /// <summary>
            /// 订阅即将到期提醒短信 - 监护人
            /// </summary>
            public const string SubscriptionWillExpireNotifyToSubscriberParentsTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionWillExpireNotifyToSubscriberParentsTemplateId";
            /// <summary>
            /// 订阅到期提醒短信
            /// </summary>
            public const string SubscriptionExpiredNotifyToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionExpiredNotifyToSubscriberTemplateId";
            /// <summary>
            /// 订阅到期提醒短信 - 监护人
            /// </summary>
            public const string SubscriptionExpiredNotifyToSubscriberParentsTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionExpiredNotifyToSubscriberParentsTemplateId";
            /// <summary>
            /// Its keys spell out ".Subscription.SubscriptionItem." literally rather than taking
            /// anything from the nesting. For example, ConsumedNotifyToSubscriberTemplateId becomes
            /// "EC.SmsSender.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberTemplateId".
            /// </summary>
            public static class SubscriptionItem
            {
                /// <summary>
                /// 订阅项消费通知短信（按量）
                /// </summary>
                public const string ConsumedNotifyToSubscriberTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberTemplateId";
                /// <summary>
                /// 订阅项消费通知短信 - 监护人（按量）
                /// </summary>
                public const string ConsumedNotifyToSubscriberParentsTemplateId = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberParentsTemplateId";
                /// <summary>
                /// 订阅项消费通知短信（按次）
                /// </summary>
                public const string ConsumedNotifyToSubscriberTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberTemplateId_ByTimes";
                /// <summary>
                /// 订阅项消费通知短信 - 监护人（按次）
                /// </summary>
                public const string ConsumedNotifyToSubscriberParentsTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.ConsumedNotifyToSubscriberParentsTemplateId_ByTimes";
                /// <summary>
                /// 订阅项撤销消费通知短信（按次）
                /// </summary>
                public const string UndoConsumeNotifyToSubscriberTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.UndoConsumeNotifyToSubscriberTemplateId_ByTimes";
                /// <summary>
                /// 订阅项撤销消费通知短信 - 监护人（按次）
                /// </summary>
                public const string UndoConsumeNotifyToSubscriberParentsTemplateId_ByTimes = $"{Prefix}{SmsSenderPrefix}.Subscription.SubscriptionItem.UndoConsumeNotifyToSubscriberParentsTemplateId_ByTimes";
            }
        }
    }
    /// <summary>
    /// Keys for SMS provider connection values such as endpoint, credentials, app id, signature,
    /// extend code and sender id. Unlike the rest of this class, they do not start with "EC".
    /// </summary>
    public static class SmsTencentCloudSettings
    {
        /// <summary>
        /// Shadows the outer Prefix inside this class only, so EndPoint becomes
        /// "Sms.TencentCloud.EndPoint". Removing this line would quietly switch every key here to
        /// the outer form, such as "EC.EndPoint".
        /// </summary>
        private const string Prefix = "Sms.TencentCloud";
        /// <summary>
        /// 终端节点，参考：https://cloud.tencent.com/document/product/382/52071#.E5.8C.97.E4.BA.AC
        /// </summary>
        public const string EndPoint = $"{Prefix}.EndPoint";
        /// <summary>
        /// 默认密钥标识，参考：https://console.cloud.tencent.com/cam/capi
        /// </summary>
        public const string DefaultSecretId = $"{Prefix}.DefaultSecretId";
        /// <summary>
        /// 默认密钥，参考：https://console.cloud.tencent.com/cam/capi
        /// </summary>
        public const string DefaultSecretKey = $"{Prefix}.DefaultSecretKey";
        /// <summary>
        /// 默认的短信应用 ID（SDK AppID）
        /// </summary>
        public const string DefaultSmsSdkAppid = $"{Prefix}.DefaultSmsSdkAppid";
        /// <summary>
        /// 默认短信签名内容
        /// </summary>
        public const string DefaultSign = $"{Prefix}.DefaultSign";
        /// <summary>
        /// 默认的用户的 session 内容
        /// </summary>
        public const string DefaultExtendCode = $"{Prefix}.DefaultExtendCode";
        /// <summary>
        /// 默认的发送者 ID
        /// </summary>
        public const string DefaultSenderId = $"{Prefix}.DefaultSenderId";
    }
    /// <summary>
    /// Mixes literal keys such as "EC.Subscription.AllowOverdraft" with two interpolated ones. Both
    /// forms start with "EC.Subscription." because this class does not redeclare Prefix. Its
    /// MinimumPaymentPlacementInterval is "EC.Subscription.MinimumPaymentPlacementInterval", a
    /// different string from the FaceToFacePay key with the same member name.
    /// ECSettings.Subscription is also a different class from ECSettings.SmsSender.Subscription, so
    /// qualify the path wherever both could be meant.
    /// </summary>
    public static class Subscription
    {
        /// <summary>
        /// 订阅即将到期提醒发送剩余天数
        /// </summary>
        public const string SubscriptionExpireNotifyDayCount = "EC.Subscription.SubscriptionExpireNotifyDayCount";
        /// <summary>
        /// 订阅计费模式
        /// </summary>
        public const string SubscriptionChargingMode = "EC.Subscription.SubscriptionChargingMode";
        /// <summary>
        /// 允许订阅暂停与恢复
        /// </summary>
        public const string AllowSubscriptionInterruptAndRestart = "EC.Subscription.AllowSubscriptionInterruptAndRestart";
        /// <summary>
        /// 开票人信息 - 单位名称或者姓名
        /// </summary>
        public const string BillingLegalName = "EC.Subscription.BillingLegalName";
        /// <summary>
        /// 开票人信息 - 地址
        /// </summary>
        public const string BillingAddress = "EC.Subscription.BillingAddress";
        /// <summary>
        /// 开票人信息 - 税号
        /// </summary>
        public const string BillingTaxVatNo = "EC.Subscription.BillingTaxVatNo";

        /// <summary>
        /// 收付款地点最小收款间隔
        /// </summary>
        public const string MinimumPaymentPlacementInterval = $"{Prefix}.Subscription.MinimumPaymentPlacementInterval";
        /// <summary>
        /// 变更收付款地点收付款标识间隔
        /// </summary>
        public const string RegeneratePaymentGuidInterval = $"{Prefix}.Subscription.RegeneratePaymentGuidInterval";
        /// <summary>
        /// 允许透支
        /// </summary>
        public const string AllowOverdraft = "EC.Subscription.AllowOverdraft";
        /// <summary>
        /// 透支数量
        /// </summary>
        public const string OverdraftCount = "EC.Subscription.OverdraftCount";
        /// <summary>
        /// 课时透支附加费
        /// </summary>
        public const string OverdraftAdditionalFee = "EC.Subscription.OverdraftAdditionalFee";
        /// <summary>
        /// 课时透支附加费类型（True 按百分比计算，False 按金额计算）
        /// </summary>
        public const string OverdraftAdditionalFeeByPercentage = "EC.Subscription.OverdraftAdditionalFeeByPercentage";
    }
}
