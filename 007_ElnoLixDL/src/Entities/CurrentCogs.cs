/*
 * Stored cost row in which every price is a nullable decimal, so an unset price reads as null
 * rather than zero. Columns cover paper, printing, clicks, C5 and C4 envelopes, DRE, BRE and
 * postage prices by class and weight.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class CurrentCogs
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public decimal? PaperStandard { get; set; }
        public decimal? PaperCustom { get; set; }
        public decimal? PrintingBlack { get; set; }
        public decimal? PrintingColour { get; set; }
        public decimal? BlackClick { get; set; }
        public decimal? C5Envelope { get; set; }
        public decimal? C4Envelope { get; set; }
        public decimal? DRE { get; set; }
        public decimal? BRE { get; set; }
        /// <summary>
        /// First and second class each have one plain 0–100 g price and four LL prices up to 750 g.
        /// EUR and RoW each have two plain bands up to 100 g and three LL bands up to 760 g.
        /// </summary>
        public decimal? FirstClass0To100g { get; set; }
        public decimal? FirstClassLL0To100g { get; set; }
        public decimal? FirstClassLL101To250g { get; set; }
        public decimal? FirstClassLL251To500g { get; set; }
        public decimal? FirstClassLL501To750g { get; set; }
        public decimal? SecondClass0To100g { get; set; }
        public decimal? SecondClassLL0To100g { get; set; }
        public decimal? SecondClassLL101To250g { get; set; }
        public decimal? SecondClassLL251To500g { get; set; }
        public decimal? SecondClassLL501To750g { get; set; }
        public decimal? EUR0To20g { get; set; }
        public decimal? EUR21To100g { get; set; }
        public decimal? EURLL100To260g { get; set; }
        public decimal? EURLL260To500g { get; set; }
        public decimal? EURLL500To760g { get; set; }
        public decimal? RoW0To20g { get; set; }
        public decimal? RoW21To100g { get; set; }
        public decimal? RoWLL100To260g { get; set; }
        public decimal? RoWLL260To500g { get; set; }
        public decimal? RoWLL500To760g { get; set; }
    }
}
