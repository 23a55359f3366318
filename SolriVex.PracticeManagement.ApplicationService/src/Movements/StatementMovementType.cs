namespace SolriVex.PracticeManagement.ApplicationService.Movements
{
    /// <summary>
    /// The movement type codes (mv_type) of a file movement.
    /// </summary>
    public static class StatementMovementType
    {
        public const string Issue = "I";
        public const string Permanant = "P";
        public const string Return = "R";
    }
}
