using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.FaceToFacePays;

/// <summary>
/// A face to face payment is a payment order for offline confirmation. Kind of like a paper check in real world.
/// </summary>
public class FaceToFacePay : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }
    /// <summary>
    /// Payment number for displaying and tracing.
    /// </summary>
    public virtual string Number { get; set; }

    /// <summary>
    /// An amount of money that should be paid
    /// </summary>
    public virtual decimal Amount { get; set; }

    /// <summary>
    /// Amount that has been refunded, if any.
    /// </summary>
    public virtual decimal? RefundedAmount { get; set; }

    /// <summary>
    /// Payment currency. ISO currency code.
    /// </summary>
    public virtual string Currency { get; set; }

    /// <summary>
    /// Current state of this payment
    /// </summary>
    public virtual PaymentStatus State { get; set; }

    /// <summary>
    /// This payment is paid by which user. Displaying only.
    /// </summary>
    public virtual string Payer { get; set; }

    /// <summary>
    /// A note to the payer
    /// </summary>
    public virtual string NoteToPayer { get; set; }

    /// <summary>
    /// Which payment method will be/was used to accept this offline payment.
    /// </summary>
    public virtual Guid? PaymentMethodId { get; set; }

    /// <summary>
    /// Payment method name of the payment method used.
    /// </summary>
    public virtual string PaymentMethodName { get; set; }

    /// <summary>
    /// If any failure occurred, a simple form of a failure code.
    /// </summary>
    public virtual string FailureCode { get; set; }

    /// <summary>
    /// If any failure occurred, a more detailed reason/message of the failure.
    /// </summary>
    public virtual string FailureMessage { get; set; }

    /// <summary>
    /// Payment description
    /// </summary>
    public virtual string Description { get; set; }

    /// <summary>
    /// Return URL
    /// </summary>
    public virtual string ReturnUrl { get; set; }

    /// <summary>
    /// Cancel URL
    /// </summary>
    public virtual string CancelUrl { get; set; }
    /// <summary>
    /// If this payment is an App User related.
    /// </summary>
   
    public Guid? AppUserId { get; set; }

    /// <summary>
    /// Leaves every property at its default and skips the length checks in the other constructor.
    /// </summary>
    public FaceToFacePay()
    {
    }

    /// <summary>
    /// AppUserId and TenantId are not set here, so callers must assign them after construction.
    /// RefundedAmount and PaymentMethodId default to null.
    /// </summary>
    public FaceToFacePay(Guid id, 
        string number, 
        decimal amount, 
        string currency,
        PaymentStatus state,
        string payer,
        string noteToPayer,
        string paymentMethodName,
        string failureCode,
        string failureMessage,
        string description,
        string returnUrl,
        string cancelUrl,
        decimal? refundedAmount = null,
        Guid? paymentMethodId = null)
    {
        // Id is assigned before the checks, so it is already set on the instance even if a check
        // throws.
        Id = id;
        // Number is the only required string. The other strings may be null and are only capped in
        // length.
        Check.NotNull(number, nameof(number));
        Check.Length(number, nameof(number), 128);
        // Currency and failure code allow up to 32 characters. Number, payer, method name and
        // failure message allow up to 128. The remaining text fields allow up to 256.
        Check.Length(currency, nameof(currency), 32);
        Check.Length(payer, nameof(payer), 128);
        Check.Length(noteToPayer, nameof(noteToPayer), 256);
        Check.Length(paymentMethodName, nameof(paymentMethodName), 128);
        Check.Length(failureCode, nameof(failureCode), 32);
        Check.Length(failureMessage, nameof(failureMessage), 128);
        Check.Length(description, nameof(description), 256);
        Check.Length(returnUrl, nameof(returnUrl), 256);
        Check.Length(cancelUrl, nameof(cancelUrl), 256);

        // Properties are assigned only after every check has passed, so an over-long value leaves
        // them unset.
        Number = number;
        Amount = amount;
        Currency = currency;
        State = state;
        Payer = payer;
        NoteToPayer = noteToPayer;
        PaymentMethodName = paymentMethodName;
        FailureCode = failureCode;
        FailureMessage = failureMessage;
        Description = description;
        ReturnUrl = returnUrl;
        CancelUrl = cancelUrl;
        RefundedAmount = refundedAmount;
        PaymentMethodId = paymentMethodId;
    }
}
