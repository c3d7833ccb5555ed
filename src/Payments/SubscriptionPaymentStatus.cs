namespace Zaltavan.EC.Payments;

/// <summary>
/// State of a subscription payment order. Confirmed is another name of PendingPayment, and PAID of
/// Paid: a new order waits as PendingPayment (Confirmed to the payment handlers), and SetAsPaid moves
/// it to Paid, which the totals read as PAID.
/// </summary>
public enum SubscriptionPaymentStatus
{
    PendingPayment = 0,
    Confirmed = PendingPayment,
    Paid = 1,
    PAID = Paid,
    Cancelled = 2,
    Failed = 3,
    Completed = 4
}
