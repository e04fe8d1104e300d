/*
 * Provides a template for registering custom entity classes, and a set of creature stat presets.
 * Subclasses supply a name and a built EntityClass, and Init stores that class in EntityClass.list
 * under the hash code of the name. EntityModifier holds speed, scale and health values and applies
 * them to a live entity through the Utils helpers.
 */
using UnityEngine;

namespace _7DaysToDie_ExtraMod
{
    public abstract class EntityClassManager
    {
        public EntityClass _class;
        
        public abstract string className { get; }
        
        public abstract EntityClass CreateClass(); 
        
        /// <summary>
        /// The key is className.GetHashCode(). Any exception from CreateClass or from the Add is
        /// logged and swallowed; if only the Add fails, _class still holds the built class.
        /// </summary>
        public void Init()
        {
            Core.logger.Msg($"Creating EntityClass {className} as {className.GetHashCode()}...");
            try
            {
                _class = CreateClass();
                EntityClass.list.Add(className.GetHashCode(), _class);
            }
            catch (System.Exception ex)
            {
                Core.logger.Warning("Failed to create class, check following error");
                Core.logger.Error(ex);
            }
        }
    }

    public class EntityModifier
    {
        public float speed;
        public float speedAggro;
        public float speedAggroMax;
        public float scale;
        public float health;

        public EntityModifier(float _speed, float _speedAggro, float _speedAggroMax, float _scale, float _health) {
            speed = _speed;
            speedAggro = _speedAggro;
            speedAggroMax = _speedAggroMax;
            scale = _scale;
            health = _health;
        }

        public void Apply(int entityID)
        {
            // The id is resolved through the current world. A missing id, or an entity that is not
            // an EntityAlive, becomes null through the as cast, and nothing is applied.
            Apply(Utils.GetWorld().GetEntity(entityID) as EntityAlive);
        }

        /// <summary>
        /// Sets the three speeds, then scale, then health. Each value replaces the entity's current
        /// one rather than multiplying it.
        /// </summary>
        public void Apply(EntityAlive entity)
        {
            if (entity == null)
            {
                return;
            }
            Utils.SetSpeed(entity, speed, speedAggro, speedAggroMax);
            entity.SetScale(scale);
            Utils.SetHealth(entity, health);
        }

        /// <summary>
        /// Each preset takes the entity's base health h. SmallFast, SuperSmall and SuperSprint
        /// ignore h and use a fixed health, while BigSlow and SuperBig scale it; for example, h =
        /// 100 gives 125 and 134.5.
        /// </summary>
        public static System.Func<float, EntityModifier> SmallFast = (float h) => new EntityModifier(4, 6, 8, 0.55f, 15);
        public static System.Func<float, EntityModifier> SuperSmall = (float h) => new EntityModifier(8, 10, 12, 0.45f, 1);
        public static System.Func<float, EntityModifier> BigSlow = (float h) => new EntityModifier(0.25f, 0.65f, 0.95f, 1.25f, h * 1.25f);
        public static System.Func<float, EntityModifier> SuperBig = (float h) => new EntityModifier(0.05f, 0.25f, 0.35f, 1.5f, h * 1.345f);
        public static System.Func<float, EntityModifier> SuperSprint = (float h) => new EntityModifier(15, 15, 15, 0.85f, 30);
    }
}
