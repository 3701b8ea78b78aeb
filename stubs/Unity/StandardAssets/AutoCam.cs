// Stand-in for the Standard Assets' AutoCam camera rig (UnityStandardAssets.Cameras), which is not on this machine: it holds its target.
using UnityEngine;

namespace UnityStandardAssets.Cameras
{
    public class AutoCam : MonoBehaviour
    {
        [SerializeField] protected Transform m_Target;

        public Transform Target => m_Target;

        public virtual void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }
    }
}
