namespace ElnoLix.BL.Model
{
    /// <summary>
    /// Rectangle positions and sizes of the white, watch and must zones on a page. Only the must
    /// zone is copied into the processed item responses that this job returns.
    /// </summary>
    public class AddressConfigurationModel : BaseModel
    {
        /// <summary>
        ///     Gets or sets the white zone x.
        /// </summary>
        /// <value>
        ///     The white zone x.
        /// </value>
        public float WhiteZoneX { get; set; }

        /// <summary>
        ///     Gets or sets the white zone y.
        /// </summary>
        /// <value>
        ///     The white zone y.
        /// </value>
        public float WhiteZoneY { get; set; }

        /// <summary>
        ///     Gets or sets the width of the white zone.
        /// </summary>
        /// <value>
        ///     The width of the white zone.
        /// </value>
        public float WhiteZoneWidth { get; set; }

        /// <summary>
        ///     Gets or sets the height of the white zone.
        /// </summary>
        /// <value>
        ///     The height of the white zone.
        /// </value>
        public float WhiteZoneHeight { get; set; }

        /// <summary>
        ///     Gets or sets the watch zone x.
        /// </summary>
        /// <value>
        ///     The watch zone x.
        /// </value>
        public float WatchZoneX { get; set; }

        /// <summary>
        ///     Gets or sets the watch zone y.
        /// </summary>
        /// <value>
        ///     The watch zone y.
        /// </value>
        public float WatchZoneY { get; set; }

        /// <summary>
        ///     Gets or sets the width of the watch zone.
        /// </summary>
        /// <value>
        ///     The width of the watch zone.
        /// </value>
        public float WatchZoneWidth { get; set; }

        /// <summary>
        ///     Gets or sets the height of the watch zone.
        /// </summary>
        /// <value>
        ///     The height of the watch zone.
        /// </value>
        public float WatchZoneHeight { get; set; }

        /// <summary>
        ///     Gets or sets the must zone x.
        /// </summary>
        /// <value>
        ///     The must zone x.
        /// </value>
        public float MustZoneX { get; set; }

        /// <summary>
        ///     Gets or sets the must zone y.
        /// </summary>
        /// <value>
        ///     The must zone y.
        /// </value>
        public float MustZoneY { get; set; }

        /// <summary>
        ///     Gets or sets the width of the must zone.
        /// </summary>
        /// <value>
        ///     The width of the must zone.
        /// </value>
        public float MustZoneWidth { get; set; }

        /// <summary>
        ///     Gets or sets the height of the must zone.
        /// </summary>
        /// <value>
        ///     The height of the must zone.
        /// </value>
        public float MustZoneHeight { get; set; }
    }
}
