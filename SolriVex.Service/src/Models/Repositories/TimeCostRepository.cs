namespace SolriVex.Service.Models.Repositories
{
    /// <summary>
    /// Time cost records; the time cost controller holds one but offers no action yet.
    /// </summary>
    public class TimeCostRepository
    {
    }
}
