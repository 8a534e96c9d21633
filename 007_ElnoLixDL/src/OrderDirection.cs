/*
 * Sort direction; Paginator uses OrderBy for Ascending and OrderByDescending otherwise.
 */
namespace ElnoLix.DL
{
    public enum OrderDirection
    {
        Ascending,
        Descending
    }
}
