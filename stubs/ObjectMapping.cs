// Stand-in for ABP's Volo.Abp.ObjectMapping, which no registry here serves; it hands on to Mapster.
using System;
using Mapster;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        object Map(Type sourceType, Type destinationType, object source);
    }

    public class MapsterObjectMapper : IObjectMapper, ISingletonDependency
    {
        public TDestination Map<TSource, TDestination>(TSource source) => source.Adapt<TSource, TDestination>();

        public object Map(Type sourceType, Type destinationType, object source) => source.Adapt(sourceType, destinationType);
    }
}
