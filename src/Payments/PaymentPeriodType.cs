/*
 * Billing periods: monthly, yearly, cycle, and fixed or periodic one-time spans.
 */
namespace Zaltavan.EC.Payments;

public enum PaymentPeriodType
{
    /// <summary>
    /// Members are numbered from 0 in order, so an inserted member renumbers later ones.
    /// </summary>
    Monthly,
    Yearly,
    Cycle,
    OneTime,
    OneTimeWithHour,
    OneTimeWithDay,
    OneTimeWithWeek,
    OneTimeWithMonth,
    OneTimeWith2Month,
    OneTimeWith3Month,
    OneTimeWith4Month,
    OneTimeWith5Month,
    OneTimeWith6Month,
    OneTimeWith7Month,
    OneTimeWith8Month,
    OneTimeWith9Month,
    OneTimeWithYear,
    OneTimeWithPeriodic
}
