/*
 * Carries one profit summary row: a profit amount, an invested amount, a PreLoss figure and an
 * item count, all zero by default. No member is derived from another, so any totals or ratios are
 * worked out by whatever code fills it.
 */
using System;

namespace CaltaZa.DTO
{
    public class SummaryProfitItem
    {
        private Decimal _ProfitAmt = 0M;
        public Decimal ProfitAmt
        {
            get { return _ProfitAmt; }
            set { _ProfitAmt = value; }
        }

        private Decimal _InvestAmt = 0M;
        public Decimal InvestAmt
        {
            get { return _InvestAmt; }
            set { _InvestAmt = value; }
        }

        private Decimal _PreLoss = 0M;
        public Decimal PreLoss
        {
            get { return _PreLoss; }
            set { _PreLoss = value; }
        }

        private int _ItemCount = 0;
        public int ItemCount
        {
            get { return _ItemCount; }
            set { _ItemCount = value; }
        }
    }
}
