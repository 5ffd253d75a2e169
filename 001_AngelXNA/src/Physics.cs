using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace AngelXNA
{
    /// <summary>
    /// The game's one physics world and the objects that build their bodies in it. Objects register
    /// when they are made; CreatePhysicsObjects builds every registered object's bodies once the
    /// level is loaded, and objects spawned after that build theirs at once.
    /// </summary>
    public static class Physics
    {
        /// <summary>
        /// Fixture category bits, laid out like the map's collision flags (Ice is flag 6). Terrain
        /// takes the bit the map leaves free; Lethal and IntTral sit above the map's flags.
        /// </summary>
        [Flags]
        public enum CollisionLayer
        {
            Terrain = 1 << 0,
            Ice = 1 << 6,
            Lethal = 1 << 9,
            IntTral = 1 << 10,
        }

        private static World s_world;
        private static List<IUsePhysics> s_objects = new List<IUsePhysics>();
        private static List<IUsePhysics> s_created = new List<IUsePhysics>();
        private static bool s_bObjectsCreated;

        private static object s_rayIgnoreObj;
        private static int s_rayCollisionFlags;
        private static bool s_bRayHit;
        private static Vector2 s_rayHitPoint;

        public static World World
        {
            get { return s_world; }
        }

        /// <summary>
        /// Starts a fresh world without gravity: the game is seen from above.
        /// </summary>
        public static void Init()
        {
            s_world = new World(Vector2.Zero);
        }

        /// <summary>
        /// Drops the world and every registration.
        /// </summary>
        public static void Clear()
        {
            s_objects.Clear();
            s_created.Clear();
            s_bObjectsCreated = false;
            s_world = null;
        }

        public static void RegisterPhysicsObject(IUsePhysics obj)
        {
            if (obj != null && !s_objects.Contains(obj))
            {
                s_objects.Add(obj);
            }
        }

        public static void UnregisterPhysicsObject(IUsePhysics obj)
        {
            s_objects.Remove(obj);
            s_created.Remove(obj);
        }

        public static void CreatePhysicsObjects()
        {
            if (s_world == null)
            {
                return;
            }
            s_bObjectsCreated = true;
            IUsePhysics[] objects = s_objects.ToArray();
            for (int i = 0; i < objects.Length; ++i)
            {
                Create(objects[i]);
            }
        }

        public static void DestroyPhysicsObjects()
        {
            s_bObjectsCreated = false;
            IUsePhysics[] created = s_created.ToArray();
            s_created.Clear();
            for (int i = 0; i < created.Length; ++i)
            {
                created[i].DestroyPhysics();
            }
            if (s_world != null)
            {
                s_world.ProcessChanges();
            }
        }

        /// <summary>
        /// Registers an object made during play; once the level's objects exist it builds its
        /// bodies straight away.
        /// </summary>
        public static void Spawn(IUsePhysics obj)
        {
            RegisterPhysicsObject(obj);
            if (s_bObjectsCreated && s_world != null)
            {
                Create(obj);
            }
        }

        private static void Create(IUsePhysics obj)
        {
            if (!s_created.Contains(obj))
            {
                s_created.Add(obj);
                obj.CreatePhysics();
            }
        }

        /// <summary>
        /// Casts from start to end against fixtures in any of collisionFlags' categories, skipping
        /// those whose fixture or body carries ignoreObj. Returns whether one was hit and the
        /// nearest hit point.
        /// </summary>
        public static bool RayCastClosestPoint(Vector2 start, Vector2 end, int collisionFlags, object ignoreObj, out Vector2 point)
        {
            point = Vector2.Zero;
            if (s_world == null || start == end)
            {
                return false;
            }
            lock (s_world)
            {
                s_rayIgnoreObj = ignoreObj;
                s_rayCollisionFlags = collisionFlags;
                s_bRayHit = false;
                s_world.RayCast(RayCastClosestCallback, start, end);
                s_rayIgnoreObj = null;
                point = s_rayHitPoint;
                return s_bRayHit;
            }
        }

        private static float RayCastClosestCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            if (((int)fixture.CollisionFilter.CollisionCategories & s_rayCollisionFlags) == 0)
            {
                return -1;
            }
            if (s_rayIgnoreObj != null && (fixture.UserData == s_rayIgnoreObj || fixture.Body.UserData == s_rayIgnoreObj))
            {
                return -1;
            }
            s_bRayHit = true;
            s_rayHitPoint = point;
            return fraction;
        }
    }
}
