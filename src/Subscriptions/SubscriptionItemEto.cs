/*
 * Distributed entity event payload that mirrors SubscriptionItem member for member, including the
 * unstored PreviousState. It leaves out the audit fields, the concurrency stamp and the
 * extra-property bag. It derives from ABP's EntityEto<Guid>, which supplies the id. Because names,
 * types and nullability match the entity, the payload can be filled by name-based mapping.
 */
using System;
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Zaltavan.EC.Subscriptions
{
    public class SubscriptionItemEto : EntityEto<Guid>
    {
        public virtual Guid? TenantId { get; set; }
        public virtual string Name { get; set; }
        public virtual Guid ConsumerId { get; set; }
        public virtual SubscriptionItemStatus State { get; set; }
        /// <summary>
        /// With State and PreviousState both in the payload, a receiver can compare them to tell
        /// which status transition happened. PreviousState stays null when no earlier status was
        /// captured.
        /// </summary>
        public virtual SubscriptionItemStatus? PreviousState { get; set; }
        public virtual SubscriptionConsumingMode ConsumingMode { get; set; }
        public virtual DateTime? PlannedDateTime { get; set; }
        public virtual DateTime? ConsumedDateTime { get; set; }
        public virtual long RemindTimeSpan { get; set; }
        public virtual DateTime? StartTime { get; set; }
        public virtual DateTime? EndTime { get; set; }
        public virtual bool IsAllDayEvent { get; set; }
        public virtual string Location { get; set; }
        public virtual string Description { get; set; }

        public virtual string Group { get; set; }
        public virtual decimal? OriginalPrice { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual string Title { get; set; }
        public virtual string Url { get; set; }
        /// <summary>
        /// These strings have no initializers, unlike their entity counterparts, so they are null
        /// unless the mapping copies a value.
        /// </summary>
        public virtual string StartTimeStr { get; set; }
        public virtual string EndTimeStr { get; set; }
        public virtual string ClassNames { get; set; }

        public virtual bool Editable { get; set; }
        public virtual bool StartEditable { get; set; }
        public virtual bool DurationEditable { get; set; }
        public virtual bool ResourceEditable { get; set; }
        public virtual bool Refundable { get; set; }
        public virtual DateTime? BelongDate { get; set; }

        /// <summary>
        /// 负净值归属日期，根据业务学员必须在支付后至该日期前确认开通，否则该项目被认为作废
        /// </summary>
        public virtual DateTime? NegativeBelongDate { get; set; }

        /// <summary>
        /// 当初支付时的价格
        /// </summary>
        public virtual decimal? InitialPrice { get; set; }

        /// <summary>
        /// 实际实际应付的价格
        /// </summary>
        public virtual decimal? Amount { get; set; }

        /// <summary>
        /// 退款金额不能大于应付实付的金额
        /// </summary>
        public virtual decimal? RefundAmount { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public virtual decimal? ConsumedAmount { get; set; }
        /// <summary>
        /// The members from here on keep the entity's exact names and types, so renaming one on
        /// either side breaks name-based copying between them.
        /// </summary>
        public virtual SubscriptionItemType SubscriptionItemType { get; set; }
        public virtual DateTime? ValidDate { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid? SubscriptionPaymentId { get; set; }
        public Guid? ResourceId { get; set; }
        public Guid? ResourceCategoryId { get; set; }
        public Guid? ResourceTypeId { get; set; }
    }
}
