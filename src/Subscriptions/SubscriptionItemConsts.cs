/*
 * Maximum lengths, in characters, for subscription item text fields.
 */
namespace Zaltavan.EC.Subscriptions;

public static class SubscriptionItemConsts
{
    public const int MaxNameLength = 128;
    public const int MaxLocationLength = 128;
    public const int MaxDescriptionLength = 512;
    public const int MaxGroupLength = 64;
    public const int MaxTitleLength = 128;
    public const int MaxUrlLength = 256;
    /// <summary>
    /// Start and end times are kept as strings of at most 32 characters.
    /// </summary>
    public const int MaxStartTimeStrLength = 32;
    public const int MaxEndTimeStrLength = 32;
    public const int MaxClassNamesLength = 128;
}
