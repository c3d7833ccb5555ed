/*
 * An event payload with a fixed bus name describing an undo-consume change to a subscription item.
 * It carries tenant, consumer, resource, schedule, price and count data, plus an SMS flag, for any
 * handler of that event.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions
{
    /// <summary>
    /// The explicit name, not the class name, identifies the event on the bus, so renaming the
    /// class does not change what subscribers match.
    /// </summary>
    [EventName("EC.SubscriptionItem.UndoConsume")]
    public class SubscriptionItemUndoConsumeEto
    {
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }

        public Guid SubscriptionId { get; set; }

        public Guid SubscriptionItemId { get; set; }

        public Guid ConsumerId { get; set; }
        public string Consumer { get; set; }
        public string ResourceName { get; set; }
        
        /// <summary>
        /// Unlike State and ChangeReason, this enum has no converter, so System.Text.Json writes it
        /// as a number.
        /// </summary>
        public SubscriptionType SubscriptionType { get; set; }

        [JsonConverter( typeof(JsonStringEnumConverter))]
        public SubscriptionItemStatus State { get; set; }
        
        [JsonConverter( typeof(JsonStringEnumConverter))]
        public virtual SubscriptionItemChangeReason ChangeReason { get; set; }

        public virtual DateTime ChangedTime { get; set; }

        public virtual DateTime? PlannedTime { get; set; }

        public virtual DateTime? ReplannedTime { get; set; }

        public DateTime ConsumedDateTime { get; set; }
        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        /// <summary>
        /// These length attributes only take effect where data-annotation validation runs.
        /// Assigning a longer string directly is not blocked.
        /// </summary>
        [StringLength(128)]
        public string Location { get; set; }

        [StringLength(512)]
        public string Description { get; set; }

        [StringLength(256)]
        public virtual string Remark { get; set; }

        public decimal? OriginalPrice { get; set; }
        public decimal? Price { get; set; }
        public int? ConsumedCount { get; set; }

        public int? UndoConsumeCount { get; set; }

        public int? RemainingCount { get; set; }

        public string MeasureUnit { get; set; }

        public bool IsSendSms { get; set; }

    }
}
