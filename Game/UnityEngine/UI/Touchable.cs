using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// Another Raycast target that doesn't give a shit about alpha.
    /// </summary>

    public class Touchable : Graphic
    {
        /// <summary>
        /// Always hits, so touches are caught whatever the alpha or shape.
        /// </summary>
        public override bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return true;
        }

        /// <summary>
        /// Emits no geometry, so nothing is ever drawn.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
