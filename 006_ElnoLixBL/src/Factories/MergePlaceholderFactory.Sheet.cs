namespace ElnoLix.BL.Factories
{
    public partial class MergePlaceholderFactory
    {
        /// <summary>
        /// The text in this factory's row under the column headed by the placeholder's name, or
        /// null when no column has that name.
        /// </summary>
        private string GetSheetValue(string placeholderName)
        {
            int? column = GetSheetColumn(placeholderName);
            if (!column.HasValue || !_sheetRow.HasValue)
                return null;

            return _sheet.Cells[_sheetRow.Value, column.Value].StringValue;
        }
    }
}
