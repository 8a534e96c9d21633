/*
 * Declares fetching postcode details from a URL into an APIPostcodesResponse.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostcodesCaller
    {
        ElnoLix.BL.Model.APIPostcodesModels.APIPostcodesResponse GetPostCodeDetails(string url);
    }
}
