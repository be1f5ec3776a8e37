/*
 * Describes one credential a record asks for (its kind, status, description, format pattern,
 * examples, choices and OAuth endpoint) and checks whether a user-entered value satisfies it. Each
 * property setter raises a change notification only when the new value differs, and Merge copies
 * every property through those setters inside a tracker so it can report whether anything changed.
 * Clone builds an empty Proof and merges the source into it. Equals compares all seven properties,
 * with the two string arrays compared entry by entry.
 */
using System;
using System.Globalization;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    public enum ProofStatus
    {
        Unverified,
        Verified,
        Valid,
        Invalid,
        Expired
    }

    public static class ProofStatusExtensions
    {
        /// <summary>
        /// Returns true for Verified, Invalid and Expired, and false for Unverified and Valid.
        /// </summary>
        public static bool IsVisible(this ProofStatus status)
        {
            return status != ProofStatus.Unverified && status != ProofStatus.Valid;
        }
    }

    public sealed class Proof : Model, ICloneable<Proof>, IEquatable<Proof>, IMergeable<Proof>
    {
        #region Properties

        private ProofType type;

        public ProofType Type
        {
            get { return type; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no
                // notification.
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        private ProofStatus status;

        public ProofStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        private string pattern;

        public string Pattern
        {
            get { return pattern; }
            set
            {
                if (pattern != value)
                {
                    pattern = value;
                    OnPropertyChanged(nameof(Pattern));
                }
            }
        }

        private string[] examples;

        public string[] Examples
        {
            get { return examples; }
            set
            {
                // Arrays compare by reference, so assigning a new array with the same contents
                // still raises a notification.
                if (examples != value)
                {
                    examples = value;
                    OnPropertyChanged(nameof(Examples));
                }
            }
        }

        private string[] choices;

        public string[] Choices
        {
            get { return choices; }
            set
            {
                if (choices != value)
                {
                    choices = value;
                    OnPropertyChanged(nameof(Choices));
                }
            }
        }

        private string oauthEndpoint;

        public string OauthEndpoint
        {
            get { return oauthEndpoint; }
            set
            {
                if (oauthEndpoint != value)
                {
                    oauthEndpoint = value;
                    OnPropertyChanged(nameof(OauthEndpoint));
                }
            }
        }

        #endregion Properties

        #region Constructors

        public Proof()
        {
        }

        #endregion Constructors

        #region Validation

        public static int MaxProofLength => 128;

        public static int MaxOauthProofLength => 4096;

        /// <summary>
        /// Runs the checks in order and returns false at the first one that fails, so a null or
        /// empty value never reaches the pattern, date or choice checks.
        /// </summary>
        public bool IsValid(string value)
        {
            // A null value is treated as empty, which the next check rejects.
            value = value ?? string.Empty;
            if (value.Length == 0)
            {
                return false;
            }

            // OAuth values get the larger limit: a 200-character value passes when the type is
            // Oauth (at most 4096) but fails for any other type (at most 128).
            if (type == ProofType.Oauth)
            {
                if (value.Length > MaxOauthProofLength)
                {
                    return false;
                }
            }
            else if (value.Length > MaxProofLength)
            {
                return false;
            }

            // Validate that the value does not contain NULL characters.
            if (value.Contains("\0"))
            {
                return false;
            }

            // Validate a regex pattern, if defined.
            if (!string.IsNullOrEmpty(pattern) && !RegexUtility.IsMatch(value, pattern))
            {
                return false;
            }

            // Validate a date.
            if (type == ProofType.Date && !DateTime.TryParseExact(value, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
                !DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return false;
            }

            // Validate a choice.
            if (type == ProofType.Choice || type == ProofType.QuestionAnswerChoice)
            {
                if (!choices.Contains(value))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Validation

        #region Clone/Merge/Equals

        /// <summary>
        /// The clone shares the same Examples and Choices arrays, because Merge assigns the
        /// references.
        /// </summary>
        public Proof Clone()
        {
            var proof = new Proof();
            proof.Merge(this);
            return proof;
        }

        public bool Equals(Proof other)
        {
            if (other == null)
            {
                return false;
            }

            return Equals(Type, other.Type) &&
                Equals(Status, other.Status) &&
                string.Equals(Description, other.Description) &&
                string.Equals(OauthEndpoint, other.OauthEndpoint) &&
                string.Equals(Pattern, other.Pattern) &&
                Equals(Examples, other.Examples) &&
                Equals(Choices, other.Choices);
        }

        /// <summary>
        /// Returns true when the tracker counts at least one property change, so merging an
        /// identical proof returns false.
        /// </summary>
        public bool Merge(Proof other)
        {
            using (var tracker = GetTracker())
            {
                Choices = other.Choices;
                Description = other.Description;
                Examples = other.Examples;
                OauthEndpoint = other.OauthEndpoint;
                Pattern = other.Pattern;
                Status = other.status;
                Type = other.Type;
                return tracker.ChangeCount > 0;
            }
        }

        /// <summary>
        /// A null array counts as empty, so null and a zero-length array are equal; order matters,
        /// so the arrays ["a","b"] and ["b","a"] are not equal.
        /// </summary>
        private static bool Equals(string[] choices1, string[] choices2)
        {
            choices1 = choices1 ?? new string[0];
            choices2 = choices2 ?? new string[0];
            if (choices1.Length != choices2.Length)
            {
                return false;
            }

            for (int i = 0, c = choices1.Length; i < c; ++i)
            {
                var choice1 = choices1[i];
                var choice2 = choices2[i];
                if (!string.Equals(choice1, choice2))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Clone/Merge/Equals
    }
}
