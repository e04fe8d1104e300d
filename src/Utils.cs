using HarmonyLib;

namespace _7DaysToDie_ExtraMod
{
    public static class Utils
    {
        public static bool ModEnabled = true;
        public static bool IsDebug = false;
        public static bool AutoDebug = false;

        public static bool IsHost => ConnectionManager.Instance.IsServer;

        public static World GetWorld()
        {
            return GameManager.Instance.World;
        }

        public static void SetSpeed(EntityAlive entity, float speed, float speedAggro, float speedAggroMax)
        {
            entity.moveSpeed = speed;
            entity.moveSpeedAggro = speedAggro;
            entity.moveSpeedAggroMax = speedAggroMax;
        }

        /// <summary>
        /// Sets the maximum health and the current health to the same value.
        /// </summary>
        public static void SetHealth(EntityAlive entity, float health)
        {
            entity.Stats.Health.Max = health;
            entity.Stats.Health.Value = health;
        }

        /// <summary>
        /// Reads the package's non-public entity id; -1 when it cannot be read.
        /// </summary>
        public static int GetEntityID(NetPackageDamageEntity package)
        {
            Traverse field = Traverse.Create(package).Field("entityId");
            return field.FieldExists() ? field.GetValue<int>() : -1;
        }
    }
}
