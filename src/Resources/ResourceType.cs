/*
 * Holds a tenant-scoped, fully audited resource type with an IsMustBeSubscribed flag and a display
 * order. The constructor checks the name and text lengths, then stores the values.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Resources;

public class ResourceType : FullAuditedEntity<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }
    public virtual string Name { get; set; }    
    public virtual string DisplayName { get; set; }
    public virtual string Alias { get; set; }
    public virtual string Description { get; set; }  
    public virtual bool IsMustBeSubscribed { get; set; }
    public virtual int DisplayOrder { get; set; }
    public ResourceType()
    {
    }

    public ResourceType(
        Guid id,
        string name,
        string displayName,
        string alias,
        string description,
        bool isMustBeSubscribed,
        int displayOrder)
    {
        Id = id;
        // Same limits as ResourceCategory: 64 for name, display name and alias, and 128 for
        // description. Only name must be non-null, and whitespace names pass.
        Check.NotNull(name, nameof(name));
        Check.Length(name, nameof(name), 64);
        Check.Length(displayName, nameof(displayName), 64);
        Check.Length(alias, nameof(alias), 64);
        Check.Length(description, nameof(description), 128);
        Name = name;
        DisplayName = displayName;
        Alias = alias;
        Description = description;
        IsMustBeSubscribed = isMustBeSubscribed;
        DisplayOrder = displayOrder;
    }
}
