/*
 * Lets the CSV parser stamp a sequential line number on each parsed record.
 */
namespace SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser
{
    public interface INumeratedLine
    {
        int LineNo { get; set; }
    }
}
