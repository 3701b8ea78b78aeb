/*
 * Maps mirror flags to a sign vector: each flagged axis is -1 and the others 1, so X|Z gives (-1,
 * 1, -1).
 */
namespace Polybrush
{
	public static class z_BrushMirrorUtility
	{
		public static UnityEngine.Vector3 ToVector3(this z_BrushMirror mirror)
		{
			var m = mirror;
			var v = UnityEngine.Vector3.one;

			if((m & z_BrushMirror.X) > 0) v.x = -1;
			if((m & z_BrushMirror.Y) > 0) v.y = -1;
			if((m & z_BrushMirror.Z) > 0) v.z = -1;

			return v;
		}
	}
}
