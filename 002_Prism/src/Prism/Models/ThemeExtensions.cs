/*
 * Maps a Theme value to its display name, read from the Strings resources so the text follows the
 * app's localization. The single extension method switches over fourteen cases, Default and Color1
 * through Color13, each returning its own resource string.
 */
using Prism.Models.Resources;

namespace Prism.Models
{
	/// <summary>
	/// Represents the app's color theme.
	/// </summary>
	public static class ThemeExtensions
	{
		/// <summary>
		/// Gets the name of the specified theme.
		/// </summary>
		public static string ToName(this Theme theme)
		{
			switch (theme)
			{
				case Theme.Default:
					return Strings.ThemeDefaultName;
				case Theme.Color1:
					return Strings.ThemeColor1Name;
				case Theme.Color2:
					return Strings.ThemeColor2Name;
				case Theme.Color3:
					return Strings.ThemeColor3Name;
				case Theme.Color4:
					return Strings.ThemeColor4Name;
				case Theme.Color5:
					return Strings.ThemeColor5Name;
				case Theme.Color6:
					return Strings.ThemeColor6Name;
				case Theme.Color7:
					return Strings.ThemeColor7Name;
				case Theme.Color8:
					return Strings.ThemeColor8Name;
				case Theme.Color9:
					return Strings.ThemeColor9Name;
				case Theme.Color10:
					return Strings.ThemeColor10Name;
				case Theme.Color11:
					return Strings.ThemeColor11Name;
				case Theme.Color12:
					return Strings.ThemeColor12Name;
				case Theme.Color13:
					return Strings.ThemeColor13Name;
				default:
					// Any other value, such as a newly added Theme member or an integer cast to
					// Theme, throws here instead of returning null, so each new theme needs its
					// own case.
					throw new System.ArgumentOutOfRangeException(nameof(theme));
			}
		}
	}
}
