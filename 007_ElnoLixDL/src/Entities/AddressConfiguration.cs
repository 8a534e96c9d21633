/*
 * Stored set of three rectangles: white zone, watch zone and must zone, each as float X, Y, width
 * and height. It also holds a creation time and a nullable update time, which stays null until an
 * update sets it.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class AddressConfiguration
    {
        public int Id { get; set; }
        public float WhiteZoneX { get; set; }
        public float WhiteZoneY { get; set; }
        public float WhiteZoneWidth { get; set; }
        public float WhiteZoneHeight { get; set; }
        public float WatchZoneX { get; set; }
        public float WatchZoneY { get; set; }
        public float WatchZoneWidth { get; set; }
        public float WatchZoneHeight { get; set; }
        public float MustZoneX { get; set; }
        public float MustZoneY { get; set; }
        public float MustZoneWidth { get; set; }
        public float MustZoneHeight { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
