/*
 * Three chain input modes: P7B bundle, public CA, private CA.
 */
namespace PRISM.Services;

public enum ChainInputMode
{
    P7BBundle,
    PublicCA,
    PrivateCA
}
