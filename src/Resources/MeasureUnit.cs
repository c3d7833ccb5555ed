/*
 * Declares an audited, multi-tenant entity describing a unit of measure by name, display name,
 * alias, description and display order. The parameterless constructor leaves every property at its
 * default. The parameterized one validates the text fields before it assigns anything, so a unit
 * built through it always satisfies those limits.
 */
namespace Zaltavan.EC.Resources;

using System;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using Volo.Abp;
using JetBrains.Annotations;

public class MeasureUnit:AuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// 租户id
    /// </summary>
    public virtual Guid? TenantId { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public virtual string Name { get; set; }
    /// <summary>
    /// 显示名
    /// </summary>
    public virtual string DisplayName { get; set; }
    /// <summary>
    /// 别名
    /// </summary>
    public virtual string Alias { get; set; }
    /// <summary>
    /// 描述
    /// </summary>
    public virtual string Description { get; set; }
    /// <summary>
    /// 显示顺序
    /// </summary>
    public virtual int DisplayOrder { get; set; }

    public MeasureUnit()
    {

    }
    public MeasureUnit(
        Guid id,
        string name,
        string displayName,
        string alias,
        string description,
        int displayOrder)
    {
        Id = id;
        // Only name is null-checked. Display name and alias are capped at 64 characters and
        // description at 128, so an over-long value throws before any property is set.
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
    }
}
