/*
 * Reads the enum flag fields on Record and SuggestedRecord to answer status questions and to
 * derive a BillerCategory, so callers need not test the flags themselves.
 */
using System;

namespace Prism.Models
{
	public static class RecordExtensions
	{
		public static BillerCategory ToBillerCategory(this Record record)
		{
			// Both category fields go to RecordCategoriesExt, the same mapping SuggestedRecord
			// uses.
			return RecordCategoriesExt.ToBillerCategory(record.Categories, record.Categories2);
		}
		public static BillerCategory ToBillerCategory(this SuggestedRecord record)
		{
			return RecordCategoriesExt.ToBillerCategory(record.Categories, record.Categories2);
		}
		public static bool HasBalancesOnly(this Record record)
		{
			var r = record.Type;
			// A record with both Balances and Bills set does not count as balances-only.
			return r.HasFlag(RecordType.Balances) && !r.HasFlag(RecordType.Bills);
		}
		public static bool IsSyncingEnabled(this Record record)
		{
			return !record.Status.HasFlag(RecordStatus.SyncingDisabled);
		}
		public static bool IsAddingEnabled(this Record record)
		{
			return !record.Status.HasFlag(RecordStatus.AddingDisabled);
		}
		public static bool IsBlocked(this Record record)
		{
			return
				record.Status3.HasFlag(RecordStatus3.BlockedHard) ||
				record.Status3.HasFlag(RecordStatus3.BlockedSoft);
		}
        /// <summary>
        /// Either condition alone is enough: a Reminders type, or the PrismManual flag in Status5.
        /// </summary>
        public static bool IsManualOnly(this Record record)
        {
            return
                record.Type.HasFlag(RecordType.Reminders) ||
                record.Status5.HasFlag(RecordStatus5.PrismManual);
        }
	}
}
