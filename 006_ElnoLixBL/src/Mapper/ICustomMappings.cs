using AutoMapper;

namespace ElnoLix.BL.Mapper
{
    /// <summary>
    /// CustomMappings between entities
    /// </summary>
    public interface ICustomMappings
    {
        /// <summary>
        /// Implementations register their AutoMapper maps on the shared configuration expression.
        /// </summary>
        void CreateMappings(IMapperConfigurationExpression configuration);
    }
}
