namespace ElnoLix.BL.Mapper
{
    /// <summary>
    /// The mapper each manager holds: it makes sure the shared mappings are registered and maps
    /// one object at a time.
    /// </summary>
    public class ElnoLixAutoMapper
    {
        public void RegisterMappings()
        {
            AutoMapperConfig.Configure(typeof(ElnoLixAutoMapper).Assembly);
        }

        public TDestination GetMappedObject<TSource, TDestination>(TSource source)
        {
            return ElnolixAutomapperWrapper.Mapper.Map<TSource, TDestination>(source);
        }
    }
}
