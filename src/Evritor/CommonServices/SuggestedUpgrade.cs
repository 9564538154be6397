/*
 * Version comparison result; None also covers equal or unparsable versions.
 */
namespace Evritor.CommonServices
{
    public enum SuggestedUpgrade
    {
        None,
        Upgrade,
        Downgrade
    }
}
