// Stands in for the runtime's entity classes (Entity, Ped, Vehicle, Prop) on both sides: each wraps an
// entry of the Host's world data (position, heading, model, vehicle, decorators, state bag).
using System;
using CitizenFX.Core.StandIn;
using StandIn.Contract;

namespace CitizenFX.Core
{
    public abstract partial class Entity : IEquatable<Entity>
    {
        protected Entity(int handle) { Handle = handle; }

        public int Handle { get; protected set; }
        internal EntityData Data => Runtime.Instance.Bridge.World.Get(Handle);
        internal static WorldState World => Runtime.Instance.Bridge.World;

        public bool Exists() => Data != null;
        public static bool Exists(Entity entity) => entity != null && entity.Exists();
        /// <summary>
        /// In this stub the network ID is just the handle, and FromNetworkId returns the entity
        /// with that handle; in CitizenFX a network ID is a separate number that the runtime maps
        /// to and from a local handle.
        /// </summary>
        public int NetworkId => Handle;
        public Model Model => new Model(Data?.Model ?? 0);
        public StateBag State => new StateBag("entity:" + Handle);

        public virtual Vector3 Position
        {
            get { var d = Data; return d == null ? Vector3.Zero : new Vector3(d.X, d.Y, d.Z); }
            set { var d = Data; if (d != null) { d.X = value.X; d.Y = value.Y; d.Z = value.Z; d.Indoors = true; } }
        }

        public float Heading
        {
            get => Data?.Heading ?? 0;
            set { var d = Data; if (d != null) d.Heading = value; }
        }

        /// <summary>
        /// This stub keeps only the Z component as heading, returning zero pitch and roll and
        /// dropping X and Y on set, unlike CitizenFX, which reads and writes all three axes.
        /// </summary>
        public Vector3 Rotation { get => new Vector3(0, 0, Heading); set => Heading = value.Z; }

        public bool IsPositionFrozen
        {
            get => Data?.Frozen ?? false;
            set { var d = Data; if (d != null) d.Frozen = value; }
        }

        public bool IsVisible
        {
            get => Data?.Visible ?? false;
            set { var d = Data; if (d != null) d.Visible = value; }
        }

        public bool IsCollisionEnabled
        {
            get => Data?.Collision ?? false;
            set { var d = Data; if (d != null) d.Collision = value; }
        }

        public void Delete() => World.Entities.Remove(Handle);

        public static Entity FromHandle(int handle)
        {
            switch (World.Get(handle)?.Kind)
            {
                case EntityKind.Ped: return new Ped(handle);
                case EntityKind.Vehicle: return new Vehicle(handle);
                case EntityKind.Object: return new Prop(handle);
                default: return null;
            }
        }

        public static Entity FromNetworkId(int networkId) => FromHandle(networkId);

        public bool Equals(Entity other) => !(other is null) && other.Handle == Handle;
        public override bool Equals(object obj) => obj is Entity e && Equals(e);
        public override int GetHashCode() => Handle;
        public static bool operator ==(Entity a, Entity b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !(a == b);
    }

    public sealed partial class Ped : Entity { public Ped(int handle) : base(handle) { } }
    public sealed partial class Vehicle : Entity { public Vehicle(int handle) : base(handle) { } }
    public sealed partial class Prop : Entity { public Prop(int handle) : base(handle) { } }
}
