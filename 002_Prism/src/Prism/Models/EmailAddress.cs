/*
 * Validates email address strings and suggests fixes for common misspellings of mail hosts and
 * top-level domains. TryParse does the core check: it rejects whitespace, lets MailAddress parse
 * the syntax, then applies its own host rules, and only a value that passes every rule is wrapped
 * in an EmailAddress that keeps the original text. Parse and IsEmailAddressValid build on
 * TryParse; one throws on failure and the other returns a resource message. CorrectEmailAddress is
 * separate from validation and rewrites the text through a fixed series of regex substitutions.
 * Those substitutions are driven by the two lookup dictionaries, whose keys are themselves regex
 * fragments.
 */
using Prism.Models.Resources;
using Prism.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Prism.Models
{
    /// <summary>
    /// A representation of an email address.
    /// </summary>
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Reviewed")]
    public sealed class EmailAddress
    {
        /// <summary>
        /// The exact input text that passed TryParse, returned unchanged by ToString; it is not
        /// trimmed or lowercased.
        /// </summary>
        private readonly string value;

        /// <summary>
        /// Private so that instances exist only after TryParse has accepted the text.
        /// </summary>
        private EmailAddress(string value)
        {
            this.value = value;
        }

        public static EmailAddress Parse(string value)
        {
            // Any input that TryParse rejects, including null, surfaces here as
            // ArgumentOutOfRangeException rather than as the exception from the failing check.
            if (!TryParse(value, out var emailAddress))
                throw new ArgumentOutOfRangeException(nameof(value));
            return emailAddress;
        }

        public static bool TryParse(string value, out EmailAddress emailAddress)
        {
            emailAddress = null;
            // Any exception raised inside this block, for example when MailAddress rejects the
            // syntax or the value is null, is swallowed by the empty catch below and reported as
            // false.
            try
            {
                // Whitespace anywhere is rejected up front. This also excludes display-name forms,
                // such as a name followed by an address in angle brackets, that MailAddress would
                // otherwise accept.
                if (value.Any(c => char.IsWhiteSpace(c)))
                    return false;

                var address = new MailAddress(value);

                var host = address.Host;
                // MailAddress returns domain literals with their brackets, and stripping them lets
                // the checks below see the bare host, so "[example.com]" is tested as
                // "example.com".
                if (host.StartsWith("[") && host.EndsWith("]"))
                    host = host.Substring(1, host.Length - 2);

                // A trailing dot, as in "example.com.", is rejected before the host-name check.
                if (host.EndsWith(@"."))
                    return false;

                if (Uri.CheckHostName(host) != UriHostNameType.Dns)
                    return false;

                // The bare host localhost is rejected even though it is a valid DNS name.
                if (PatternHost.IsMatch(host))
                    return false;

                // The host must contain a dot with at least one character before it and at least
                // two characters after it, running to the end. So "a.co" passes, while "a.c" or a
                // host with no dot fails.
                if (!PatternHostTld.IsMatch(host))
                    return false;

                // Stores the original value, not the bracket-stripped host form.
                emailAddress = new EmailAddress(value);
                return true;
            }
            catch { }
            return false;
        }

        public static bool IsEmailAddressValid(string value, out string message)
        {
            message = null;
            // Trimming happens only here. TryParse itself rejects leading or trailing whitespace,
            // so callers that go straight to Parse or TryParse must trim first.
            value = value.TrimSafe();

            if (string.IsNullOrEmpty(value))
            {
                message = Strings.EmailAddressEmpty;
                return false;
            }

            // The parsed address is discarded; only the pass/fail outcome and the message are
            // used.
            if (!TryParse(value, out var address))
            {
                message = Strings.EmailAddressInvalid;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each correction step below runs on the output of the one before, so a host fix can be
        /// followed by a TLD fix in the same call. The result is not validated and may still fail
        /// TryParse. Null or empty input returns null.
        /// </summary>
        public static string CorrectEmailAddress(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            value = value.Trim();

            // Check host misspelling
            var matchHostTypo = PatternHostTypo.Match(value);
            if (matchHostTypo.Success)
            {
                var invalidHost = matchHostTypo.Groups[2].Value;
                // Direct lookup works only for literal keys. A host matched by a pattern key such
                // as "h[a-z]tmail" (for example "hxtmail") misses here, and the fallback tests
                // each key as an anchored regex, giving "hotmail".
                if (!InvalidDomainMap.TryGetValue(invalidHost, out var correctedHostTld))
                {
                    correctedHostTld = IncorrectHostToCorrectHost(invalidHost);
                }

                value = $"{matchHostTypo.Groups[1]}@{correctedHostTld}{matchHostTypo.Groups[3].Value}";
            }

            // Check for missing period between host & TLD
            var matchNoPeriodInHostTld = PatternNoPeriodInDomainTld.Match(value);
            if (matchNoPeriodInHostTld.Success)
            {
                value = $"{matchNoPeriodInHostTld.Groups[1].Value}@{matchNoPeriodInHostTld.Groups[2].Value}.{matchNoPeriodInHostTld.Groups[3].Value}";
            }
            var matchNoTld = PatternNoTld.Match(value);
            if (matchNoTld.Success)
            {
                value = $"{value}.com";
            }


            // Check TLD misspelling
            var matchTldTypo = PatternTldTypo.Match(value);
            // Group 3 must be a whole extension key that ends the string. A correct "com" also
            // matches pattern keys like "co[a-z]" and maps back to "com", so the value stays
            // unchanged.
            if (matchTldTypo.Success)
            {
                var invalidExtension = matchTldTypo.Groups[3].Value;
                if (!InvalidExtensions.TryGetValue(invalidExtension, out var correctedTld))
                {
                    // The fallback tests each key as a regex anchored at both ends, in dictionary
                    // enumeration order, so the first matching key wins; it returns null when no
                    // key matches.
                    correctedTld = IncorrectTldToCorrectTld(invalidExtension);
                }

                value = $"{matchTldTypo.Groups[1].Value}@{matchTldTypo.Groups[2].Value}.{correctedTld}";
            }


            return value;
        }

        private static string IncorrectTldToCorrectTld(string tld)
        {
            foreach (var pair in InvalidExtensions)
            {
                if (tld.IsMatch($"^{pair.Key}$"))
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Same anchored-regex scan as IncorrectTldToCorrectTld, run over the host map instead of
        /// the extension map.
        /// </summary>
        private static string IncorrectHostToCorrectHost(string host)
        {
            foreach (var pair in InvalidDomainMap)
            {
                if (host.IsMatch($"^{pair.Key}$"))
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return value;
        }

        #region Constants

        /// <summary>
        /// Keys are regex fragments, not plain strings. They are joined with "|" into
        /// PatternHostTypo and also tested one by one as anchored patterns, so escapes such as
        /// "g\\.ail" and classes such as "[a-z]ahoo" take effect. A new key containing regex
        /// metacharacters changes what it matches.
        /// </summary>
        public static readonly IDictionary<string, string> InvalidDomainMap = new Dictionary<string, string>
        {
            { "comcat", "comcast" },
            { "comcadt", "comcast" },
            { "comast", "comcast" },
            { "aaol", "aol" },
            { "oaol", "aol" },
            { "ail", "aol" },
            { "gamail", "gmail" },
            { "gmal", "gmail" },
            { "gnail", "gmail" },
            { "gmai", "gmail" },
            { "gmaio", "gmail" },
            { "gamil", "gmail" },
            { "gmaol", "gmail" },
            { "gmaul", "gmail" },
            { "gmial", "gmail" },
            { "gmsil", "gmail" },
            { "gmil", "gmail" },
            { "gmaik", "gmail" },
            { "gmaill", "gmail" },
            { "gmmail", "gmail" },
            { "gmajl", "gmail" },
            { "gmailu", "gmail" },
            { "gmaail", "gmail" },
            { "gmall", "gmail" },
            { "gmaiil", "gmail" },
            { "gmapil", "gmail" },
            { "gmeil", "gmail" },
            { "gmailnn", "gmail" },
            { "g\\.ail", "gmail" },
            { "g\\.mail", "gmail" },
            { "\\d+gmail", "gmail" },
            { "gotmail", "hotmail" },
            { "homtail", "hotmail" },
            { "hormail", "hotmail" },
            { "hotmai", "hotmail" },
            { "hotmil", "hotmail" },
            { "hotmsil", "hotmail" },
            { "hotnail", "hotmail" },
            { "hotmqil", "hotmail" },
            { "hotmal", "hotmail" },
            { "homail", "hotmail" },
            { "hoymail", "hotmail" },
            { "hotail", "hotmail" },
            { "hotmailk", "hotmail" },
            { "hogmail", "hotmail" },
            { "otmail", "hotmail" },
            { "hotamil", "hotmail" },
            { "jotmail", "hotmail" },
            { "htomail", "hotmail" },
            { "hotmial", "hotmail" },
            { "hotnlmail", "hotmail" },
            { "hotma", "hotmail" },
            { "h[a-z]tmail", "hotmail" },
            { "icloid", "icloud" },
            { "yaoo", "yahoo" },
            { "yabhoo", "yahoo" },
            { "yaho", "yahoo" },
            { "yahho", "yahoo" },
            { "yahoi", "yahoo" },
            { "yhaoo", "yahoo" },
            { "yqhoo", "yahoo" },
            { "yshoo", "yahoo" },
            { "yahool", "yahoo" },
            { "yahol", "yahoo" },
            { "yahoom", "yahoo" },
            { "yahooo", "yahoo" },
            { "ayhoo", "yahoo" },
            { "yahhoo", "yahoo" },
            { "yhoo", "yahoo" },
            { "yahpo", "yahoo" },
            { "ahoo", "yahoo" },
            { "yahaa", "yahoo" },
            { "yahoon", "yahoo" },
            { "yaahoo", "yahoo" },
            { "yahioo", "yahoo" },
            { "yahphoo", "yahoo" },
            { "yahhloo", "yahoo" },
            { "yahop", "yahoo" },
            { "yahaoo", "yahoo" },
            { "yahoomail", "yahoo" },
            { "[a-z]ahoo", "yahoo" },
            { "ya[a-z]oo", "yahoo" },
            { "y[a-z]hoo", "yahoo" },
            { "outllok", "outlook" },
            { "outllook", "outlook" },
            { "9utlook", "outlook" },
        };
        /// <summary>
        /// Uses the same key convention as InvalidDomainMap, applied to the text after the host's
        /// dot. Entries such as "com[^\\.]+" or "[a-z]om" map whole families of misspellings to one
        /// TLD.
        /// </summary>
        public static readonly Dictionary<string, string> InvalidExtensions = new Dictionary<string, string>
        {
            // com
            { "om", "com" },
            { "co", "com" },
            { "cm", "com" },
            { "cin", "com" },
            { "ocm", "com" },
            { "clom", "com" },
            { "c9m", "com" },
            { "conm", "com" },
            { "conlm", "com" },
            { "cln", "com" },
            { "xkm", "com" },
            { "fon", "com" },
            { "ciom", "com" },
            { "co\\.", "com" },
            { "co\\.m", "com" },
            { "co\\.lm", "com" },
            { "\\.com\\.com", "com" },
            { "co[a-z]", "com" },
            { "[a-z]com", "com" },
            { "c[a-z]m", "com" },
            { "co{2,}m", "com" },
            { "com[^\\.]+", "com" },
            { "[a-z]om", "com" },
            
            // net
            { "ne", "net" },
            { "nt", "net" },
            { "neet", "net" },
            { "ner", "net" },
            { "nnet", "net" },
            { "met", "net" },
            { "ney", "net" },
            { "net[^\\.]+", "net" },
            { "n[a-z]t", "net" },

            // org
            { "or", "org" },
            { "orf", "org" },
            { "oorg", "org" },
            { "orh", "org" },
            { "org[^\\.]+", "org" },
            { "o[a-z]g", "org" },

            // edu
            { "ed", "edu" },
            { "eu", "edu" },
            { "eedu", "edu" },
            { "wdu", "edu" },
            { "ude", "edu" },
            { "edu[^\\.]+", "edu" },
            { "e[a-z]u", "edu" },
            { "ed[a-z]", "edu" }
        };

        /// <summary>
        /// These static fields are initialized in textual order after the dictionaries above. Three
        /// of the patterns read the dictionary keys, so moving them above the dictionaries would
        /// make type initialization fail.
        /// </summary>
        static readonly Regex PatternHost = RegexUtility.CreateCaseInsensitive("^(localhost)$");
        static readonly Regex PatternHostTld = RegexUtility.CreateCaseInsensitive(@".+?\..{2,}$");
        static readonly Regex PatternHostTypo = RegexUtility.CreateCaseInsensitive($"^(.*)@({string.Join("|", InvalidDomainMap.Keys)})(\\..*$|$)");
        /// <summary>
        /// Matches when the string ends with com, net, org or an extension key placed directly
        /// after a host segment that has no dot; group 2 is the host without its TLD.
        /// </summary>
        static readonly Regex PatternNoPeriodInDomainTld = RegexUtility.CreateCaseInsensitive($"^(.*)@([^\\.]*)(com|net|org|{string.Join("|", InvalidExtensions.Keys)})$");
        static readonly Regex PatternNoTld = RegexUtility.CreateCaseInsensitive("(.*)@([^\\.]+)$");
        static readonly Regex PatternTldTypo = RegexUtility.CreateCaseInsensitive($"^(.*?)@(.*?)\\.({string.Join("|", InvalidExtensions.Keys)})$");

        #endregion
    }
}
