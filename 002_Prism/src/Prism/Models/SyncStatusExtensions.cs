namespace Prism.Models
{
	/// <summary>
	/// Represents a sync status.
	/// </summary>
	public static class SyncStatusExtensions
	{
		#region Methods

		/// <summary>
		/// Gets whether the specified type represents a sync status that
		/// allows sync operations.
		/// </summary>
		public static bool IsSyncAllowed(this SyncStatus syncStatus)
		{
			// These are the blocking states. Every other status, including any added later, allows
			// sync by default.
			switch (syncStatus)
			{
				case SyncStatus.Syncing:
				case SyncStatus.ProofsInvalid:
				case SyncStatus.Pending:
				case SyncStatus.ProofsMissing:
				case SyncStatus.Verifying:
				case SyncStatus.VerificationFailed:
					return false;
				default:
					return true;
			}
		}

		#endregion
	}
}
