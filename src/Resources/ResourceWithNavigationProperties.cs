/*
 * Bundles one Resource with its related ResourceType, ResourceCategory and MeasureUnit so they can
 * be returned together.
 */
namespace Zaltavan.EC.Resources;

public class ResourceWithNavigationProperties
{
    public Resource Resource { get; set; }

    public ResourceType ResourceType { get; set; }

    public ResourceCategory ResourceCategory { get; set; }

    public MeasureUnit MeasureUnit { get; set; }

}
