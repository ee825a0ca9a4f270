// Stand-in for Managed DirectX 1.1 maths (namespace Microsoft.DirectX): Vector2, Vector3 and Matrix,
// with the members the game calls. Matrices use row vectors (v * M), left-handed, as Direct3D does.
using System;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float valueX, float valueY)
        {
            X = valueX;
            Y = valueY;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        private static Matrix _identity()
        {
            Matrix m = new Matrix();
            m.M11 = 1;
            m.M22 = 1;
            m.M33 = 1;
            m.M44 = 1;
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix m = new Matrix();
            m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return m;
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = _identity();
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = _identity();
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            Matrix m = _identity();
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            Matrix m = _identity();
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            Matrix m = _identity();
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        /// <summary>
        /// Scales about scalingCenter along axes turned by scalingRotation, then rotates about
        /// rotationCenter, then translates; all in the XY plane.
        /// </summary>
        public static Matrix Transformation2D(Vector2 scalingCenter, float scalingRotation, Vector2 scaling, Vector2 rotationCenter, float rotation, Vector2 translation)
        {
            return Translation(-scalingCenter.X, -scalingCenter.Y, 0) * RotationZ(-scalingRotation)
                * Scaling(scaling.X, scaling.Y, 1)
                * RotationZ(scalingRotation) * Translation(scalingCenter.X, scalingCenter.Y, 0)
                * Translation(-rotationCenter.X, -rotationCenter.Y, 0) * RotationZ(rotation)
                * Translation(rotationCenter.X, rotationCenter.Y, 0)
                * Translation(translation.X, translation.Y, 0);
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = 1f / (float)Math.Tan(fieldOfViewY / 2);
            Matrix m = new Matrix();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = zfarPlane / (zfarPlane - znearPlane);
            m.M34 = 1;
            m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
            return m;
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = _normalize(new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z));
            Vector3 x = _normalize(_cross(cameraUpVector, z));
            Vector3 y = _cross(z, x);
            Matrix m = _identity();
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -_dot(x, cameraPosition);
            m.M42 = -_dot(y, cameraPosition);
            m.M43 = -_dot(z, cameraPosition);
            return m;
        }

        private static Vector3 _cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        private static float _dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static Vector3 _normalize(Vector3 v)
        {
            float len = (float)Math.Sqrt(_dot(v, v));
            return new Vector3(v.X / len, v.Y / len, v.Z / len);
        }
    }
}
