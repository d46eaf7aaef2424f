// Stand-in for Unity.Entities (preview ECS package): World, EntityManager, entities, ComponentSystem with [Inject] groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public interface IComponentData
    {
    }

    public interface ISharedComponentData
    {
    }

    public struct Entity
    {
        public int Index;
    }

    public struct ComponentType
    {
        public Type Type;

        public static implicit operator ComponentType(Type type)
        {
            return new ComponentType { Type = type };
        }
    }

    public struct EntityArchetype
    {
        internal ComponentType[] Types;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UpdateBeforeAttribute : Attribute
    {
        public Type SystemType { get; }

        public UpdateBeforeAttribute(Type systemType)
        {
            SystemType = systemType;
        }
    }

    public struct EntityArray
    {
        readonly List<Entity> entities;

        internal EntityArray(List<Entity> entities)
        {
            this.entities = entities;
        }

        public Entity this[int index] => entities[index];
    }

    public struct ComponentDataArray<T> where T : struct, IComponentData
    {
        readonly EntityManager manager;
        readonly List<Entity> entities;

        internal ComponentDataArray(EntityManager manager, List<Entity> entities)
        {
            this.manager = manager;
            this.entities = entities;
        }

        public T this[int index]
        {
            get => manager.GetComponentData<T>(entities[index]);
            set => manager.SetComponentData(entities[index], value);
        }
    }

    public class EntityManager
    {
        readonly SortedDictionary<int, Dictionary<Type, object>> entities = new SortedDictionary<int, Dictionary<Type, object>>();
        int nextIndex = 1;

        public EntityArchetype CreateArchetype(params ComponentType[] types)
        {
            return new EntityArchetype { Types = types };
        }

        public Entity CreateEntity(EntityArchetype archetype)
        {
            var components = new Dictionary<Type, object>();
            foreach (ComponentType type in archetype.Types)
            {
                components[type.Type] = Activator.CreateInstance(type.Type);
            }
            // Indices only grow and are never reused, so no Version is kept; Unity recycles
            // indices and bumps Entity.Version.
            Entity entity = new Entity { Index = nextIndex++ };
            entities[entity.Index] = components;
            return entity;
        }

        public void DestroyEntity(Entity entity)
        {
            entities.Remove(entity.Index);
        }

        /// <summary>
        /// Returns a plain array in ascending index order; Unity's returns a NativeArray that the
        /// caller must dispose.
        /// </summary>
        public Entity[] GetAllEntities()
        {
            return entities.Keys.Select(index => new Entity { Index = index }).ToArray();
        }

        public bool HasComponent<T>(Entity entity)
        {
            return entities.TryGetValue(entity.Index, out var components) && components.ContainsKey(typeof(T));
        }

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
        {
            return (T)entities[entity.Index][typeof(T)];
        }

        /// <summary>
        /// Sets the component even when the entity lacks it, where Unity's throws.
        /// </summary>
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            entities[entity.Index][typeof(T)] = componentData;
        }

        public void AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            entities[entity.Index][typeof(T)] = componentData;
        }

        public T GetSharedComponentData<T>(Entity entity) where T : struct, ISharedComponentData
        {
            return (T)entities[entity.Index][typeof(T)];
        }

        public void AddSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData
        {
            entities[entity.Index][typeof(T)] = componentData;
        }

        internal IEnumerable<string> Lines()
        {
            return entities.Select(pair => "entity " + pair.Key + ": " + string.Join(", ", pair.Value.Values.Select(c =>
                c.GetType().Name + string.Concat(c.GetType().GetFields().Select(f => " " + f.Name + "=" + Describe(f.GetValue(c)))))));
        }

        static string Describe(object value)
        {
            if (value is Mathematics.float3 v) return ((UnityEngine.Vector3)v).ToString();
            if (value is Entity e) return "entity " + e.Index;
            if (value is UnityEngine.Material m) return "material " + m.color;
            return value is UnityEngine.Object o ? "\"" + o.name + "\"" : Convert.ToString(value);
        }

        internal List<Entity> Query(ComponentType[] types)
        {
            return entities.Where(pair => types.All(type => pair.Value.ContainsKey(type.Type))).Select(pair => new Entity { Index = pair.Key }).ToList();
        }
    }

    public class EntityCommandBuffer
    {
        readonly List<Action<EntityManager>> commands = new List<Action<EntityManager>>();

        public void DestroyEntity(Entity entity)
        {
            commands.Add(manager => manager.DestroyEntity(entity));
        }

        internal void Playback(EntityManager manager)
        {
            foreach (Action<EntityManager> command in commands)
            {
                command(manager);
            }
        }
    }

    public abstract class ComponentSystem
    {
        protected EntityCommandBuffer PostUpdateCommands { get; private set; }

        protected abstract void OnUpdate();

        internal void Update(EntityManager manager)
        {
            InjectGroups(manager);
            PostUpdateCommands = new EntityCommandBuffer();
            OnUpdate();
            PostUpdateCommands.Playback(manager);
        }

        void InjectGroups(EntityManager manager)
        {
            const BindingFlags instanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Only a member named Length, EntityArray members and ComponentDataArray members are
            // filled, and the group matches on ComponentDataArray types alone; Unity's injection
            // also handles shared-component and other arrays.
            foreach (FieldInfo groupField in GetType().GetFields(instanceFields).Where(f => f.IsDefined(typeof(InjectAttribute))))
            {
                FieldInfo[] members = groupField.FieldType.GetFields(instanceFields);
                ComponentType[] types = members.Where(m => m.FieldType.IsGenericType && m.FieldType.GetGenericTypeDefinition() == typeof(ComponentDataArray<>))
                    .Select(m => (ComponentType)m.FieldType.GetGenericArguments()[0]).ToArray();
                List<Entity> found = manager.Query(types);
                object group = Activator.CreateInstance(groupField.FieldType);
                foreach (FieldInfo member in members)
                {
                    if (member.Name == "Length")
                    {
                        member.SetValue(group, found.Count);
                    }
                    else if (member.FieldType == typeof(EntityArray))
                    {
                        member.SetValue(group, new EntityArray(found));
                    }
                    else if (types.Any(type => member.FieldType == typeof(ComponentDataArray<>).MakeGenericType(type.Type)))
                    {
                        member.SetValue(group, Activator.CreateInstance(member.FieldType, instanceFields, null, new object[] { manager, found }, null));
                    }
                }
                groupField.SetValue(this, group);
            }
        }
    }

    public class World
    {
        static World active;

        readonly Dictionary<Type, object> managers = new Dictionary<Type, object>();
        readonly List<ComponentSystem> systems = new List<ComponentSystem>();

        public static World Active
        {
            get
            {
                if (active == null)
                {
                    active = new World();
                    // Unlike Unity, which builds the default world at startup, this world is made
                    // on the first read of Active and is hooked into Engine.UpdateHooks.
                    UnityEngine.Engine.UpdateHooks.Add(active.Update);
                }
                return active;
            }
        }

        static World()
        {
            UnityEngine.Engine.ResetHooks.Add(DisposeAllWorlds);
        }

        World()
        {
            managers[typeof(EntityManager)] = new EntityManager();
            Assembly entities = typeof(World).Assembly;
            List<Type> order = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == entities || a.GetReferencedAssemblies().Any(r => r.FullName == entities.FullName))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(ComponentSystem)) && !t.IsAbstract)
                .OrderBy(t => t.FullName).ToList();
            // Each system moves once, just ahead of its UpdateBefore target, in one pass over the
            // name-sorted list; Unity instead sorts by all UpdateBefore and UpdateAfter
            // constraints together.
            foreach (Type type in order.ToArray())
            {
                UpdateBeforeAttribute before = type.GetCustomAttribute<UpdateBeforeAttribute>();
                if (before != null && order.IndexOf(type) > order.IndexOf(before.SystemType))
                {
                    order.Remove(type);
                    order.Insert(order.IndexOf(before.SystemType), type);
                }
            }
            foreach (Type type in order)
            {
                var system = (ComponentSystem)Activator.CreateInstance(type, true);
                managers[type] = system;
                systems.Add(system);
            }
        }

        public T GetOrCreateManager<T>() where T : class
        {
            // Throws for a type the constructor did not build, where Unity's creates the manager.
            return (T)managers[typeof(T)];
        }

        internal void Update()
        {
            EntityManager manager = GetOrCreateManager<EntityManager>();
            Unity.Transforms.AttachFollower.RecordNewOffsets(manager);
            foreach (ComponentSystem system in systems)
            {
                system.Update(manager);
            }
            Unity.Transforms.AttachFollower.FollowParents(manager);
        }

        public static IEnumerable<string> EntityLines()
        {
            return active == null ? Enumerable.Empty<string>() : active.GetOrCreateManager<EntityManager>().Lines();
        }

        public static void DisposeAllWorlds()
        {
            UnityEngine.Engine.UpdateHooks.Remove(active == null ? null : active.Update);
            active = null;
        }
    }
}
