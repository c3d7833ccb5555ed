/*
 * Holds a tenant-scoped, audited category record with an optional ParentId that defaults to null.
 * The constructor enforces a non-null name and length limits before storing the values.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Zaltavan.EC.Resources;
public class ResourceCategory : AuditedEntity<Guid>, IMultiTenant
{
    public virtual Guid? TenantId { get; set; }
    public virtual string Name { get; set; }    
    public virtual string DisplayName { get; set; }
    public virtual string Alias { get; set; }
    public virtual string Description { get; set; }  
    public virtual int DisplayOrder { get; set; }
    public virtual Guid? ParentId { get; set; }

    public ResourceCategory()
    {
    }

    public ResourceCategory(
        Guid id,
        string name,
        string displayName,
        string alias,
        string description, 
        int displayOrder, 
        Guid? parentId = null)
    {
        Id = id;
        // Limits are tighter than Resource's: 64 for name, display name and alias, and 128 for
        // description. Null values other than name pass.
        Check.NotNull(name, nameof(name));
        Check.Length(name, nameof(name), 64);
        Check.Length(displayName, nameof(displayName), 64);
        Check.Length(alias, nameof(alias), 64);
        Check.Length(description, nameof(description), 128);
        Name = name;
        DisplayName = displayName;
        Alias = alias;
        Description = description;
        DisplayOrder = displayOrder;
        ParentId = parentId;
    }
}
