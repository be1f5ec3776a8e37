/*
 * Four license states: loading, trial, expired trial and licensed.
 */
namespace PRISM.Services;

public enum LicenseStateKind
{
    Loading,
    Trial,
    TrialExpired,
    Licensed
}
