// Stand-in for ABP's Volo.Abp.EventBus (distributed bus and entity event Etos), which no registry
// here serves. It delivers in-process to the handlers that the container holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace Volo.Abp.EventBus
{
    /// <summary>
    /// Nothing here reads Name, so events match by CLR type alone; ABP uses this name for the event
    /// on the broker instead of the type's full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EventNameAttribute : Attribute
    {
        public string Name { get; }

        public EventNameAttribute(string name)
        {
            Name = name;
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    public class EntityEto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class EntityCreatedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityCreatedEto(TEntityEto entity)
        {
            Entity = entity;
        }
    }

    public class EntityUpdatedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityUpdatedEto(TEntityEto entity)
        {
            Entity = entity;
        }
    }

    public class EntityDeletedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityDeletedEto(TEntityEto entity)
        {
            Entity = entity;
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class;

        Task PublishAsync(Type eventType, object eventData);
    }

    /// <summary>The handler classes found in the service collection, by the event type they take.</summary>
    public class AbpDistributedEventBusOptions
    {
        public List<Type> Handlers { get; } = new();
    }

    /// <summary>
    /// Delivers an event in-process to every IDistributedEventHandler of its type, each resolved in
    /// its own scope; a handler whose method carries [UnitOfWork] runs in a unit of work.
    /// </summary>
    public class LocalDistributedEventBus : IDistributedEventBus, ISingletonDependency
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly AbpDistributedEventBusOptions _options;

        public LocalDistributedEventBus(IServiceScopeFactory serviceScopeFactory, IOptions<AbpDistributedEventBusOptions> options)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _options = options.Value;
        }

        public Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class => PublishAsync(typeof(TEvent), eventData);

        /// <summary>
        /// Handlers run at once, before this returns, even inside a unit of work; ABP's distributed
        /// bus by default waits for the current unit of work to complete, and this stub has no
        /// onUnitOfWorkComplete or outbox option.
        /// </summary>
        public async Task PublishAsync(Type eventType, object eventData)
        {
            var handlerInterface = typeof(IDistributedEventHandler<>).MakeGenericType(eventType);
            foreach (var handlerType in _options.Handlers.Where(handlerInterface.IsAssignableFrom))
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var handler = scope.ServiceProvider.GetRequiredService(handlerType);
                var map = handlerType.GetInterfaceMap(handlerInterface);
                var method = map.TargetMethods[0];
                var unitOfWorkAttribute = method.GetCustomAttribute<UnitOfWorkAttribute>(true) ?? handlerType.GetCustomAttribute<UnitOfWorkAttribute>(true);
                if (unitOfWorkAttribute == null)
                {
                    await Invoke(map.InterfaceMethods[0], handler, eventData);
                    continue;
                }

                using var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(isTransactional: unitOfWorkAttribute.IsTransactional);
                await Invoke(map.InterfaceMethods[0], handler, eventData);
                await unitOfWork.CompleteAsync();
            }
        }

        private static Task Invoke(MethodInfo method, object handler, object eventData)
        {
            try
            {
                return (Task)method.Invoke(handler, new[] { eventData })!;
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                return Task.FromException(exception.InnerException);
            }
        }
    }
}
