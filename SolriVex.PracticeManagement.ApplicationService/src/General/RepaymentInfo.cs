using System;

namespace SolriVex.PracticeManagement.ApplicationService.General
{
	/// <summary>
	/// Holds information about the repayment details
	/// </summary>
	[Serializable]
	public class RepaymentInfo
	{
		/// <summary>
		/// All values are set once in the constructor and exposed read-only, so an instance does
		/// not change after creation.
		/// </summary>
		private decimal		interestRate;
		private int			numberOfRepayments;
		private DateTime	endDate;
		private decimal		interestPaid;

		/// <summary>
		/// Creates a new <see cref="RepaymentInfo"/> instance.
		/// </summary>
		/// <param name="interestRate">The interest rate</param>
		/// <param name="numberOfRepayments">The number of repayments</param>
		/// <param name="endDate">The end date</param>
		/// <param name="interestPaid">Total interest paid</param>
		internal RepaymentInfo(decimal interestRate, int numberOfRepayments, 
			DateTime endDate, decimal interestPaid)
		{
			this.interestRate = interestRate;
			this.numberOfRepayments = numberOfRepayments;
			this.endDate = endDate;
			this.interestPaid = interestPaid;
		}

		/// <summary>
		/// Gets the interest rate.
		/// </summary>
		public decimal InterestRate
		{
			get { return interestRate; }
		}

		/// <summary>
		/// Gets the number of repayments.
		/// </summary>
		public int NumberOfRepayments
		{
			get { return numberOfRepayments; }
		}

		/// <summary>
		/// Gets the end date.
		/// </summary>
		public DateTime EndDate
		{
			get { return endDate; }
		}

		/// <summary>
		/// Gets the interest Paid.
		/// </summary>
		public decimal InterestPaid
		{
			get { return interestPaid; }
		}
	}
}
