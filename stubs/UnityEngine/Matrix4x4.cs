/*
 * Stand-in for the Unity engine: UnityEngine.Matrix4x4, used for the transforms' world/local
 * conversions (TRS, product, inverse, point and vector products).
 */
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		readonly float[] m;

		Matrix4x4(float[] values)
		{
			m = values;
		}

		float[] M
		{
			get { return m ?? new float[16]; }
		}

		/// <summary>
		/// Read-only here, unlike Unity, whose indexer can also be set.
		/// </summary>
		public float this[int row, int column]
		{
			get { return M[row * 4 + column]; }
		}

		public static Matrix4x4 identity
		{
			get
			{
				float[] v = new float[16];
				v[0] = v[5] = v[10] = v[15] = 1f;
				return new Matrix4x4(v);
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
			Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
			Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4(new float[]
			{
				xAxis.x, yAxis.x, zAxis.x, pos.x,
				xAxis.y, yAxis.y, zAxis.y, pos.y,
				xAxis.z, yAxis.z, zAxis.z, pos.z,
				0f, 0f, 0f, 1f
			});
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[] x = a.M;
			float[] y = b.M;
			float[] r = new float[16];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
					{
						sum += x[i * 4 + k] * y[k * 4 + j];
					}
					r[i * 4 + j] = sum;
				}
			}
			return new Matrix4x4(r);
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			float[] v = M;
			return new Vector3(
				v[0] * p.x + v[1] * p.y + v[2] * p.z + v[3],
				v[4] * p.x + v[5] * p.y + v[6] * p.z + v[7],
				v[8] * p.x + v[9] * p.y + v[10] * p.z + v[11]);
		}

		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				float[] v = M;
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++)
					{
						a[i, j] = v[i * 4 + j];
					}
					a[i, i + 4] = 1.0;
				}
				for (int c = 0; c < 4; c++)
				{
					int pivot = c;
					for (int r = c + 1; r < 4; r++)
					{
						if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
						{
							pivot = r;
						}
					}
					if (Math.Abs(a[pivot, c]) < 1e-12)
					{
						return new Matrix4x4(new float[16]);
					}
					for (int k = 0; k < 8; k++)
					{
						double t = a[c, k];
						a[c, k] = a[pivot, k];
						a[pivot, k] = t;
					}
					double d = a[c, c];
					for (int k = 0; k < 8; k++)
					{
						a[c, k] /= d;
					}
					for (int r = 0; r < 4; r++)
					{
						if (r != c && a[r, c] != 0.0)
						{
							double f = a[r, c];
							for (int k = 0; k < 8; k++)
							{
								a[r, k] -= f * a[c, k];
							}
						}
					}
				}
				float[] result = new float[16];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++)
					{
						result[i * 4 + j] = (float)a[i, j + 4];
					}
				}
				return new Matrix4x4(result);
			}
		}
	}
}
