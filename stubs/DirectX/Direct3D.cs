// Stand-in for Managed DirectX (Microsoft.DirectX and Microsoft.DirectX.Direct3D), a Windows-only 3D API. It holds
// the types the SimpleGraphics3D viewer of part 007 keeps; nothing is drawn and no graphics device is opened.
namespace Microsoft.DirectX
{
	using System;

	/// <summary>A 3D vector.</summary>
	[Serializable]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z) { this.X = x; this.Y = y; this.Z = z; }

		public override string ToString() { return this.X + ", " + this.Y + ", " + this.Z; }
	}
}

namespace Microsoft.DirectX.Direct3D
{
	using System;
	using System.Drawing;

	/// <summary>The colours of a surface.</summary>
	public struct Material
	{
		public Color Diffuse;
		public Color Ambient;
		public Color Specular;
		public Color Emissive;
		public float SpecularSharpness;
	}

	/// <summary>A graphics device; the stand-in draws nothing.</summary>
	public class Device : IDisposable
	{
		public void Dispose() { }
	}

	/// <summary>A mesh of triangles.</summary>
	public class Mesh : IDisposable
	{
		public void Dispose() { }
	}

	/// <summary>A texture.</summary>
	public class Texture : IDisposable
	{
		public void Dispose() { }
	}

	/// <summary>A buffer of vertices.</summary>
	public class VertexBuffer : IDisposable
	{
		public void Dispose() { }
	}
}
