/*
 * Bit flags for the audiences of a help topic; combine members with |.
 */
using System;

namespace Prism.Models {

	[Flags]
	public enum HelpTopicAudience {
		None = 0,
		Website = 1,
		IPhone = 2,
		IPad = 4,
		Windows = 8,
		WindowsPhone = 16,
		Android = 32,
		KindleFire = 64,
		WindowsMobile = 128,
		/// <summary>
		/// All is int.MaxValue, which sets every bit, including bits that no member names.
		/// </summary>
		All = 2147483647
	}
}
