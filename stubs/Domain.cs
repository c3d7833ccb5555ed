// Stand-in for ABP's Volo.Abp.Ddd.Domain (entities, auditing, value objects, domain services),
// which no registry here serves. Written from how src/ calls it.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity<TKey>
    {
        TKey Id { get; }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public override string ToString()
        {
            // ABP's Entity<TKey> prefixes the type name with "ENTITY: " in this text; this stub
            // prints the bare name.
            return $"[{GetType().Name}] Id = {Id}";
        }
    }

    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    public interface IAuditedObject
    {
        DateTime CreationTime { get; set; }
        Guid? CreatorId { get; set; }
        DateTime? LastModificationTime { get; set; }
        Guid? LastModifierId { get; set; }
    }

    public interface IHasDeletionTime : ISoftDelete
    {
        new bool IsDeleted { get; set; }
        DateTime? DeletionTime { get; set; }
        Guid? DeleterId { get; set; }
    }

    public abstract class AuditedEntity<TKey> : Entity<TKey>, IAuditedObject
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }

        protected AuditedEntity()
        {
        }

        protected AuditedEntity(TKey id) : base(id)
        {
        }
    }

    public abstract class FullAuditedEntity<TKey> : AuditedEntity<TKey>, IHasDeletionTime
    {
        public virtual bool IsDeleted { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
        public virtual Guid? DeleterId { get; set; }

        protected FullAuditedEntity()
        {
        }

        protected FullAuditedEntity(TKey id) : base(id)
        {
        }
    }

    /// <summary>
    /// Unlike ABP's aggregate roots, this stub has no ExtraProperties and collects no local or
    /// distributed events.
    /// </summary>
    public abstract class FullAuditedAggregateRoot<TKey> : FullAuditedEntity<TKey>, IHasConcurrencyStamp
    {
        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

        protected FullAuditedAggregateRoot()
        {
        }

        protected FullAuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp
{
    using Volo.Abp.Domain.Entities;

    public static class ConcurrencyStampExtensions
    {
        /// <summary>
        /// Puts the stamp the caller read onto the entity; the store then refuses the update when
        /// the stored stamp differs.
        /// </summary>
        public static void SetConcurrencyStampIfNotNull(this IHasConcurrencyStamp entity, string concurrencyStamp)
        {
            if (!concurrencyStamp.IsNullOrEmpty())
            {
                entity.ConcurrencyStamp = concurrencyStamp;
            }
        }
    }
}

namespace Volo.Abp.Domain.Values
{
    public abstract class ValueObject
    {
        protected abstract IEnumerable<object> GetAtomicValues();
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    /// <summary>
    /// Base of the domain services. Microsoft's container does no property injection, so the stand-in
    /// module hands each instance its service provider, from which these members are read.
    /// </summary>
    public abstract class DomainService : IDomainService
    {
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Each access resolves again and throws when no IGuidGenerator is registered; ABP's
        /// DomainService resolves through LazyServiceProvider, caches, and falls back to
        /// SimpleGuidGenerator.
        /// </summary>
        protected IGuidGenerator GuidGenerator => ServiceProvider.GetRequiredService<IGuidGenerator>();

        protected IClock Clock => ServiceProvider.GetRequiredService<IClock>();

        protected ICurrentTenant CurrentTenant => ServiceProvider.GetRequiredService<ICurrentTenant>();

        protected IAsyncQueryableExecuter AsyncExecuter => ServiceProvider.GetRequiredService<IAsyncQueryableExecuter>();

        protected ILogger Logger => ServiceProvider.GetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;
    }
}
