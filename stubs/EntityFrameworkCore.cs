// Stand-in for ABP's Volo.Abp.EntityFrameworkCore, Volo.Abp.Domain.Repositories, Volo.Abp.Uow and
// Volo.Abp.Linq, which no registry here serves. Written from how src/ calls them; the work is handed
// on to the served EF Core on SQLite.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Domain.Entities
{
    /// <summary>
    /// Unlike ABP's exception, this one keeps no EntityType or Id property; both appear only in the
    /// message.
    /// </summary>
    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    /// <summary>
    /// Repository over one DbContext. Inside a unit of work it uses that unit's DbContext and saves
    /// when the unit completes (or at once with autoSave); outside any unit of work every call saves
    /// at once.
    /// </summary>
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
        where TDbContext : AbpDbContext<TDbContext>
        where TEntity : class, IEntity<TKey>
    {
        protected IServiceProvider ServiceProvider { get; }

        public EfCoreRepository(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected virtual Task<TDbContext> GetDbContextAsync()
        {
            var unitOfWork = ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Current as UnitOfWork;
            // ABP throws when no unit of work is running; this stub instead builds a DbContext for
            // the single call.
            return Task.FromResult(unitOfWork != null
                ? unitOfWork.GetOrAddDbContext<TDbContext>()
                : AbpDbContext<TDbContext>.Create(ServiceProvider, null));
        }

        protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

        public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            var entity = Expression.Parameter(typeof(TEntity));
            var byId = Expression.Lambda<Func<TEntity, bool>>(
                Expression.Equal(Expression.Property(entity, nameof(IEntity<TKey>.Id)), Expression.Constant(id, typeof(TKey))), entity);
            // includeDetails is ignored here, so no navigation properties are loaded; ABP applies
            // the entity's configured WithDetails includes when it is true.
            return await (await GetDbSetAsync()).FirstOrDefaultAsync(byId, cancellationToken)
                   ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // As in GetAsync, includeDetails has no effect in this stub, unlike ABP.
            return await (await GetDbSetAsync()).Where(predicate).ToListAsync(cancellationToken);
        }

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // EF Core gives a Guid key left empty a new value when the entity is added.
            var dbContext = await GetDbContextAsync();
            // ABP's repository first fills an empty Guid Id from IGuidGenerator; this stub never
            // calls it.
            await dbContext.Set<TEntity>().AddAsync(entity, cancellationToken);
            await SaveAsync(dbContext, autoSave, cancellationToken);
            return entity;
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            if (dbContext.Entry(entity).State == EntityState.Detached)
            {
                dbContext.Update(entity);
            }

            await SaveAsync(dbContext, autoSave, cancellationToken);
            return entity;
        }

        public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await DeleteManyAsync(new[] { entity }, autoSave, cancellationToken);
        }

        public virtual async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.RemoveRange(entities);
            await SaveAsync(dbContext, autoSave, cancellationToken);
        }

        protected static async Task SaveAsync(TDbContext dbContext, bool autoSave, CancellationToken cancellationToken)
        {
            if (autoSave || dbContext.UnitOfWork == null)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    using Volo.Abp.Domain.Repositories;
    using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

    /// <summary>The one open SQLite connection that every DbContext of the application shares.</summary>
    public sealed class AbpDbConnectionHolder : IDisposable
    {
        public AbpDbConnectionHolder(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
            Connection.Open();
        }

        public DbConnection Connection { get; }

        /// <summary>The transaction of the transactional unit of work now running, if any.</summary>
        public DbTransaction ActiveTransaction { get; set; }

        public void Dispose() => Connection.Dispose();
    }

    /// <summary>Which entity types publish EntityCreated/Updated/DeletedEto, and as which Eto.</summary>
    public class AbpDistributedEntityEventOptions
    {
        public Dictionary<Type, Type> EtoMappings { get; } = new();

        /// <summary>
        /// This stub publishes entity events for every mapped type; ABP also requires the type in
        /// AutoEventSelectors and falls back to a generic EntityEto for selected types without a
        /// mapping.
        /// </summary>
        public void Map<TEntity, TEntityEto>() => EtoMappings[typeof(TEntity)] = typeof(TEntityEto);
    }

    /// <summary>
    /// Registered by convention; a unit of work takes its DbContext from its own scope, and a call
    /// outside any unit of work gets one of its own.
    /// </summary>
    public abstract class AbpDbContext<TDbContext> : DbContext, ITransientDependency where TDbContext : DbContext
    {
        private readonly List<(Type EventType, object Entity, Type EtoType)> _entityChanges = new();

        protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
        }

        public IServiceProvider ServiceProvider { get; private set; }

        public UnitOfWork UnitOfWork { get; private set; }

        protected Guid? CurrentTenantId => ServiceProvider?.GetRequiredService<ICurrentTenant>().Id;

        public static TDbContext Create(IServiceProvider serviceProvider, UnitOfWork unitOfWork)
        {
            var dbContext = unitOfWork != null
                ? serviceProvider.GetRequiredService<TDbContext>()
                : ActivatorUtilities.CreateInstance<TDbContext>(serviceProvider);
            var abpDbContext = (AbpDbContext<TDbContext>)(object)dbContext;
            abpDbContext.ServiceProvider = serviceProvider;
            abpDbContext.UnitOfWork = unitOfWork;
            var transaction = serviceProvider.GetRequiredService<AbpDbConnectionHolder>().ActiveTransaction;
            if (transaction != null)
            {
                dbContext.Database.UseTransaction(transaction);
            }

            return dbContext;
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);
            configurationBuilder.Properties<ExtraPropertyDictionary>().HaveConversion<ExtraPropertiesValueConverter, ExtraPropertiesValueComparer>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
            {
                typeof(AbpDbContext<TDbContext>).GetMethod(nameof(ConfigureBaseProperties), BindingFlags.Instance | BindingFlags.NonPublic)!
                    .MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
            }
        }

        private void ConfigureBaseProperties<TEntity>(ModelBuilder modelBuilder) where TEntity : class
        {
            var builder = modelBuilder.Entity<TEntity>();
            if (typeof(IHasConcurrencyStamp).IsAssignableFrom(typeof(TEntity)))
            {
                builder.Property(nameof(IHasConcurrencyStamp.ConcurrencyStamp)).IsConcurrencyToken().HasMaxLength(40);
            }

            var isSoftDelete = typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity));
            var isMultiTenant = typeof(IMultiTenant).IsAssignableFrom(typeof(TEntity));
            // These filters are fixed here; ABP's can be switched off through IDataFilter, which
            // this stub never consults, so only EF Core's IgnoreQueryFilters bypasses them.
            if (isSoftDelete && isMultiTenant)
            {
                builder.HasQueryFilter(e => !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted)) && EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId);
            }
            else if (isMultiTenant)
            {
                builder.HasQueryFilter(e => EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId);
            }
            else if (isSoftDelete)
            {
                builder.HasQueryFilter(e => !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted)));
            }
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            ApplyAbpConcepts();
            // ABP wraps a DbUpdateConcurrencyException from this call into
            // AbpDbConcurrencyException; this stub lets it propagate unchanged.
            var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            var changes = _entityChanges.ToList();
            _entityChanges.Clear();
            foreach (var (eventType, entity, etoType) in changes)
            {
                var eto = ServiceProvider.GetRequiredService<IObjectMapper>().Map(entity.GetType(), etoType, entity);
                var eventData = Activator.CreateInstance(eventType.MakeGenericType(etoType), eto)!;
                if (UnitOfWork != null)
                {
                    UnitOfWork.AddEntityEvent(eventData);
                }
                else
                {
                    await ServiceProvider.GetRequiredService<IDistributedEventBus>().PublishAsync(eventData.GetType(), eventData);
                }
            }

            return result;
        }

        private void ApplyAbpConcepts()
        {
            var now = ServiceProvider.GetRequiredService<IClock>().Now;
            var userId = ServiceProvider.GetRequiredService<ICurrentUser>().Id;
            var etoMappings = ServiceProvider.GetRequiredService<IOptions<AbpDistributedEntityEventOptions>>().Value.EtoMappings;
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                var eventType = (Type)null;
                switch (entry.State)
                {
                    case EntityState.Added:
                        eventType = typeof(EntityCreatedEto<>);
                        if (entry.Entity is IMultiTenant { TenantId: null })
                        {
                            entry.Property(nameof(IMultiTenant.TenantId)).CurrentValue = ServiceProvider.GetRequiredService<ICurrentTenant>().Id;
                        }

                        if (entry.Entity is IAuditedObject created)
                        {
                            if (created.CreationTime == default)
                            {
                                created.CreationTime = now;
                            }

                            created.CreatorId ??= userId;
                        }

                        if (entry.Entity is IHasConcurrencyStamp { ConcurrencyStamp: null } stamped)
                        {
                            stamped.ConcurrencyStamp = Guid.NewGuid().ToString("N");
                        }

                        break;
                    case EntityState.Modified:
                    case EntityState.Deleted:
                        eventType = typeof(EntityUpdatedEto<>);
                        if (entry.State == EntityState.Deleted)
                        {
                            eventType = typeof(EntityDeletedEto<>);
                            // Only IHasDeletionTime entities become soft deletes here; ABP
                            // soft-deletes every ISoftDelete entity.
                            if (entry.Entity is not IHasDeletionTime deleted)
                            {
                                break;
                            }

                            entry.State = EntityState.Modified;
                            deleted.IsDeleted = true;
                            deleted.DeletionTime = now;
                            deleted.DeleterId = userId;
                        }
                        else if (entry.Entity is IAuditedObject modified)
                        {
                            modified.LastModificationTime = now;
                            modified.LastModifierId = userId;
                        }

                        if (entry.Entity is IHasConcurrencyStamp concurrent)
                        {
                            entry.Property(nameof(IHasConcurrencyStamp.ConcurrencyStamp)).OriginalValue = concurrent.ConcurrencyStamp;
                            concurrent.ConcurrencyStamp = Guid.NewGuid().ToString("N");
                        }

                        break;
                }

                if (eventType != null && etoMappings.TryGetValue(entry.Entity.GetType(), out var etoType))
                {
                    _entityChanges.Add((eventType, entry.Entity, etoType));
                }
            }
        }
    }

    /// <summary>Stores extra properties as one JSON column.</summary>
    public class ExtraPropertiesValueConverter : ValueConverter<ExtraPropertyDictionary, string>
    {
        public ExtraPropertiesValueConverter()
            : base(d => JsonSerializer.Serialize(d, (JsonSerializerOptions)null), s => JsonSerializer.Deserialize<ExtraPropertyDictionary>(s, (JsonSerializerOptions)null))
        {
        }
    }

    public class ExtraPropertiesValueComparer : ValueComparer<ExtraPropertyDictionary>
    {
        public ExtraPropertiesValueComparer()
            : base((a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                d => JsonSerializer.Serialize(d, (JsonSerializerOptions)null).GetHashCode(),
                d => JsonSerializer.Deserialize<ExtraPropertyDictionary>(JsonSerializer.Serialize(d, (JsonSerializerOptions)null), (JsonSerializerOptions)null))
        {
        }
    }

    public static class AbpDbContextServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the DbContext on one shared SQLite connection, and an IRepository&lt;T, Guid&gt;
        /// for each of its entity sets that no own repository serves.
        /// </summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, string connectionString)
            where TDbContext : AbpDbContext<TDbContext>
        {
            services.TryAddSingleton(_ => new AbpDbConnectionHolder(connectionString));
            services.TryAddSingleton(sp => new DbContextOptionsBuilder<TDbContext>()
                .UseSqlite(sp.GetRequiredService<AbpDbConnectionHolder>().Connection).Options);
            foreach (var property in typeof(TDbContext).GetProperties())
            {
                var entityType = property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)
                    ? property.PropertyType.GenericTypeArguments[0]
                    : null;
                if (entityType != null && typeof(IEntity<Guid>).IsAssignableFrom(entityType))
                {
                    // ABP adds default repositories only when its options call
                    // AddDefaultRepositories, and then for aggregate roots unless told otherwise;
                    // this stub registers one for every IEntity<Guid> set unconditionally.
                    services.TryAddTransient(typeof(IRepository<,>).MakeGenericType(entityType, typeof(Guid)),
                        typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, typeof(Guid)));
                }
            }

            return services;
        }
    }
}

namespace Volo.Abp.Uow
{
    using Volo.Abp.EntityFrameworkCore;

    public interface IUnitOfWork : IDisposable
    {
        Task SaveChangesAsync(CancellationToken cancellationToken = default);

        /// <summary>Saves, commits, publishes the entity events, then runs the OnCompleted handlers.</summary>
        Task CompleteAsync(CancellationToken cancellationToken = default);

        void OnCompleted(Func<Task> handler);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Current { get; }

        IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class UnitOfWorkAttribute : Attribute
    {
        /// <summary>
        /// ABP's attribute also carries Timeout, IsolationLevel and IsDisabled, and its
        /// IsTransactional is nullable; here it is a plain bool defaulting to false.
        /// </summary>
        public bool IsTransactional { get; }

        public UnitOfWorkAttribute()
        {
        }

        public UnitOfWorkAttribute(bool isTransactional)
        {
            IsTransactional = isTransactional;
        }
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        private readonly AsyncLocal<UnitOfWork> _current = new();
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public UnitOfWorkManager(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>The innermost unit of work that has not completed yet.</summary>
        public IUnitOfWork Current
        {
            get
            {
                var unitOfWork = _current.Value;
                while (unitOfWork is { IsCompleted: true })
                {
                    unitOfWork = unitOfWork.Outer;
                }

                return unitOfWork;
            }
        }

        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false)
        {
            var current = (UnitOfWork)Current;
            if (!requiresNew && current != null)
            {
                return new ChildUnitOfWork(current);
            }

            var unitOfWork = new UnitOfWork(_serviceScopeFactory.CreateScope(), _current.Value, isTransactional, outer => _current.Value = outer);
            _current.Value = unitOfWork;
            return unitOfWork;
        }
    }

    /// <summary>
    /// One unit of work: one DbContext per DbContext type, and, when transactional, one transaction
    /// on the shared connection (joined where one is already open there).
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        private readonly IServiceScope _scope;
        private readonly Action<UnitOfWork> _restore;
        private readonly AbpDbConnectionHolder _connection;
        private readonly Dictionary<Type, DbContext> _dbContexts = new();
        private readonly List<object> _entityEvents = new();
        private readonly List<Func<Task>> _completedHandlers = new();
        private DbTransaction _transaction;

        public UnitOfWork(IServiceScope scope, UnitOfWork outer, bool isTransactional, Action<UnitOfWork> restore)
        {
            _scope = scope;
            Outer = outer;
            _restore = restore;
            _connection = scope.ServiceProvider.GetRequiredService<AbpDbConnectionHolder>();
            // When a transaction is already open on the shared connection, a requiresNew
            // transactional unit joins it instead of opening its own as ABP does, so its saved
            // changes commit or roll back with the outer unit.
            if (isTransactional && _connection.ActiveTransaction == null)
            {
                _transaction = _connection.Connection.BeginTransaction();
                _connection.ActiveTransaction = _transaction;
            }
        }

        public UnitOfWork Outer { get; }

        public bool IsCompleted { get; private set; }

        public TDbContext GetOrAddDbContext<TDbContext>() where TDbContext : AbpDbContext<TDbContext>
        {
            if (!_dbContexts.TryGetValue(typeof(TDbContext), out var dbContext))
            {
                dbContext = AbpDbContext<TDbContext>.Create(_scope.ServiceProvider, this);
                _dbContexts[typeof(TDbContext)] = dbContext;
            }

            return (TDbContext)dbContext;
        }

        internal void AddEntityEvent(object eventData) => _entityEvents.Add(eventData);

        public void OnCompleted(Func<Task> handler) => _completedHandlers.Add(handler);

        public async Task SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            foreach (var dbContext in _dbContexts.Values.ToList())
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }

        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            await SaveChangesAsync(cancellationToken);
            if (_transaction != null)
            {
                await _transaction.CommitAsync(cancellationToken);
                ReleaseTransaction();
            }

            IsCompleted = true;
            var eventBus = _scope.ServiceProvider.GetRequiredService<IDistributedEventBus>();
            foreach (var eventData in _entityEvents.ToList())
            {
                await eventBus.PublishAsync(eventData.GetType(), eventData);
            }

            foreach (var handler in _completedHandlers.ToList())
            {
                await handler();
            }
        }

        private void ReleaseTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            _connection.ActiveTransaction = null;
        }

        public void Dispose()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                ReleaseTransaction();
            }

            _scope.Dispose();
            _restore(Outer);
        }
    }

    /// <summary>A Begin inside a running unit of work joins it; completing is left to the outer one.</summary>
    internal class ChildUnitOfWork : IUnitOfWork
    {
        private readonly IUnitOfWork _parent;

        public ChildUnitOfWork(IUnitOfWork parent)
        {
            _parent = parent;
        }

        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => _parent.SaveChangesAsync(cancellationToken);

        public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public void OnCompleted(Func<Task> handler) => _parent.OnCompleted(handler);

        public void Dispose()
        {
        }
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<decimal> SumAsync<T>(IQueryable<T> queryable, Expression<Func<T, decimal>> selector, CancellationToken cancellationToken = default);
    }

    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        /// <summary>
        /// These call EF Core's async extensions directly, which throw for a queryable without an
        /// EF Core async provider; ABP's executer falls back to synchronous evaluation there.
        /// </summary>
        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(queryable, cancellationToken);

        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.ToListAsync(queryable, cancellationToken);

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.CountAsync(queryable, cancellationToken);

        public Task<decimal> SumAsync<T>(IQueryable<T> queryable, Expression<Func<T, decimal>> selector, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.SumAsync(queryable, selector, cancellationToken);
    }
}
