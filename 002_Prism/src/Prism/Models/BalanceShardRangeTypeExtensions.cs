/*
 * Maps each range type to a fixed position from 0 to 3, with Cash first and Other last.
 */
using System;

namespace Prism.Models
{
    public static class BalanceShardRangeTypeExtensions
    {
        public static int GetOrder(this BalanceShardRangeType type)
        {
            switch (type)
            {
                case BalanceShardRangeType.Cash:
                    return 0;
                case BalanceShardRangeType.Credit:
                    return 1;
                case BalanceShardRangeType.Loan:
                    return 2;
                case BalanceShardRangeType.Other:
                    return 3;
                default:
                    // Any value not listed, including a new enum member or a cast integer, throws,
                    // so each new member needs a case here.
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
