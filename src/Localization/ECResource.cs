namespace Zaltavan.EC.Localization;

/// <summary>
/// The module's localization resource; its texts are in ECResource.resx and its culture files.
/// </summary>
public class ECResource
{
}
