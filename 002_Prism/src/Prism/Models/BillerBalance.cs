/*
 * Change-notifying record of one account's APR and credit limit, both stored as strings and
 * identified by Id.
 */
using System;

namespace Prism.Models
{
	/// <summary>
	/// Balance details for one account. Equality and ordering use Id only; CompareTo
	/// throws when this Id is null.
	/// </summary>
	public class BillerBalance : Core.Model, IComparable<BillerBalance>, IEquatable<BillerBalance>, IMergeable<BillerBalance>
	{
		private string id;
		private string apr;
		private string creditLimit;

		public BillerBalance()
		{
		}

		public string Id
		{
			get => this.id;
			set
			{
				if (this.id != value)
				{
					this.id = value;
					this.OnPropertyChanged(nameof(this.Id));
				}
			}
		}

		/// <summary>
		/// Kept as a string exactly as received; no numeric parsing happens here.
		/// </summary>
		public string Apr
		{
			get => this.apr;
			set
			{
				if (this.apr != value)
				{
					this.apr = value;
					this.OnPropertyChanged(nameof(this.Apr));
				}
			}
		}

		public string CreditLimit
		{
			get => this.creditLimit;
			set
			{
				if (this.creditLimit != value)
				{
					this.creditLimit = value;
					this.OnPropertyChanged(nameof(this.CreditLimit));
				}
			}
		}

		public int CompareTo(BillerBalance other)
		{
			if (other == null)
			{
				return 1;
			}

			return this.Id.CompareTo(other.Id);
		}

		public bool Equals(BillerBalance other)
		{
			if (other == null)
			{
				return false;
			}

			return string.Equals(this.Id, other.Id);
		}

		/// <summary>
		/// Copies Id, Apr and CreditLimit from update inside a tracker scope and returns true when
		/// any of them differed; a null update throws ArgumentNullException. Because Id is copied
		/// too, merging can change this record's identity.
		/// </summary>
		public bool Merge(BillerBalance update)
		{
			if (update == null)
				throw new ArgumentNullException(nameof(update));

			var changed = false;

			// set data

			using (var tracker = this.GetTracker())
			{
				this.Id = update.Id;
				this.Apr = update.Apr;
				this.CreditLimit = update.CreditLimit;

				changed |= tracker.ChangeCount > 0;
			}

			return changed;
		}
	}
}
