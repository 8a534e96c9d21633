using AutoMapper;
using AutoMapper.QueryableExtensions;
using System;
using System.Linq;

namespace ElnoLix.BL.Mapper
{
    /// <summary>
    /// The process-wide mapper that <see cref="AutoMapperConfig"/> builds, with the To&lt;T&gt;()
    /// shorthands: a query is projected in the database, any other object is mapped in memory.
    /// </summary>
    public static class ElnolixAutomapperWrapper
    {
        private static IMapper mapper;

        public static IMapper Mapper
        {
            get
            {
                if (mapper == null)
                {
                    AutoMapperConfig.Configure(typeof(ElnolixAutomapperWrapper).Assembly);
                }
                return mapper;
            }
        }

        public static void Initialize(Action<IMapperConfigurationExpression> configure)
        {
            mapper = new MapperConfiguration(cfg =>
            {
                // Pairs without a registered map are mapped by member names, as the managers expect.
                cfg.CreateMissingTypeMaps = true;
                configure(cfg);
            }).CreateMapper();
        }

        public static IQueryable<T> To<T>(this IQueryable source)
        {
            return source.ProjectTo<T>(Mapper.ConfigurationProvider);
        }

        public static T To<T>(this object source)
        {
            return Mapper.Map<T>(source);
        }
    }
}
