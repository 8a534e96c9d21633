namespace CyneTro.Models
{
}
