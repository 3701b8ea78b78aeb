// Stand-in for the Standard Assets' utility namespace (UnityStandardAssets.Utility), which is not on this machine: the game imports it and uses none of its classes.
namespace UnityStandardAssets.Utility
{
    internal static class UtilityNamespace
    {
    }
}
