// Part of the Unity engine stand-in (stubs/UnityEngine): a GUI rectangle (x, y from the top left, width, height).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        private float m_X;
        private float m_Y;
        private float m_Width;
        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_X = x;
            m_Y = y;
            m_Width = width;
            m_Height = height;
        }

        public Rect(Rect source) : this(source.m_X, source.m_Y, source.m_Width, source.m_Height)
        {
        }

        public float x { get { return m_X; } set { m_X = value; } }
        public float y { get { return m_Y; } set { m_Y = value; } }
        public float width { get { return m_Width; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>Moving an edge keeps the opposite edge where it is, as in Unity.</summary>
        public float xMin
        {
            get { return m_X; }
            set { m_Width = xMax - value; m_X = value; }
        }

        public float xMax
        {
            get { return m_X + m_Width; }
        }

        public float yMin
        {
            get { return m_Y; }
            set { m_Height = yMax - value; m_Y = value; }
        }

        public float yMax
        {
            get { return m_Y + m_Height; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }
    }
}
