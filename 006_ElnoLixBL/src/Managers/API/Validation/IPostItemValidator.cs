/*
 * Declares validation of one post item's processing info, returning a PostItemError; the interface
 * has no access modifier, so it is internal to its assembly.
 */
using ElnoLix.BL.Model;

namespace ElnoLix.BL.Managers.API.Validation
{
    interface IPostItemValidator
    {
        PostItemError Validate(PostItemProcessInfo documentInfo);
    }
}
