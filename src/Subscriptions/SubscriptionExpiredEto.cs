/*
 * Distributed event message published under the name "EC.Subscription.Expired". It carries the
 * tenant, student, user and subscription identifiers, their display names, the expiry time and an
 * SMS flag for handlers.
 */
using System;
using Volo.Abp.EventBus;

namespace Zaltavan.EC.Subscriptions
{
    [EventName("EC.Subscription.Expired")]
    public class SubscriptionExpiredEto
    {
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid? StudentId { get; set; }
        public Guid UserId { get; set; }
        public string StudentName { get; set; }
        public string StudentNumber { get; set; }
        public string UserName { get; set; }
        public string ResourceName { get; set; }
        public Guid SubscriptionId { get; set; }
        public DateTime ExpiringDateTime { get; set; }
        public bool IsSendSms { get; set; }
    }
}
