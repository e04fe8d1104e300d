/*
 * The editor that Z with F2 opens. A button for each colour of Core.Colors tints, and a button for
 * each EntityModifier preset modifies, every living entity of the world that is not a player. Each
 * change goes out as a net package, so every game applies it.
 */
using System;

using _7DaysToDie_ExtraMod.NetPackages;

using UnityEngine;

namespace _7DaysToDie_ExtraMod.EditorGUI
{
    public class EditorScript : GUIBase
    {
        public override string UIName => "Editor";

        private static readonly (string, Func<float, EntityModifier>)[] Presets =
        {
            ("SmallFast", EntityModifier.SmallFast),
            ("SuperSmall", EntityModifier.SuperSmall),
            ("BigSlow", EntityModifier.BigSlow),
            ("SuperBig", EntityModifier.SuperBig),
            ("SuperSprint", EntityModifier.SuperSprint),
        };

        public override void Create()
        {
            base.Create();

            foreach ((string name, Color color) in Core.Colors)
            {
                CreateButton(holder, name, () => SendToEachEntity(entity =>
                    new NetPackageEntityColor().Setup(entity.entityId, color.r, color.g, color.b, color.a, true)));
            }
            CreateSpacer(holder, 10);
            foreach ((string name, Func<float, EntityModifier> preset) in Presets)
            {
                CreateButton(holder, name, () => SendToEachEntity(entity =>
                {
                    // Each entity gets the preset from its own maximum health.
                    EntityModifier modifier = preset(entity.Stats.Health.Max);
                    return new NetPackageEntitySetModifier().Setup(entity.entityId, modifier.speed, modifier.speedAggro, modifier.speedAggroMax, modifier.scale, modifier.health);
                }));
            }
            CreateButton(holder, "Close", Close);
        }

        /// <summary>
        /// Sends the package made for each living entity that is not a player.
        /// </summary>
        private static void SendToEachEntity(Func<EntityAlive, NetPackage> package)
        {
            foreach (Entity entity in Utils.GetWorld().Entities.list.ToArray())
            {
                if (entity is EntityAlive alive && !(entity is EntityPlayer))
                {
                    ConnectionManager.Instance.SendPackage(package(alive));
                }
            }
        }
    }
}
