/*
 * Declares the domain service for subscription payments. CreateAsync and UpdateAsync take a
 * payment's whole field list, and the remaining members answer questions that are each scoped by
 * an explicit tenant id. Two serial-number members produce a new number and test whether a given
 * number already exists. Three amount queries total a subscription's payments, the last of them
 * over a date range. IsMinimumPaymentPlacementIntervalValidAsync tests one user against a minimum
 * interval between placed payments.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.Payments;

public interface ISubscriptionPaymentManager : IDomainService
{
    /// <summary>
    /// Parameters are positional and come in long runs of the same type (strings, decimals,
    /// nullable dates), so swapped arguments still compile; named arguments guard against that.
    /// Everything from resourceBeginDateUtc onward is optional and defaults to null.
    /// </summary>
    Task<SubscriptionPayment> CreateAsync(Guid subscriptionId, Guid? resourceId, Guid appUserId, string number, string description, SubscriptionPaymentGatewayType gatewayType, SubscriptionPaymentStatus paymentState, PaymentPeriodType paymentPeriodType, decimal amount, string transactionNumber, string billNumber, bool isRecurring, string cancellationReason, string currency, decimal discount, decimal actualAmount, decimal refundAmount, string customerRemark, string staffRemark, ResourcePaymentType resourcePaymentType, bool refundable, string refundableReason, DateTime? resourceBeginDateUtc = null, DateTime? resourceEndDateUtc = null, int? hourCount = null, int? dayCount = null, Guid? paymentId = null, DateTime? paidTime = null, DateTime? completionTime = null, DateTime? canceledTime = null, double? hourlyCount = null, double? dailyCount = null, double? weeklyCount = null, double? monthlyCount = null, double? yearlyCount = null, DateTime? negativeResourceBeginDateUtc = null, DateTime? negativeResourceEndDateUtc = null, int? subscriptionCount = null);

    /// <summary>
    /// Takes CreateAsync's list after the id of the payment to change, plus an optional
    /// concurrencyStamp at the end, so a field added to one signature belongs in the other too.
    /// </summary>
    Task<SubscriptionPayment> UpdateAsync(Guid id, Guid subscriptionId, Guid? resourceId, Guid appUserId, string number, string description, SubscriptionPaymentGatewayType gatewayType, SubscriptionPaymentStatus paymentState, PaymentPeriodType paymentPeriodType, decimal amount, string transactionNumber, string billNumber, bool isRecurring, string cancellationReason, string currency, decimal discount, decimal actualAmount, decimal refundAmount, string customerRemark, string staffRemark, ResourcePaymentType resourcePaymentType, bool refundable, string refundableReason, DateTime? resourceBeginDateUtc = null, DateTime? resourceEndDateUtc = null, int? hourCount = null, int? dayCount = null, Guid? paymentId = null, DateTime? paidTime = null, DateTime? completionTime = null, DateTime? canceledTime = null, double? hourlyCount = null, double? dailyCount = null, double? weeklyCount = null, double? monthlyCount = null, double? yearlyCount = null, DateTime? negativeResourceBeginDateUtc = null, DateTime? negativeResourceEndDateUtc = null, int? subscriptionCount = null, string? concurrencyStamp = null);

    Task<string> GetNewSerialNumberAsync(Guid? tenantId);

    Task<bool> IsExistingSerialNumberAsync(Guid? tenantId, string number);

    Task<decimal> GetSubscriptionTotalPaymentAmountAsync(Guid? tenantId, Guid subscriptionId);

    Task<decimal> GetSubscriptionCumulativePaymentAmountAsync(Guid? tenantId, Guid subscriptionId);

    /// <summary>
    /// Unlike the two decimal totals, this takes nullable begin and end dates and returns a
    /// SubscriptionPaymentAmountValue.
    /// </summary>
    Task<SubscriptionPaymentAmountValue> GetSubscriptionCurrentCumulativePaymentAmountAsync(Guid? tenantId, Guid subscriptionId, DateTime? beginDate, DateTime? endDate);

    Task<bool> IsMinimumPaymentPlacementIntervalValidAsync(Guid? tenantId, Guid userId);
}
