// Stands in for the script runtime's maths and model types (Vector3, Model), shared by client and server.
using System;
using Newtonsoft.Json;
using StandIn.Contract;

namespace CitizenFX.Core
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vector3 : IEquatable<Vector3>
    {
        [JsonProperty] public float X;
        [JsonProperty] public float Y;
        [JsonProperty] public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);

        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public float Length() => (float)Math.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z;

        public float DistanceToSquared(Vector3 o) => (this - o).LengthSquared();
        public float DistanceTo(Vector3 o) => (float)Math.Sqrt(DistanceToSquared(o));
        public float DistanceToSquared2D(Vector3 o) => (X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y);
        public static float Distance(Vector3 a, Vector3 b) => a.DistanceTo(b);
        public static float DistanceSquared(Vector3 a, Vector3 b) => a.DistanceToSquared(b);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3 a) => a * s;
        public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
        public bool Equals(Vector3 o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        /// <summary>
        /// Always formats with the invariant culture, so the decimal separator is a point on every
        /// machine; the real Vector3 formats with the current culture.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"X:{X} Y:{Y} Z:{Z}");
    }

    /// <summary>A model name hash.</summary>
    public struct Model : IEquatable<Model>
    {
        public Model(int hash) { Hash = hash; }
        public Model(uint hash) { Hash = unchecked((int)hash); }
        public Model(string name) { Hash = WorldState.Hash(name); }

        public int Hash { get; }

        public static implicit operator Model(int hash) => new Model(hash);
        public static implicit operator Model(uint hash) => new Model(hash);
        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator int(Model m) => m.Hash;
        public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
        public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;
        public bool Equals(Model o) => Hash == o.Hash;
        public override bool Equals(object o) => o is Model m && Equals(m);
        public override int GetHashCode() => Hash;
        public override string ToString() => "0x" + Hash.ToString("X8");
    }
}
