namespace ElnoLix.BL.Mapper
{
    /// <summary>
    /// A model that is mapped from <typeparamref name="T"/> (registered by <see cref="AutoMapperConfig"/>).
    /// </summary>
    public interface IMapFrom<T>
    {
    }

    /// <summary>
    /// A model that is mapped to <typeparamref name="T"/> (registered by <see cref="AutoMapperConfig"/>).
    /// </summary>
    public interface IMapTo<T>
    {
    }
}
