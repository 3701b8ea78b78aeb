// Stand-in for Polybrush, which is not on this machine: the brush mirror axis flags.
namespace Polybrush
{
    [System.Flags]
    public enum z_BrushMirror
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
