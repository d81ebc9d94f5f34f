/*
 * Names four commute states for a licence node, numbered 0 to 3.
 */
namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public enum LicenseNodeState
    {
        NotCommute,
        NeedToCommute,
        NeedToCheckin,
        IsCommuted
    }
}
