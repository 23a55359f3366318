/*
 * Charge holds a single charge as five values set once by the constructor, and its read-only
 * properties mean it cannot change after construction.
 */
namespace SolriVex.Model.Matter
{
    public class Charge
    {
        public decimal Amount { get; }
        public decimal ActCost { get; }
        public decimal WorkValue { get; }
        public decimal ScaleAmount { get; }
        public string Message { get; }

        public Charge(decimal amount, decimal actCost, decimal workValue, decimal scaleAmount, string message)
        {
            Amount = amount;
            ActCost = actCost;
            WorkValue = workValue;
            ScaleAmount = scaleAmount;
            Message = message;
        }
    }
}
