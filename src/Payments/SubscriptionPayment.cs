using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Payments;

/// <summary>
/// Represents a subscription payment for course or package services.
/// </summary>
public class SubscriptionPayment : FullAuditedEntity<Guid>, IMultiTenant, IHasConcurrencyStamp
{
    /// <summary>
    /// Gets or sets the tenant identifier for multi-tenancy support.
    /// </summary>
    public virtual Guid? TenantId { get; set; }

    /// <summary>
    /// Gets or sets the subscription identifier.
    /// </summary>
    public Guid SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the resource identifier (course or package ID).
    /// </summary>
    public Guid? ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the app user identifier.
    /// </summary>
    public Guid AppUserId { get; set; }

    /// <summary>
    /// Gets or sets the payment number (订阅编号).
    /// </summary>
    public virtual string? Number { get; set; }

    /// <summary>
    /// Gets or sets the payment description (课程或套餐名称).
    /// </summary>
    public virtual string Description { get; set; } = null!;

    /// <summary>
    /// Gets or sets the payment gateway type (支付方式).
    /// </summary>
    public virtual SubscriptionPaymentGatewayType GatewayType { get; set; }

    /// <summary>
    /// Gets or sets the payment state.
    /// </summary>
    public virtual SubscriptionPaymentStatus PaymentState { get; set; }

    /// <summary>
    /// Gets or sets the payment period type (购买时长类型).
    /// </summary>
    public virtual PaymentPeriodType PaymentPeriodType { get; set; }

    /// <summary>
    /// Gets or sets the amount (购买价格).
    /// </summary>
    public virtual decimal Amount { get; set; }

    /// <summary>
    /// Gets or sets the resource begin date utc time (资源的开始时间).
    /// </summary>
    public virtual DateTime? ResourceBeginDateUtc { get; set; }

    /// <summary>
    /// Gets or sets the resource end date utc time (资源的结束时间).
    /// </summary>
    public virtual DateTime? ResourceEndDateUtc { get; set; }

    /// <summary>
    /// Gets or sets the hour count (购买小时数).
    /// </summary>
    public virtual int? HourCount { get; set; }

    /// <summary>
    /// Gets or sets the day count (购买天数).
    /// </summary>
    public virtual int? DayCount { get; set; }

    /// <summary>
    /// Gets or sets the transaction number (微信返回的交易编号).
    /// </summary>
    public virtual string? TransactionNumber { get; set; }

    /// <summary>
    /// Gets or sets the bill number (微信返回的账单编号).
    /// </summary>
    public virtual string? BillNumber { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the payment is recurring (是否重复订阅).
    /// </summary>
    public virtual bool IsRecurring { get; set; }

    /// <summary>
    /// Gets or sets the payment id.
    /// </summary>
    public virtual Guid? PaymentId { get; set; }

    /// <summary>
    /// Gets or sets the paid time (付款时间).
    /// </summary>
    public virtual DateTime? PaidTime { get; set; }

    /// <summary>
    /// Gets or sets the completion time (完成时间).
    /// </summary>
    public virtual DateTime? CompletionTime { get; set; }

    /// <summary>
    /// Gets or sets the canceled time (取消时间).
    /// </summary>
    public virtual DateTime? CanceledTime { get; set; }

    /// <summary>
    /// Gets or sets the cancellation reason.
    /// </summary>
    public virtual string? CancellationReason { get; set; }

    /// <summary>
    /// Gets or sets the currency.
    /// </summary>
    public virtual string Currency { get; set; } = null!;

    /// <summary>
    /// Gets or sets the discount.
    /// </summary>
    public virtual decimal Discount { get; set; }

    /// <summary>
    /// Gets or sets the actual amount.
    /// </summary>
    public virtual decimal ActualAmount { get; set; }

    /// <summary>
    /// Gets or sets the refund amount.
    /// </summary>
    public virtual decimal RefundAmount { get; set; }

    /// <summary>
    /// Gets or sets the customer remark.
    /// </summary>
    public virtual string? CustomerRemark { get; set; }

    /// <summary>
    /// Gets or sets the staff remark.
    /// </summary>
    public virtual string? StaffRemark { get; set; }

    /// <summary>
    /// Gets or sets the type of the resource payment (资源消费模式：按时间段或按金钱花费).
    /// </summary>
    public virtual ResourcePaymentType ResourcePaymentType { get; set; }

    /// <summary>
    /// Gets or sets the hourly count.
    /// </summary>
    public virtual double? HourlyCount { get; set; }

    /// <summary>
    /// Gets or sets the daily count.
    /// </summary>
    public virtual double? DailyCount { get; set; }

    /// <summary>
    /// Gets or sets the weekly count.
    /// </summary>
    public virtual double? WeeklyCount { get; set; }

    /// <summary>
    /// Gets or sets the monthly count.
    /// </summary>
    public virtual double? MonthlyCount { get; set; }

    /// <summary>
    /// Gets or sets the yearly count.
    /// </summary>
    public virtual double? YearlyCount { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether refundable.
    /// </summary>
    public virtual bool Refundable { get; set; }

    /// <summary>
    /// Gets or sets the refundable reason.
    /// </summary>
    public virtual string? RefundableReason { get; set; }

    /// <summary>
    /// Gets or sets the negative resource begin date utc.
    /// </summary>
    public virtual DateTime? NegativeResourceBeginDateUtc { get; set; }

    /// <summary>
    /// Gets or sets the negative resource end date utc.
    /// </summary>
    public virtual DateTime? NegativeResourceEndDateUtc { get; set; }

    /// <summary>
    /// Gets or sets the subscription count.
    /// </summary>
    public virtual int? SubscriptionCount { get; set; }

    /// <summary>
    /// Gets or sets the concurrency stamp.
    /// </summary>
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Marks this subscription payment as cancelled.
    /// </summary>
    public void SetAsCancelled()
    {
        // Only a pending payment can be cancelled; from Paid, Failed, Completed or an already
        // Cancelled state this call does nothing and raises no error, so callers cannot tell
        // whether the change took effect.
        if (PaymentState == SubscriptionPaymentStatus.PendingPayment)
        {
            PaymentState = SubscriptionPaymentStatus.Cancelled;
        }
    }

    /// <summary>
    /// Marks this subscription payment as failed.
    /// </summary>
    public void SetAsFailed()
    {
        // Unlike the other transitions this one has no guard, so it overwrites any state,
        // including Paid and Completed.
        PaymentState = SubscriptionPaymentStatus.Failed;
    }

    /// <summary>
    /// Marks this subscription payment as paid.
    /// </summary>
    public void SetAsPaid()
    {
        // The move to Paid happens only from PendingPayment; any other state is left as it is
        // without an error. PaidTime is not touched here, so IsPaid stays false until SetPaidTime
        // is called.
        if (PaymentState == SubscriptionPaymentStatus.PendingPayment)
        {
            PaymentState = SubscriptionPaymentStatus.Paid;
        }
    }

    /// <summary>
    /// Marks this subscription payment as completed.
    /// </summary>
    public void SetAsCompleted()
    {
        // Completion requires Paid first, so the order is pending, then paid, then completed; a
        // pending payment given this call stays pending. CompletionTime must be set separately for
        // IsCompleted to report true.
        if (PaymentState == SubscriptionPaymentStatus.Paid)
        {
            PaymentState = SubscriptionPaymentStatus.Completed;
        }
    }

    /// <summary>
    /// Determines the payment period type based on day count.
    /// </summary>
    /// <returns>The payment period type.</returns>
    public PaymentPeriodType GetPaymentPeriodType()
    {
        // Only a DayCount of exactly 30 maps to Monthly; null, 31, 365 or any other value yields
        // Yearly, so a 7-day purchase reports Yearly. This ignores the stored PaymentPeriodType
        // property.
        return DayCount != null && DayCount.Value == 30 
            ? PaymentPeriodType.Monthly 
            : PaymentPeriodType.Yearly;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionPayment"/> class.
    /// </summary>
    public SubscriptionPayment()
    {
        // The parameterless constructor starts every payment in PendingPayment, which is the only
        // state from which SetAsPaid and SetAsCancelled act.
        PaymentState = SubscriptionPaymentStatus.PendingPayment;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionPayment"/> class.
    /// </summary>
    #pragma warning disable CS8618
    public SubscriptionPayment(
        Guid id,
        Guid subscriptionId,
        Guid? resourceId,
        Guid appUserId,
        string number,
        string description,
        SubscriptionPaymentGatewayType gatewayType,
        SubscriptionPaymentStatus paymentState,
        PaymentPeriodType paymentPeriodType,
        decimal amount,
        string transactionNumber,
        string billNumber,
        bool isRecurring,
        string cancellationReason,
        string currency,
        decimal discount,
        decimal actualAmount,
        decimal refundAmount,
        string customerRemark,
        string staffRemark,
        ResourcePaymentType resourcePaymentType,
        bool refundable,
        string refundableReason,
        DateTime? resourceBeginDateUtc = null,
        DateTime? resourceEndDateUtc = null,
        int? hourCount = null,
        int? dayCount = null,
        Guid? paymentId = null,
        DateTime? paidTime = null,
        DateTime? completionTime = null,
        DateTime? canceledTime = null,
        double? hourlyCount = null,
        double? dailyCount = null,
        double? weeklyCount = null,
        double? monthlyCount = null,
        double? yearlyCount = null,
        DateTime? negativeResourceBeginDateUtc = null,
        DateTime? negativeResourceEndDateUtc = null,
        int? subscriptionCount = null)
    {
        // A fresh stamp is generated per constructed instance so optimistic concurrency checks
        // have a value from the first save; the parameterless constructor leaves it unset.
        ConcurrencyStamp = Guid.NewGuid().ToString("N");
        Id = id;

        // Validates the values
        Check.Length(number, nameof(number), 64);
        // Length checks allow null here; only currency is additionally required to be non-null, on
        // the line after the remaining length checks.
        Check.Length(description, nameof(description), 1024);
        Check.Length(transactionNumber, nameof(transactionNumber), 64);
        Check.Length(billNumber, nameof(billNumber), 64);
        Check.Length(cancellationReason, nameof(cancellationReason), 256);
        // Currency is the only string argument rejected when null, so it is checked for null
        // before its length is checked against 32.
        Check.NotNull(currency, nameof(currency));
        Check.Length(currency, nameof(currency), 32);
        Check.Length(customerRemark, nameof(customerRemark), 512);
        Check.Length(staffRemark, nameof(staffRemark), 512);
        Check.Length(refundableReason, nameof(refundableReason), 256);

        Number = number;
        Description = description;
        GatewayType = gatewayType;
        // The passed-in state is taken as is, bypassing the transition rules of the SetAs methods,
        // so a payment can be created already Paid or Completed.
        PaymentState = paymentState;
        PaymentPeriodType = paymentPeriodType;
        // Amount, Discount, ActualAmount and RefundAmount are stored independently; nothing here
        // checks that ActualAmount equals Amount minus Discount or that RefundAmount stays within
        // ActualAmount.
        Amount = amount;
        TransactionNumber = transactionNumber;
        BillNumber = billNumber;
        IsRecurring = isRecurring;
        CancellationReason = cancellationReason;
        Currency = currency;
        Discount = discount;
        ActualAmount = actualAmount;
        RefundAmount = refundAmount;
        CustomerRemark = customerRemark;
        StaffRemark = staffRemark;
        ResourcePaymentType = resourcePaymentType;
        Refundable = refundable;
        RefundableReason = refundableReason;
        ResourceBeginDateUtc = resourceBeginDateUtc;
        ResourceEndDateUtc = resourceEndDateUtc;
        HourCount = hourCount;
        // DayCount also drives GetPaymentPeriodType, which may then disagree with the
        // PaymentPeriodType assigned above.
        DayCount = dayCount;
        PaymentId = paymentId;
        // PaidTime, CompletionTime and CanceledTime are stored without regard to paymentState, so
        // the timestamp-based checks such as IsPaid can differ from PaymentState.
        PaidTime = paidTime;
        CompletionTime = completionTime;
        CanceledTime = canceledTime;
        HourlyCount = hourlyCount;
        DailyCount = dailyCount;
        WeeklyCount = weeklyCount;
        MonthlyCount = monthlyCount;
        YearlyCount = yearlyCount;
        NegativeResourceBeginDateUtc = negativeResourceBeginDateUtc;
        NegativeResourceEndDateUtc = negativeResourceEndDateUtc;
        SubscriptionCount = subscriptionCount;

        // Identifiers are assigned without validation; Guid.Empty is accepted for SubscriptionId
        // and AppUserId.
        SubscriptionId = subscriptionId;
        ResourceId = resourceId;
        AppUserId = appUserId;
    }

    /// <summary>
    /// Sets the payment identifier.
    /// </summary>
    /// <param name="paymentId">The payment identifier.</param>
    public void SetPaymentId(Guid? paymentId) => PaymentId = paymentId;

    /// <summary>
    /// Sets the paid time.
    /// </summary>
    /// <param name="paidTime">The paid time.</param>
    public void SetPaidTime(DateTime? paidTime) => PaidTime = paidTime;

    /// <summary>
    /// Sets the payment status.
    /// </summary>
    /// <param name="paymentStatus">The payment status.</param>
    public void SetPaymentStatus(SubscriptionPaymentStatus paymentStatus) => PaymentState = paymentStatus;

    /// <summary>
    /// Sets the completion time.
    /// </summary>
    /// <param name="completionTime">The completion time.</param>
    public void SetCompletionTime(DateTime? completionTime) => CompletionTime = completionTime;

    /// <summary>
    /// Sets the canceled status.
    /// </summary>
    /// <param name="canceledTime">The canceled time.</param>
    /// <param name="cancellationReason">The cancellation reason.</param>
    public void SetCanceled(DateTime canceledTime, string cancellationReason)
    {
        // Only the timestamp and reason are recorded; PaymentState is not changed, so pair this
        // with SetAsCancelled when the state must also move. The reason is not length-checked
        // here, unlike in the constructor.
        CanceledTime = canceledTime;
        CancellationReason = cancellationReason;
    }

    /// <summary>
    /// Checks if the payment is paid.
    /// </summary>
    /// <returns>True if paid; otherwise, false.</returns>
    public bool IsPaid() => PaidTime.HasValue;

    /// <summary>
    /// Checks if the payment is canceled.
    /// </summary>
    /// <returns>True if canceled; otherwise, false.</returns>
    public bool IsCanceled() => CanceledTime.HasValue;

    /// <summary>
    /// Checks if the payment is completed.
    /// </summary>
    /// <returns>True if completed; otherwise, false.</returns>
    public bool IsCompleted() => CompletionTime.HasValue;

    /// <summary>
    /// Checks if the payment is in progress (not canceled and not completed).
    /// </summary>
    /// <returns>True if in progress; otherwise, false.</returns>
    public bool IsInProgress() => !IsCanceled() && !IsCompleted();

    /// <summary>
    /// Validates that the payment is in progress.
    /// </summary>
    /// <exception cref="PaymentIsInUnexpectedStageException">Thrown when the payment is not in progress.</exception>
    private void CheckIsInProgress()
    {
        // A payment counts as in progress only while neither CanceledTime nor CompletionTime is
        // set, whatever PaymentState holds.
        if (!IsInProgress())
        {
            // Thrown when either CanceledTime or CompletionTime is set, since the in-progress test
            // looks at the timestamps, not at PaymentState.
            throw new PaymentIsInUnexpectedStageException(this.Id);
        }
    }
}
