/*
 * Merge placeholder naming a spot to fill with an image from a URL, with an optional width and
 * height.
 */
using ElnoLix.BL.Model.Contracts;

namespace ElnoLix.BL.Model
{
    public class MergeImagePlaceholder : IMergePlaceholder
    {
        public string PlaceholderName { get; }
        public string ImageUrl { get; }
        public int Width { get; }
        public int Height { get; }

        public MergeImagePlaceholder(string placeholderName, string imageUrl, int width, int height)
        {
            this.PlaceholderName = placeholderName;
            this.ImageUrl = imageUrl;

            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Leaves Width and Height at 0, their default, when no size is given.
        /// </summary>
        public MergeImagePlaceholder(string placeholderName, string imageUrl)
        {
            this.PlaceholderName = placeholderName;
            this.ImageUrl = imageUrl;
        }
    }
}
