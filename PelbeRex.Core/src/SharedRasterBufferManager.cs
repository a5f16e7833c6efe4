using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// One merge thread's cell buffer, reused from job to job. Init sets the raster size: a buffer
    /// of that size is cleared and kept, one of another size is replaced. Each Get returns the
    /// buffer of its cell type, width * height cells.
    /// </summary>
    internal class SharedRasterBufferManager
    {
        private int m_Length;
        private int[] m_IntBuffer;
        private double[] m_DoubleBuffer;
        private float[] m_FloatBuffer;

        public void Init(int width, int height)
        {
            this.m_Length = width * height;

            if (this.m_IntBuffer != null && this.m_IntBuffer.Length == this.m_Length) Array.Clear(this.m_IntBuffer, 0, this.m_Length); else this.m_IntBuffer = null;
            if (this.m_DoubleBuffer != null && this.m_DoubleBuffer.Length == this.m_Length) Array.Clear(this.m_DoubleBuffer, 0, this.m_Length); else this.m_DoubleBuffer = null;
            if (this.m_FloatBuffer != null && this.m_FloatBuffer.Length == this.m_Length) Array.Clear(this.m_FloatBuffer, 0, this.m_Length); else this.m_FloatBuffer = null;
        }

        public int[] GetSharedIntBuffer()
        {
            if (this.m_IntBuffer == null) this.m_IntBuffer = new int[this.m_Length];
            return this.m_IntBuffer;
        }

        public double[] GetSharedDoubleBuffer()
        {
            if (this.m_DoubleBuffer == null) this.m_DoubleBuffer = new double[this.m_Length];
            return this.m_DoubleBuffer;
        }

        public float[] GetSharedFloatBuffer()
        {
            if (this.m_FloatBuffer == null) this.m_FloatBuffer = new float[this.m_Length];
            return this.m_FloatBuffer;
        }
    }
}
