/*
 * Distributed event message published under "EC.SubscriptionItem.Consumed". It describes one
 * consumed item: its tenant, subscription, consumer, resource, schedule, prices, consumed and
 * remaining counts, and an SMS flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Subscriptions
{
    [EventName("EC.SubscriptionItem.Consumed")]
    public class SubscriptionItemConsumedEto
    {
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid SubscriptionItemId { get; set; }
        public Guid ConsumerId { get; set; }
        public string Consumer { get; set; }
        public string ResourceName { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
        /// <summary>
        /// State and ConsumingMode serialize as enum names rather than numbers under
        /// System.Text.Json. SubscriptionType has no such converter and follows the serializer's
        /// default.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SubscriptionItemStatus State { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SubscriptionConsumingMode ConsumingMode { get; set; }
        public DateTime? ConsumedDateTime { get; set; }
        /// <summary>
        /// Unlike the entity's nullable StartTime and EndTime, these are non-nullable, so a
        /// publisher mapping an item without times must supply a value itself.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [StringLength(128)]
        public string Location { get; set; }
        [StringLength(512)]
        public string Description { get; set; }
        public decimal? OriginalPrice { get; set; }
        public decimal? Price { get; set; }
        public int? ConsumedCount { get; set; }
        public int? RemainingCount { get; set; }
        public string MeasureUnit { get; set; }
        public bool IsSendSms { get; set; }
    }
}
