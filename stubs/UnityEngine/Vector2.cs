// Part of the Unity engine stand-in (stubs/UnityEngine): a 2D vector (GUI positions among others).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
