/*
 * Manages subscription payment records: it creates and updates them with length checks, issues
 * serial numbers made of a year-month prefix and a sequence, sums paid amounts, and works out how
 * much of a subscription's paid time and money falls inside a date window. The read methods switch
 * the current tenant to the given tenant id before querying, so their repository reads are scoped
 * to that tenant. The window calculation first expands each paid payment's resource period into
 * one entry per day. It then counts those days against the subscription period, may replace the
 * resource's daily price with an average of paid amounts, and totals days, amounts and refundable
 * days for the window from both the day entries and the subscription items. The nested Compare<T>
 * lets the Distinct calls merge elements by delegate-defined equality, and a final check enforces
 * a minimum number of seconds between one user's payments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using System.Data;
using Microsoft.Extensions.Logging;
using Zaltavan.Core;
using Zaltavan.EC.Settings;

namespace Zaltavan.EC.Payments
{
    /// <summary>
    /// CreateAsync and UpdateAsync take the same long field list, so a new payment field has to be
    /// added to both signatures, both validation blocks and the entity constructor or setter list.
    /// </summary>
    public class SubscriptionPaymentManager : DomainService, ISubscriptionPaymentManager
    {
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;
        private readonly Subscriptions.ISubscriptionRepository _subscriptionRepository;
        private readonly Resources.IResourceRepository _resourceRepository;
        private readonly Subscriptions.ISubscriptionItemRepository _subscriptionItemRepository;
        /// <summary>
        /// There are two setting sources: the provider resolves a value for the current context,
        /// while the manager reads a named tenant's value.
        /// IsMinimumPaymentPlacementIntervalValidAsync picks one by whether a tenant id is given.
        /// </summary>
        private readonly Volo.Abp.Settings.ISettingProvider _settingProvider;
        private readonly Volo.Abp.SettingManagement.ISettingManager _settingManager;

        public SubscriptionPaymentManager(ISubscriptionPaymentRepository subscriptionPaymentRepository, Subscriptions.ISubscriptionRepository subscriptionRepository, 
            Resources.IResourceRepository resourceRepository, 
            Subscriptions.ISubscriptionItemRepository subscriptionItemRepository,
            Volo.Abp.Settings.ISettingProvider settingProvider,
            Volo.Abp.SettingManagement.ISettingManager settingManager)
        {
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _subscriptionRepository = subscriptionRepository;
            _resourceRepository = resourceRepository;
            _subscriptionItemRepository = subscriptionItemRepository;
            _settingProvider = settingProvider;
            _settingManager = settingManager;
        }

        /// <summary>
        /// Validates the arguments, then inserts a new payment with an id from GuidGenerator and
        /// returns the inserted entity. Check.Length throws when a string is longer than its
        /// maximum: 64 for the number, transaction and bill numbers, 1024 for the description, 256
        /// for the reasons, 512 for the remarks and 32 for the currency. A minimum of 0 lets these
        /// strings be null or empty. Currency is the only string that is required.
        /// </summary>
        public async Task<SubscriptionPayment> CreateAsync(Guid subscriptionId, Guid? resourceId, Guid appUserId, string number, string description, SubscriptionPaymentGatewayType gatewayType, SubscriptionPaymentStatus paymentState, PaymentPeriodType paymentPeriodType, decimal amount, string transactionNumber, string billNumber, bool isRecurring, string cancellationReason, string currency, decimal discount, decimal actualAmount, decimal refundAmount, string customerRemark, string staffRemark, ResourcePaymentType resourcePaymentType, bool refundable, string refundableReason, DateTime? resourceBeginDateUtc = null, DateTime? resourceEndDateUtc = null, int? hourCount = null, int? dayCount = null, Guid? paymentId = null, DateTime? paidTime = null, DateTime? completionTime = null, DateTime? canceledTime = null, double? hourlyCount = null, double? dailyCount = null, double? weeklyCount = null, double? monthlyCount = null, double? yearlyCount = null, DateTime? negativeResourceBeginDateUtc = null, DateTime? negativeResourceEndDateUtc = null, int? subscriptionCount = null)
        {
            Check.NotNull(subscriptionId, nameof(subscriptionId));
            Check.NotNull(appUserId, nameof(appUserId));
            Check.Length(number, nameof(number), 64, 0);
            Check.Length(description, nameof(description), 1024, 0);
            Check.NotNull(gatewayType, nameof(gatewayType));
            Check.NotNull(paymentState, nameof(paymentState));
            Check.NotNull(paymentPeriodType, nameof(paymentPeriodType));
            Check.Length(transactionNumber, nameof(transactionNumber), 64, 0);
            Check.Length(billNumber, nameof(billNumber), 64, 0);
            Check.Length(cancellationReason, nameof(cancellationReason), 256, 0);
            // Currency is checked twice: first that it is not null, empty or whitespace, then that
            // it fits in 32 characters.
            Check.NotNullOrWhiteSpace(currency, nameof(currency), int.MaxValue, 0);
            Check.Length(currency, nameof(currency), 32, 0);
            Check.Length(customerRemark, nameof(customerRemark), 512, 0);
            Check.Length(staffRemark, nameof(staffRemark), 512, 0);
            Check.NotNull(resourcePaymentType, nameof(resourcePaymentType));
            Check.Length(refundableReason, nameof(refundableReason), 256, 0);

            // The arguments are positional, so their order must match the SubscriptionPayment
            // constructor exactly. Many neighbours share a type (decimal amounts, nullable dates,
            // nullable doubles), so a swap would still compile.
            var subscriptionPayment = new SubscriptionPayment(
             GuidGenerator.Create(),
             subscriptionId, resourceId, appUserId, number,
             description, gatewayType, paymentState, paymentPeriodType,
             amount, transactionNumber, billNumber, isRecurring, cancellationReason,
             currency, discount, actualAmount, refundAmount, customerRemark, staffRemark,
             resourcePaymentType, refundable, refundableReason, resourceBeginDateUtc, resourceEndDateUtc,
             hourCount, dayCount, paymentId, paidTime, completionTime, canceledTime,
             hourlyCount, dailyCount, weeklyCount, monthlyCount, yearlyCount, negativeResourceBeginDateUtc, negativeResourceEndDateUtc, subscriptionCount);

            return await _subscriptionPaymentRepository.InsertAsync(subscriptionPayment);
        }

        /// <summary>
        /// Loads the payment by id, overwrites every field with the arguments and saves it.
        /// Optional parameters are assigned as given, so leaving one at its default null clears the
        /// stored value rather than keeping it. Callers must pass the current values of fields they
        /// do not mean to change. Validation is the same as in CreateAsync.
        /// </summary>
        public async Task<SubscriptionPayment> UpdateAsync(Guid id, Guid subscriptionId, Guid? resourceId, Guid appUserId, string number, string description, SubscriptionPaymentGatewayType gatewayType, SubscriptionPaymentStatus paymentState, PaymentPeriodType paymentPeriodType, decimal amount, string transactionNumber, string billNumber, bool isRecurring, string cancellationReason, string currency, decimal discount, decimal actualAmount, decimal refundAmount, string customerRemark, string staffRemark, ResourcePaymentType resourcePaymentType, bool refundable, string refundableReason, DateTime? resourceBeginDateUtc = null, DateTime? resourceEndDateUtc = null, int? hourCount = null, int? dayCount = null, Guid? paymentId = null, DateTime? paidTime = null, DateTime? completionTime = null, DateTime? canceledTime = null, double? hourlyCount = null, double? dailyCount = null, double? weeklyCount = null, double? monthlyCount = null, double? yearlyCount = null, DateTime? negativeResourceBeginDateUtc = null, DateTime? negativeResourceEndDateUtc = null, int? subscriptionCount = null, string? concurrencyStamp = null)
        {
            Check.NotNull(subscriptionId, nameof(subscriptionId));
            Check.NotNull(appUserId, nameof(appUserId));
            Check.Length(number, nameof(number), 64, 0);
            Check.Length(description, nameof(description), 1024, 0);
            Check.NotNull(gatewayType, nameof(gatewayType));
            Check.NotNull(paymentState, nameof(paymentState));
            Check.NotNull(paymentPeriodType, nameof(paymentPeriodType));
            Check.Length(transactionNumber, nameof(transactionNumber), 64, 0);
            Check.Length(billNumber, nameof(billNumber), 64, 0);
            Check.Length(cancellationReason, nameof(cancellationReason), 256, 0);
            Check.NotNullOrWhiteSpace(currency, nameof(currency), int.MaxValue, 0);
            Check.Length(currency, nameof(currency), 32, 0);
            Check.Length(customerRemark, nameof(customerRemark), 512, 0);
            Check.Length(staffRemark, nameof(staffRemark), 512, 0);
            Check.NotNull(resourcePaymentType, nameof(resourcePaymentType));
            Check.Length(refundableReason, nameof(refundableReason), 256, 0);

            // GetAsync throws when no payment with this id is found, so the method fails before
            // any field is assigned.
            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(id);
            subscriptionPayment.SubscriptionId = subscriptionId;
            subscriptionPayment.ResourceId = resourceId;
            subscriptionPayment.AppUserId = appUserId;
            subscriptionPayment.Number = number;
            subscriptionPayment.Description = description;
            subscriptionPayment.GatewayType = gatewayType;
            subscriptionPayment.PaymentState = paymentState;
            subscriptionPayment.PaymentPeriodType = paymentPeriodType;
            subscriptionPayment.Amount = amount;
            subscriptionPayment.TransactionNumber = transactionNumber;
            subscriptionPayment.BillNumber = billNumber;
            subscriptionPayment.IsRecurring = isRecurring;
            subscriptionPayment.CancellationReason = cancellationReason;
            subscriptionPayment.Currency = currency;
            subscriptionPayment.Discount = discount;
            subscriptionPayment.ActualAmount = actualAmount;
            subscriptionPayment.RefundAmount = refundAmount;
            subscriptionPayment.CustomerRemark = customerRemark;
            subscriptionPayment.StaffRemark = staffRemark;
            subscriptionPayment.ResourcePaymentType = resourcePaymentType;
            subscriptionPayment.Refundable = refundable;
            subscriptionPayment.RefundableReason = refundableReason;

            subscriptionPayment.ResourceBeginDateUtc = resourceBeginDateUtc;
            subscriptionPayment.ResourceEndDateUtc = resourceEndDateUtc;
            subscriptionPayment.HourCount = hourCount;
            subscriptionPayment.DayCount = dayCount;

            subscriptionPayment.PaymentId = paymentId;
            subscriptionPayment.PaidTime = paidTime;
            subscriptionPayment.CompletionTime = completionTime;
            subscriptionPayment.CanceledTime = canceledTime;

            subscriptionPayment.HourlyCount = hourlyCount;
            subscriptionPayment.DailyCount = dailyCount;
            subscriptionPayment.WeeklyCount = weeklyCount;
            subscriptionPayment.MonthlyCount = monthlyCount;
            subscriptionPayment.YearlyCount = yearlyCount;

            subscriptionPayment.NegativeResourceBeginDateUtc = negativeResourceBeginDateUtc;
            subscriptionPayment.NegativeResourceEndDateUtc = negativeResourceEndDateUtc;
            subscriptionPayment.SubscriptionCount = subscriptionCount;

            // A non-null stamp replaces the entity's concurrency stamp before saving. With null,
            // the stamp that was just loaded is kept.
            subscriptionPayment.SetConcurrencyStampIfNotNull(concurrencyStamp);
            return await _subscriptionPaymentRepository.UpdateAsync(subscriptionPayment);
        }


        /// <summary>
        /// Issues the next payment number: a year-month prefix followed by a 7-digit sequence. The
        /// sequence continues from the most recently created numbered payment when that number's
        /// first six characters equal the current prefix, and restarts at 1 otherwise. The loop
        /// then steps past any number already in use. Example: prefix P and latest number P0000042
        /// give P0000043; if P0000043 exists, the loop tries P0000044.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<string> GetNewSerialNumberAsync(Guid? tenantId)
        {
            using (CurrentTenant.Change(tenantId))
            {
                string newSN = string.Empty;
                // Year and month come from Clock.Now and pass through FillZero at widths 4 and 2.
                // The prefix comparison below assumes the result is six characters long.
                string datePrefix = CommonHelper.FillZero(Clock.Now.Year, 4) + CommonHelper.FillZero(Clock.Now.Month, 2);
                string snPrefix = datePrefix;

                // Blank numbers are excluded, and the newest payment by creation time wins, with
                // the number as tie-breaker. The sequence therefore follows the last payment
                // created, not the highest number stored.
                IQueryable<SubscriptionPayment> queryable = (await _subscriptionPaymentRepository.GetQueryableAsync()).Where(sp => !string.IsNullOrWhiteSpace(sp.Number)).OrderByDescending(sp => sp.CreationTime).ThenByDescending(sp => sp.Number);
                var subscriptionPayment = await AsyncExecuter.FirstOrDefaultAsync(queryable);
                if (subscriptionPayment != null)
                {
                    string latestSN = subscriptionPayment.Number;
                    if (!string.IsNullOrEmpty(latestSN))
                    {
                        // The stored number must be at least seven characters long with digits in
                        // its last seven; otherwise Substring or int.Parse throws.
                        int currentNumber = int.Parse(latestSN.Substring((latestSN.Length - 7), 7));
                        // A number from an earlier month resets the counter, so the first number
                        // of each month ends in 0000001.
                        if (latestSN.Substring(0, 6) != datePrefix)
                        {
                            currentNumber = 0;
                        }

                        newSN = snPrefix + CommonHelper.FillZero(currentNumber + 1, 7);
                        // Each round checks the whole tenant for the candidate. currentNumber is
                        // incremented before the rebuild, so the suffix written is always
                        // currentNumber + 1.
                        while (await IsExistingSerialNumberAsync(tenantId, newSN))
                        {
                            currentNumber++;
                            newSN = snPrefix + CommonHelper.FillZero(currentNumber + 1, 7);
                        }
                    }
                    else
                    {
                        newSN = snPrefix + CommonHelper.FillZero(1, 7);
                    }
                }
                else
                {
                    // No numbered payment exists in this tenant yet, so the sequence starts at 1.
                    newSN = snPrefix + CommonHelper.FillZero(1, 7);
                }

                return newSN;
            }
        }

        /// <summary>
        /// Returns true when the repository count for this number, with the first filter argument
        /// left null, is above zero within the given tenant.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<bool> IsExistingSerialNumberAsync(Guid? tenantId, string number)
        {
            using (CurrentTenant.Change(tenantId))
            {
                var duplicated = await _subscriptionPaymentRepository.GetCountAsync(null, number);
                if (duplicated > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sums ActualAmount over the subscription's PAID payments, so negative payments reduce the
        /// total.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<decimal> GetSubscriptionTotalPaymentAmountAsync(Guid? tenantId, Guid subscriptionId)
        {
            using (CurrentTenant.Change(tenantId))
            {
                var queryable = (await _subscriptionPaymentRepository.GetQueryableAsync()).Where(sp => sp.SubscriptionId == subscriptionId && sp.PaymentState == SubscriptionPaymentStatus.PAID);
                return await AsyncExecuter.SumAsync(queryable, sp => sp.ActualAmount);
            }
        }

        /// <summary>
        /// Works like the total above but keeps only positive payments and those negative payments
        /// that carry both negative resource dates. Example: paid amounts of 300, -100 with both
        /// negative dates, and -50 without them give 200. This figure feeds the averaged daily
        /// price in the window calculation.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<decimal> GetSubscriptionCumulativePaymentAmountAsync(Guid? tenantId, Guid subscriptionId)
        {
            using (CurrentTenant.Change(tenantId))
            {
                var queryable = (await _subscriptionPaymentRepository.GetQueryableAsync()).Where(sp => sp.SubscriptionId == subscriptionId && sp.PaymentState == SubscriptionPaymentStatus.PAID &&
                (sp.ActualAmount > 0 || (sp.ActualAmount < 0 && sp.NegativeResourceBeginDateUtc.HasValue && sp.NegativeResourceEndDateUtc.HasValue)));
                return await AsyncExecuter.SumAsync(queryable, sp => sp.ActualAmount);
            }
        }

        /// <summary>
        /// Computes day counts, amounts and remarks for a window from paid payments and from
        /// subscription items. With both dates null, it returns the cumulative amount and the
        /// subscription's full length in days. Otherwise a missing end falls back to the
        /// subscription's date and the window is walked day by day. Everything comes back in one
        /// SubscriptionPaymentAmountValue. The resource's DailyPrice may be overridden for the
        /// calculation and is restored before returning.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<Subscriptions.SubscriptionPaymentAmountValue> GetSubscriptionCurrentCumulativePaymentAmountAsync(Guid? tenantId, Guid subscriptionId, DateTime? beginDate, DateTime? endDate)
        {
            using (CurrentTenant.Change(tenantId))
            {
                Subscriptions.SubscriptionPaymentAmountValue subscriptionPaymentAmountValue = new Subscriptions.SubscriptionPaymentAmountValue();

                #region For new algorithm
                int spanDays = 0;
                int validDays = 0;
                decimal amount = 0;
                var validDaysRemark = string.Empty;

                int refundableDays = 0;
                var refundableDaysRemark = string.Empty;

                int validDaysBySubscriptionItems = 0;
                decimal amountBySubscriptionItems = 0;
                var validDaysRemarkBySubscriptionItems = string.Empty;

                int refundableDaysBySubscriptionItems = 0;
                var refundableDaysRemarkBySubscriptionItems = string.Empty;
                decimal refundableAmountBySubscriptionItems = 0;

                int totalValidDays = 0;
                #endregion

                int cumulativeValidDays = 0;

                // Read here for the price average; the no-window branch reads the same sum again
                // as its amount.
                decimal cumulativeValidPaymentAmount = await GetSubscriptionCumulativePaymentAmountAsync(tenantId, subscriptionId);

                // Both GetAsync calls throw if the subscription or its resource is missing.
                var subscription = await _subscriptionRepository.GetAsync(subscriptionId);
                var resource = await _resourceRepository.GetAsync(subscription.ResourceId);

                #region For new algorithm
                // Saved so the averaged price set further down can be put back on the loaded
                // entity before returning.
                var originalResourceDailyPrice = resource.DailyPrice;
                List<Subscriptions.SubscriptionPaymentValue> spanSPVs = new List<Subscriptions.SubscriptionPaymentValue>();

                // Only PAID payments count, in creation order, and this order becomes the order of
                // entries in the per-day list.
                var queryable = (await _subscriptionPaymentRepository.GetQueryableAsync()).Where(sp => sp.SubscriptionId == subscriptionId && sp.PaymentState == SubscriptionPaymentStatus.PAID).OrderBy(x => x.CreationTime);
                List<SubscriptionPayment> lstSubscriptionPayment = await AsyncExecuter.ToListAsync(queryable);
                var result = new List<SubscriptionPayment>();
                foreach (var sp in lstSubscriptionPayment)
                {
                    if (sp.ResourceEndDateUtc != null)
                    {
                        result.Add(sp);
                    }
                }
                // The latest resource end date among paid payments bounds the cumulative day count
                // below. It stays null when no paid payment has an end date, and then that count
                // is skipped.
                var lastResource = result.OrderByDescending(x => x.ResourceEndDateUtc).FirstOrDefault();
                DateTime? lastResourceEndDateUtc = lastResource?.ResourceEndDateUtc;
                // Expands each payment with both begin and end dates into one entry per day.
                // Positive and zero amounts step forward from begin to end inclusive. Negative
                // amounts step backward, so they need a begin date on or after the end date; one
                // stored the other way round yields no entries. Example: begin D 10:00 and end D+2
                // 10:00 give three entries, while an end of D+2 09:00 gives two, because the step
                // keeps the time of day.
                foreach (var sp in lstSubscriptionPayment)
                {
                    if (sp.ResourceBeginDateUtc != null && sp.ResourceEndDateUtc != null)
                    {
                        if (sp.ActualAmount > 0)
                        {
                            for (var bDate = (DateTime)sp.ResourceBeginDateUtc; bDate <= sp.ResourceEndDateUtc; bDate = bDate.AddDays(1))
                            {
                                // Each entry records the resource's stored daily price, because
                                // the average has not been applied yet. The window totals further
                                // down read resource.DailyPrice directly instead of this field.
                                spanSPVs.Add(new Subscriptions.SubscriptionPaymentValue
                                {
                                    SubscriptionId = sp.SubscriptionId,
                                    TenantId = sp.TenantId,
                                    Amount = sp.Amount,
                                    ActualAmount = sp.ActualAmount,
                                    DailyAmount = resource.DailyPrice,
                                    Date = bDate,
                                    Refundable = sp.Refundable
                                });
                            }
                        }
                        else if (sp.ActualAmount == 0)
                        {
                            for (var bDate = (DateTime)sp.ResourceBeginDateUtc; bDate <= sp.ResourceEndDateUtc; bDate = bDate.AddDays(1))
                            {
                                spanSPVs.Add(new Subscriptions.SubscriptionPaymentValue
                                {
                                    SubscriptionId = sp.SubscriptionId,
                                    TenantId = sp.TenantId,
                                    Amount = sp.Amount,
                                    ActualAmount = sp.ActualAmount,
                                    DailyAmount = resource.DailyPrice,
                                    Date = bDate,
                                    Refundable = sp.Refundable
                                });
                            }
                        }
                        else if (sp.ActualAmount < 0)
                        {
                                // Counts down: begin D+2 and end D yield entries for D+2, D+1 and
                                // D.
                                for (var bDate = (DateTime)sp.ResourceBeginDateUtc; bDate >= sp.ResourceEndDateUtc; bDate = bDate.AddDays(-1))
                                {
                                    spanSPVs.Add(new Subscriptions.SubscriptionPaymentValue
                                    {
                                        SubscriptionId = sp.SubscriptionId,
                                        TenantId = sp.TenantId,
                                        Amount = sp.Amount,
                                        ActualAmount = sp.ActualAmount,
                                        DailyAmount = resource.DailyPrice,
                                        Date = bDate,
                                        Refundable = sp.Refundable
                                    });
                                }
                            
                        }
                    }
                }

                // Counts entries whose calendar date lies in the subscription period: +1 for a
                // positive amount, -1 for a negative one, and nothing for zero. Entries are not
                // deduplicated yet, so two paid payments covering the same day each count.
                if (subscription.SubscriptionBeginDateUtc != null && subscription.SubscriptionEndDateUtc != null)
                {
                    foreach (var spValue in spanSPVs)
                    {
                        if (spValue.Date != null)
                        {
                            // Each calendar date occurs once in this walk, so an entry matches at
                            // most once. The cost is the number of entries times the number of
                            // period days.
                            for (var bDate = (DateTime)subscription.SubscriptionBeginDateUtc; bDate <= subscription.SubscriptionEndDateUtc; bDate = bDate.AddDays(1))
                            {
                                if (spValue.Date.Value.Date == bDate.Date)
                                {
                                    if (spValue.ActualAmount > 0)
                                    {
                                        totalValidDays++;
                                    }
                                    else if(spValue.ActualAmount < 0)
                                    {
                                        totalValidDays--;
                                    }
                                }
                            }
                        }
                    }
                }

                Logger.LogInformation("--lastResourceEndDateUtc:" + lastResourceEndDateUtc);
                // Counts positive entries dated from the subscription begin up to the latest paid
                // resource end. Unlike the total above, negative entries are not subtracted here.
                if (subscription.SubscriptionBeginDateUtc != null && lastResourceEndDateUtc != null)
                {
                    foreach (var spValue in spanSPVs)
                    {
                        if (spValue.Date != null)
                        {
                            for (var bDate = (DateTime)subscription.SubscriptionBeginDateUtc; bDate.CompareTo(lastResourceEndDateUtc) <= 0; bDate = bDate.AddDays(1))
                            {
                                if (spValue.Date.Value.Date == bDate.Date)
                                {
                                    if (spValue.ActualAmount > 0)
                                    {
                                        cumulativeValidDays++;
                                    }
                                }
                            }
                        }
                    }
                }
                
                

                // Replaces the daily price with the cumulative paid amount divided by the
                // cumulative days, rounded to four places with halves away from zero. This happens
                // only when both figures are non-zero and the resource has a price. Example: 1000
                // over 30 days gives 33.3333. From here on, every window amount uses this average.
                if (cumulativeValidDays != 0 && cumulativeValidPaymentAmount != 0 && resource.DailyPrice != null)
                {
                    decimal basePrice = cumulativeValidPaymentAmount / cumulativeValidDays;
                    resource.DailyPrice = Math.Round(basePrice, 4, MidpointRounding.AwayFromZero);
                }
                #endregion

                // With no window, the amount is the cumulative paid amount, and span and valid
                // days are both the subscription length rounded up to whole days; for example,
                // 30.2 days gives 31. Day-entry and item figures stay zero.
                if (beginDate == null && endDate == null)
                {
                    amount = await GetSubscriptionCumulativePaymentAmountAsync(tenantId, subscriptionId);
                    if (subscription.SubscriptionBeginDateUtc != null && subscription.SubscriptionEndDateUtc != null)
                    {
                        TimeSpan span = ((DateTime)subscription.SubscriptionEndDateUtc) - ((DateTime)subscription.SubscriptionBeginDateUtc);
                        spanDays = System.Convert.ToInt32(Math.Ceiling(span.TotalDays));
                        validDays = System.Convert.ToInt32(Math.Ceiling(span.TotalDays));
                    }
                }
                else
                {
                    if (subscription != null)
                    {
                        if (beginDate == null)
                        {
                            if (subscription.SubscriptionBeginDateUtc != null)
                            {
                                beginDate = subscription.SubscriptionBeginDateUtc;
                            }
                        }
                        else if (beginDate != null)
                        {
                            // Supplied dates are converted to UTC. A value whose Kind is Utc is
                            // unchanged, while Local or Unspecified values are treated as local
                            // time. Dates taken from the subscription are used as stored.
                            beginDate = ((DateTime)beginDate).ToUniversalTime();
                        }
                        if (endDate == null)
                        {
                            if (subscription.SubscriptionEndDateUtc != null)
                            {
                                endDate = subscription.SubscriptionEndDateUtc;
                            }
                        }
                        else if (endDate != null)
                        {
                            endDate = ((DateTime)endDate).ToUniversalTime();
                        }


                        // Only when both ends are known is the window walked. If the subscription
                        // lacks the missing date, the else branch totals only refundable verified
                        // items.
                        if (beginDate != null && endDate != null)
                        {
                            Logger.LogInformation("--begin date:" + beginDate + ",--end date:" + endDate);

                            // Drops entries that are equal on tenant, subscription, date, amount
                            // and actual amount, so identical overlapping payments count a day
                            // once; entries that differ in amount stay. Compare hashes by
                            // ToString, so the delegate only compares entries whose ToString
                            // hashes are equal.
                            spanSPVs = spanSPVs.Distinct(new Compare<Subscriptions.SubscriptionPaymentValue>((x, y) =>
                            {
                                if (x != null && y != null)
                                {
                                    if (x.TenantId == y.TenantId && x.SubscriptionId == y.SubscriptionId &&
                                    x.Date == y.Date && x.Amount == y.Amount && x.ActualAmount == y.ActualAmount)
                                    {
                                        return true;
                                    }
                                }

                                return false;
                            })).ToList();

                            foreach (var spv in spanSPVs)
                            {
                                if (spv.Date != null)
                                {
                                    // Matching is by calendar date and includes both ends of the
                                    // window.
                                    for (var date = beginDate.Value; date.CompareTo(endDate.Value) <= 0; date = date.AddDays(1))
                                    {
                                        if (spv.Date.Value.Date == date.Date)
                                        {
                                            // A positive entry adds the current daily price (the
                                            // average, if it was applied) and a + remark; a
                                            // negative entry subtracts it and adds a - remark.
                                            // Example: price 33.3333 with three positive days and
                                            // one negative day gives amount 66.6666 and validDays
                                            // 2.
                                            if (spv.ActualAmount > 0)
                                            {
                                                Logger.LogInformation(subscriptionId + "--matched date:" + spv.Date + "/" + date);
                                                amount += resource.DailyPrice ?? 0;
                                                validDays++;
                                                validDaysRemark += "+" + spv.Date.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                            }
                                            else if (spv.ActualAmount < 0)
                                            {
                                                Logger.LogInformation(subscriptionId + "--matched date (negative):" + spv.Date + "/" + date);
                                                amount += (resource.DailyPrice ?? 0m) * -1m;
                                                validDays--;
                                                validDaysRemark += "-" + spv.Date.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                            }

                                            // A refundable day is counted for any matched
                                            // refundable entry dated on or before the window end,
                                            // whatever the amount's sign, zero included.
                                            if (spv.Date.Value <= endDate.Value && spv.Refundable)
                                            {
                                                refundableDays++;
                                                // Remarks format dates as MM-dd in the server's
                                                // local time, so a remark can show a different day
                                                // than the UTC date that was matched.
                                                refundableDaysRemark += spv.Date.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                            }
                                        }
                                    }
                                }
                            }

                            // Takes items starting inside the window and deduplicates them by
                            // tenant, subscription, start, end and price.
                            var subscriptionItemQueryable = (await _subscriptionItemRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == subscriptionId && x.StartTime >= beginDate.Value && x.StartTime <= endDate.Value).OrderBy(x => x.StartTime);
                            var subscriptionItems = await AsyncExecuter.ToListAsync(subscriptionItemQueryable);
                            subscriptionItems = subscriptionItems.Distinct(new Compare<Subscriptions.SubscriptionItem>((x, y) =>
                            {
                                if (x != null && y != null)
                                {
                                    if (x.TenantId == y.TenantId && x.SubscriptionId == y.SubscriptionId &&
                                    x.StartTime == y.StartTime && x.EndTime == y.EndTime && x.Price == y.Price)
                                    {
                                        return true;
                                    }
                                }

                                return false;
                            })).ToList();

                            // Resource subscriptions drop the window filter and take every item of
                            // the subscription, ordered by CreatorId, with equality on tenant and
                            // subscription only. ASSIGNED items are still matched to the window by
                            // BelongDate below, while VERIFIED items get no date check.
                            if(subscription.SubscriptionType == Subscriptions.SubscriptionType.RESOURCE_SUBSCRIPTION)
                            {
                                var allSubscriptionItemQueryable = (await _subscriptionItemRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == subscriptionId).OrderBy(x => x.CreatorId);
                                subscriptionItems = await AsyncExecuter.ToListAsync(allSubscriptionItemQueryable);
                                subscriptionItems = subscriptionItems.Distinct(new Compare<Subscriptions.SubscriptionItem>((x, y) =>
                                {
                                    if (x != null && y != null)
                                    {
                                        if (x.TenantId == y.TenantId && x.SubscriptionId == y.SubscriptionId)
                                        {
                                            return true;
                                        }
                                    }

                                    return false;
                                })).ToList();
                            }
                            

                            Logger.LogInformation(subscriptionId + " with subscription item count:" + subscriptionItems.Count);

                            foreach (var si in subscriptionItems)
                            {
                                // ASSIGNED items count by BelongDate. A positive amount adds to
                                // the item amount, the valid days and a + remark, and also to the
                                // refundable amount when the item is refundable. A negative amount
                                // subtracts, with a - remark.
                                if (si.ConsumingMode == Subscriptions.SubscriptionConsumingMode.ASSIGNED)
                                {
                                    for (var date = beginDate.Value; date.CompareTo(endDate.Value) <= 0; date = date.AddDays(1))
                                    {
                                        if (si.BelongDate != null && si.BelongDate.Value.Date == date.Date)
                                        {
                                            if (si.Amount > 0)
                                            {
                                                Logger.LogInformation(subscriptionId + "--subscription item matched date:" + si.BelongDate + "/" + date);
                                                amountBySubscriptionItems += (decimal)si.Amount;
                                                validDaysBySubscriptionItems++;
                                                validDaysRemarkBySubscriptionItems += "+" + si.BelongDate.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                                if (si.Refundable)
                                                {
                                                    refundableAmountBySubscriptionItems += (decimal)si.Amount;
                                                }
                                            }
                                            else if (si.Amount < 0)
                                            {
                                                Logger.LogInformation(subscriptionId + "--subscription item matched date (negative):" + si.BelongDate + "/" + date);
                                                amountBySubscriptionItems += (decimal)si.Amount;
                                                validDaysBySubscriptionItems--;
                                                validDaysRemarkBySubscriptionItems += "-" + si.BelongDate.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                            }

                                            // Counts a refundable day when the item's StartTime
                                            // date is on or before the window end, whatever the
                                            // amount's sign. The remark still shows BelongDate.
                                            if (si.StartTime != null && si.StartTime.Value.Date <= endDate.Value && si.Refundable)
                                            {
                                                refundableDaysBySubscriptionItems++;
                                                refundableDaysRemarkBySubscriptionItems += si.BelongDate.Value.ToLocalTime().ToString("MM-dd") + ", ";
                                            }
                                        }
                                    }
                                }

                                // VERIFIED items add only their positive refundable amounts, with
                                // no date check and no day count.
                                if (si.ConsumingMode == Subscriptions.SubscriptionConsumingMode.VERIFIED)
                                {
                                    if (si.Amount > 0)
                                    {
                                        if (si.Refundable)
                                        {
                                            refundableAmountBySubscriptionItems += (decimal)si.Amount;
                                        }
                                    }
                                }
                            }

                            // The span is the window length rounded up to whole days. It can
                            // differ from validDays, which counts matched entries.
                            TimeSpan span = (DateTime)endDate - (DateTime)beginDate;
                            spanDays = System.Convert.ToInt32(Math.Ceiling(span.TotalDays));
                            // Each remark ends in ", ": TrimEnd drops the space and Remove drops
                            // the comma. Example: "+MM-dd, +MM-dd, " becomes "+MM-dd, +MM-dd". An
                            // empty remark is left as it is.
                            if (validDaysRemark.Length > 1)
                            {
                                validDaysRemark = validDaysRemark.TrimEnd().Remove(validDaysRemark.TrimEnd().Length - 1, 1);
                            }
                            if (refundableDaysRemark.Length > 1)
                            {
                                refundableDaysRemark = refundableDaysRemark.TrimEnd().Remove(refundableDaysRemark.TrimEnd().Length - 1, 1);
                            }

                            if (validDaysRemarkBySubscriptionItems.Length > 1)
                            {
                                validDaysRemarkBySubscriptionItems = validDaysRemarkBySubscriptionItems.TrimEnd().Remove(validDaysRemarkBySubscriptionItems.TrimEnd().Length - 1, 1);
                            }
                            if (refundableDaysRemarkBySubscriptionItems.Length > 1)
                            {
                                refundableDaysRemarkBySubscriptionItems = refundableDaysRemarkBySubscriptionItems.TrimEnd().Remove(refundableDaysRemarkBySubscriptionItems.TrimEnd().Length - 1, 1);
                            }
                        }
                        else
                        {
                            // With no usable window, only the positive refundable amounts of
                            // VERIFIED items across all of the subscription's items are summed.
                            // Amounts, days and remarks stay zero or empty.
                            var subscriptionItemQueryable = (await _subscriptionItemRepository.GetQueryableAsync()).Where(x => x.SubscriptionId == subscriptionId).OrderBy(x => x.CreatorId);
                            var subscriptionItems = await AsyncExecuter.ToListAsync(subscriptionItemQueryable);
                            subscriptionItems = subscriptionItems.Distinct(new Compare<Subscriptions.SubscriptionItem>((x, y) =>
                            {
                                if (x != null && y != null)
                                {
                                    if (x.TenantId == y.TenantId && x.SubscriptionId == y.SubscriptionId)
                                    {
                                        return true;
                                    }
                                }

                                return false;
                            })).ToList();

                            foreach (var si in subscriptionItems)
                            {

                                if (si.ConsumingMode == Subscriptions.SubscriptionConsumingMode.VERIFIED)
                                {
                                    if (si.Amount > 0)
                                    {
                                        if (si.Refundable)
                                        {
                                            refundableAmountBySubscriptionItems += (decimal)si.Amount;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                subscriptionPaymentAmountValue.SubscriptionId = subscriptionId;
                subscriptionPaymentAmountValue.TenantId = tenantId;
                subscriptionPaymentAmountValue.Amount = amount;
                // Read before the restore below, so the returned daily price is the averaged one
                // whenever the average was applied.
                subscriptionPaymentAmountValue.ResourceDailyPrice = resource.DailyPrice;
                subscriptionPaymentAmountValue.CumulativeValidDays = cumulativeValidDays;
                subscriptionPaymentAmountValue.TotalValidDays = totalValidDays;
                subscriptionPaymentAmountValue.BeginDate = beginDate;
                subscriptionPaymentAmountValue.EndDate = endDate;
                subscriptionPaymentAmountValue.SpanDays = spanDays;
                subscriptionPaymentAmountValue.ValidDays = validDays;
                subscriptionPaymentAmountValue.ValidDaysRemark = validDaysRemark;
                subscriptionPaymentAmountValue.RefundableDays = refundableDays;
                subscriptionPaymentAmountValue.RefundableDaysRemark = refundableDaysRemark;

                subscriptionPaymentAmountValue.AmountBySubscriptionItems= amountBySubscriptionItems;
                subscriptionPaymentAmountValue.ValidDaysBySubscriptionItems = validDaysBySubscriptionItems;
                subscriptionPaymentAmountValue.ValidDaysRemarkBySubscriptionItems = validDaysRemarkBySubscriptionItems;
                subscriptionPaymentAmountValue.RefundableDaysBySubscriptionItems = refundableDaysBySubscriptionItems;
                subscriptionPaymentAmountValue.RefundableDaysRemarkBySubscriptionItems = refundableDaysRemarkBySubscriptionItems;
                subscriptionPaymentAmountValue.RefundableAmountBySubscriptionItems = refundableAmountBySubscriptionItems;

                // Puts the stored price back on the loaded resource so the override stays local to
                // this call.
                resource.DailyPrice = originalResourceDailyPrice;

                return subscriptionPaymentAmountValue;
            }
        }

        public delegate bool CompareDelegate<T>(T x, T y);

        /// <summary>
        /// Adapts a two-argument delegate to IEqualityComparer for Distinct, and Equals returns
        /// false when no delegate is set. GetHashCode uses the element's ToString hash, and
        /// Distinct only consults Equals for elements with equal hashes, so ToString decides which
        /// elements can be merged at all.
        /// </summary>
        public class Compare<T> : System.Collections.Generic.IEqualityComparer<T>
        {
            private CompareDelegate<T> _compare;

            public Compare(CompareDelegate<T> d)
            {
                _compare = d;
            }

            public bool Equals(T x, T y)
            {
                return (_compare != null && _compare(x, y));
            }

            public int GetHashCode(T obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Returns true when the user may place another payment, which requires the
        /// MinimumPaymentPlacementInterval setting, in seconds, to have passed since the user's
        /// most recently created payment. A missing or zero setting, or no earlier payment, allows
        /// it. Example: with an interval of 60, a last payment 45 seconds ago gives false, and
        /// exactly 60 seconds also gives false because the comparison is strict.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<bool> IsMinimumPaymentPlacementIntervalValidAsync(Guid? tenantId, Guid userId)
        {
            int? minimumPaymentPlacementInterval = 0;
            string setting;
            // With a tenant id, reads that tenant's value through the setting manager; without
            // one, the provider resolves it for the current context. This read happens before the
            // tenant switch below.
            if (tenantId.HasValue)
            {
                setting = await _settingManager.GetOrNullForTenantAsync(ECSettings.Subscription.MinimumPaymentPlacementInterval, (Guid)tenantId);
                // A null setting string leaves the interval null; otherwise To<int> converts the
                // text to an integer.
                minimumPaymentPlacementInterval = setting?.To<int>();
            }
            else
            {
                setting = await _settingProvider.GetOrNullAsync(ECSettings.Subscription.MinimumPaymentPlacementInterval);
                minimumPaymentPlacementInterval = setting?.To<int>();
            }

            if ((minimumPaymentPlacementInterval == 0) || (minimumPaymentPlacementInterval == null))
            {
                return true;
            }
            using (CurrentTenant.Change(tenantId))
            {
                // Looks at the user's latest payment within the given tenant, whatever its state.
                var queryable = (await _subscriptionPaymentRepository.GetQueryableAsync()).Where(sp => sp.AppUserId == userId).OrderByDescending(sp => sp.CreationTime);
                var subscriptionPayment = await AsyncExecuter.FirstOrDefaultAsync(queryable);
                if (subscriptionPayment == null)
                {
                    return true;
                }

                double span = (Clock.Now - subscriptionPayment.CreationTime).TotalSeconds;
                double interval = minimumPaymentPlacementInterval ?? 0;
                return span > interval;
            }
        }
    }
}
