/*
 * Keeps a circular zone of the world locked by using Harmony to patch game methods, so that
 * interactions, station use, damage and removal are skipped for patched components positioned
 * inside it. MarketLockPlugin binds the zone's center, radius and enable flag from BepInEx config
 * in Awake, then applies every patch class in the assembly. Each patch calls its static helpers.
 * Prefixes either return false to skip the original method, or also force a false result and show
 * a throttled message to the local player. Crafting stations inside the zone also lose their
 * ranges and are dropped from lookup results. While running as server, ownership changes on
 * protected piece objects are redirected to the local session.
 */
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace GrandMarketLock
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class MarketLockPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id, so OnDestroy's UnpatchSelf removes exactly the
        /// patches applied under this string.
        /// </summary>
        public const string PluginGuid = "ixtano.grandmarket.marketlock";
        public const string PluginName = "Grand Market Lock";
        public const string PluginVersion = "0.2.1";

        /// <summary>
        /// Static so the static patch classes can read them directly. They stay null until Awake
        /// binds them, which is why Inside checks Enabled for null first.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<float> CenterX;
        internal static ConfigEntry<float> CenterZ;
        internal static ConfigEntry<float> Radius;
        internal static ConfigEntry<string> DeniedMessage;
        internal static ConfigEntry<int> ConfigSchema;

        private Harmony _harmony;
        /// <summary>
        /// Shared by every BlockInteract call and compared against Time.time in seconds, so at most
        /// one denial message appears per second across all blocked objects.
        /// </summary>
        private static float _lastMessageTime;

        private void Awake()
        {
            Enabled = Config.Bind("Market", "Enabled", true, "Protect the Grand Market display area.");
            CenterX = Config.Bind("Market", "Center X", -841.32f, "Grand Market center X.");
            CenterZ = Config.Bind("Market", "Center Z", 400.26f, "Grand Market center Z.");
            Radius = Config.Bind("Market", "Radius", 120f, "Horizontal protected radius in meters.");
            DeniedMessage = Config.Bind("Market", "Denied message", "Grand Market: objeto de exhibición", "Message shown for blocked interactions.");
            // Defaults to 1, so a freshly created config file also passes through the migration
            // below on its first load.
            ConfigSchema = Config.Bind("Internal", "Config schema", 1, "Internal migration marker.");
            // Runs once per config file. After the schema is written as 2, later manual edits to
            // Radius survive restarts instead of being reset to 120.
            if (ConfigSchema.Value < 2)
            {
                Radius.Value = 120f;
                ConfigSchema.Value = 2;
                Config.Save();
                Logger.LogInfo("Migrated legacy GrandMarketLock config to 120m protected radius.");
            }
            // Patching comes after all the Bind calls because the patches read CenterX, CenterZ,
            // Radius and DeniedMessage without null checks. Only Enabled is guarded.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            Logger.LogInfo($"Grand Market Lock active at ({CenterX.Value:F1}, {CenterZ.Value:F1}), r={Radius.Value:F1}m");
        }

        private void OnDestroy() => _harmony?.UnpatchSelf();

        /// <summary>
        /// A null or destroyed component counts as outside, because Unity's overloaded null
        /// comparison applies to Component. Patches then fall through to the original method.
        /// </summary>
        internal static bool Inside(Component c) => c != null && Inside(c.transform.position);

        /// <summary>
        /// Tests horizontal distance only, so the zone is a vertical cylinder. Comparing squared
        /// values avoids a square root. For example, with the default center (-841.32, 400.26) and
        /// radius 120, the point (-741.32, y, 460.26) gives dx=100 and dz=60. That is
        /// 10000+3600=13600, which is at most 14400, so the point is inside at any height y.
        /// </summary>
        internal static bool Inside(Vector3 p)
        {
            if (Enabled == null || !Enabled.Value) return false;
            float dx = p.x - CenterX.Value, dz = p.z - CenterZ.Value;
            return dx * dx + dz * dz <= Radius.Value * Radius.Value;
        }

        /// <summary>
        /// True only when all of these hold: the ZDO lies inside the zone, this process is the
        /// server, and the ZDO's prefab carries a Piece component. Non-piece objects such as items
        /// or creatures inside the zone are not affected.
        /// </summary>
        internal static bool IsProtectedPiece(ZDO zdo)
        {
            if (zdo == null || !Inside(zdo.GetPosition())) return false;
            // On clients, or before networking exists, this always returns false. The ownership
            // redirect in the SetOwner patch therefore only takes effect server-side.
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return false;
            if (ZNetScene.instance == null) return false;
            // Resolves the prefab id stored in the ZDO to its prefab GameObject. An unknown id
            // yields null and the method returns false.
            GameObject prefab = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
            return prefab != null && prefab.GetComponent<Piece>() != null;
        }

        /// <summary>
        /// Returns true (block) purely from the position test. A null or non-local user is still
        /// blocked, just without a message. Callers turn a true result into a skipped original with
        /// a false __result.
        /// </summary>
        internal static bool BlockInteract(Component c, Humanoid user = null)
        {
            if (!Inside(c)) return false;
            // Only the local player sees the message. The one-second gap keeps repeated presses
            // from flooding the center of the screen.
            if (user != null && user == Player.m_localPlayer && Time.time - _lastMessageTime > 1f)
            {
                _lastMessageTime = Time.time;
                user.Message(MessageHud.MessageType.Center, DeniedMessage.Value);
            }
            return true;
        }

        /// <summary>
        /// Leaves stations outside the zone untouched. For inside stations, zeroing the ranges
        /// stops them from counting toward discovery, building or use distance even if something
        /// still holds a reference to them.
        /// </summary>
        internal static void RemoveStationFromRegistries(CraftingStation station)
        {
            if (!Inside(station)) return;
            station.m_discoverRange = 0f;
            station.m_rangeBuild = 0f;
            station.m_extraRangePerLevel = 0f;
            station.m_useDistance = 0f;
            // The first name is a static field. The second is the backing field of an
            // auto-property named Instances. Each is looked up by name, so whichever exists is
            // used.
            string[] fields = {"m_allStations", "<Instances>k__BackingField"};
            foreach (string name in fields)
            {
                // Every field is handled in its own try, so a failure on the first name still lets
                // the second be attempted. The ?. chain skips a field that is missing, null, or
                // whose type has no Remove(CraftingStation) method.
                try
                {
                    object registry = AccessTools.Field(typeof(CraftingStation), name)?.GetValue(null);
                    registry?.GetType().GetMethod("Remove", new[] {typeof(CraftingStation)})?.Invoke(registry, new object[] {station});
                }
                catch { }
            }
        }

        /// <summary>
        /// Scans every argument of the patched call and filters any that is an IList. This relies
        /// on the original method having filled a caller-supplied list.
        /// </summary>
        internal static void FilterStationList(object[] args)
        {
            if (args == null) return;
            foreach (object arg in args)
            {
                if (arg is IList list)
                {
                    // Walks backward so RemoveAt does not shift entries not yet visited. For
                    // example, [A in, B out, C in] becomes: i=2 removes C, i=1 keeps B, i=0
                    // removes A, leaving [B].
                    for (int i = list.Count - 1; i >= 0; --i)
                        if (list[i] is CraftingStation station && Inside(station)) list.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// The postfix runs after the original Start, so the registry removal follows whatever Start
    /// did rather than being undone by it.
    /// </summary>
    [HarmonyPatch(typeof(CraftingStation), "Start")]
    static class CraftingStationStartPatch
    {
        static void Postfix(CraftingStation __instance) => MarketLockPlugin.RemoveStationFromRegistries(__instance);
    }
    [HarmonyPatch(typeof(CraftingStation), "Interact")]
    static class CraftingStationInteractPatch
    {
        /// <summary>
        /// __0 is Harmony's name for the original method's first argument, here the interacting
        /// Humanoid. Returning false skips the original, and the caller sees __result false.
        /// </summary>
        static bool Prefix(CraftingStation __instance, Humanoid __0, ref bool __result)
        {
            if (!MarketLockPlugin.BlockInteract(__instance, __0)) return true;
            __result = false; return false;
        }
    }
    [HarmonyPatch(typeof(CraftingStation), "UseItem")]
    static class CraftingStationUseItemPatch
    {
        static bool Prefix(CraftingStation __instance, Humanoid __0, ref bool __result)
        {
            if (!MarketLockPlugin.BlockInteract(__instance, __0)) return true;
            __result = false; return false;
        }
    }
    /// <summary>
    /// Replaces an inside station found by the original with null, so callers treat it as if no
    /// station were in range. Stations outside the zone pass through unchanged.
    /// </summary>
    [HarmonyPatch(typeof(CraftingStation), "HaveBuildStationInRange")]
    static class HaveBuildStationInRangePatch
    {
        static void Postfix(ref CraftingStation __result)
        {
            if (__result != null && MarketLockPlugin.Inside(__result)) __result = null;
        }
    }
    /// <summary>
    /// Same null substitution as above, applied to the closest-station lookup. The original's
    /// choice is not recomputed, so a farther outside station is not returned in its place.
    /// </summary>
    [HarmonyPatch(typeof(CraftingStation), "FindClosestStationInRange")]
    static class FindClosestStationInRangePatch
    {
        static void Postfix(ref CraftingStation __result)
        {
            if (__result != null && MarketLockPlugin.Inside(__result)) __result = null;
        }
    }
    /// <summary>
    /// __args is the original call's argument array. After the original runs, FilterStationList
    /// strips inside stations from any list argument it populated.
    /// </summary>
    [HarmonyPatch(typeof(CraftingStation), "FindStationsInRange")]
    static class FindStationsInRangePatch
    {
        static void Postfix(object[] __args) => MarketLockPlugin.FilterStationList(__args);
    }

    /// <summary>
    /// Shared bodies for the per-type patch classes below. Prefix only decides skip-or-run,
    /// returning false (skip) inside the zone. PrefixUser also forces a false __result and may show
    /// the denial message.
    /// </summary>
    static class SimpleBlock
    {
        /// <summary>
        /// Used for methods whose first argument isn't a user, such as RPC handlers, fuel and ore
        /// callbacks, and damage calls. No message is shown for them.
        /// </summary>
        internal static bool Prefix(Component __instance) => !MarketLockPlugin.Inside(__instance);
        internal static bool PrefixUser(Component __instance, Humanoid __0, ref bool __result)
        {
            if (!MarketLockPlugin.BlockInteract(__instance, __0)) return true;
            __result = false; return false;
        }
    }
    [HarmonyPatch(typeof(Feast), "Interact")]
    static class FeastInteractPatch
    {
        static bool Prefix(Feast __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Feast), "UseItem")]
    static class FeastUsePatch
    {
        static bool Prefix(Feast __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    /// <summary>
    /// The RPC handler is blocked as well as Interact and UseItem, so a request arriving over the
    /// network is also skipped wherever this plugin runs. The same pairing recurs for the types
    /// below.
    /// </summary>
    [HarmonyPatch(typeof(Feast), "RPC_TryEat")]
    static class FeastRpcPatch
    {
        static bool Prefix(Feast __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Beehive), "Interact")]
    static class BeehiveInteractPatch
    {
        static bool Prefix(Beehive __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Beehive), "UseItem")]
    static class BeehiveUsePatch
    {
        static bool Prefix(Beehive __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Beehive), "Extract")]
    static class BeehiveExtractPatch
    {
        static bool Prefix(Beehive __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Beehive), "RPC_Extract")]
    static class BeehiveRpcPatch
    {
        static bool Prefix(Beehive __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Fermenter), "Interact")]
    static class FermenterInteractPatch
    {
        static bool Prefix(Fermenter __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Fermenter), "UseItem")]
    static class FermenterUsePatch
    {
        static bool Prefix(Fermenter __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Fermenter), "RPC_AddItem")]
    static class FermenterAddPatch
    {
        static bool Prefix(Fermenter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Fermenter), "RPC_Tap")]
    static class FermenterTapPatch
    {
        static bool Prefix(Fermenter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(TeleportWorld), "Interact")]
    static class PortalInteractPatch
    {
        static bool Prefix(TeleportWorld __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(TeleportWorld), "UseItem")]
    static class PortalUsePatch
    {
        static bool Prefix(TeleportWorld __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    /// <summary>
    /// Blocks the teleport step itself, not just the interaction, so an inside portal does not move
    /// anything through it.
    /// </summary>
    [HarmonyPatch(typeof(TeleportWorld), "Teleport")]
    static class PortalTeleportPatch
    {
        static bool Prefix(TeleportWorld __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Bed), "Interact")]
    static class BedInteractPatch
    {
        static bool Prefix(Bed __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Bed), "UseItem")]
    static class BedUsePatch
    {
        static bool Prefix(Bed __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    /// <summary>
    /// Skipping the owner RPC keeps an inside bed's ownership unchanged even if the request
    /// bypasses Interact.
    /// </summary>
    [HarmonyPatch(typeof(Bed), "RPC_SetOwner")]
    static class BedRpcSetOwnerPatch
    {
        static bool Prefix(Bed __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Container), "Interact")]
    static class ContainerInteractPatch
    {
        static bool Prefix(Container __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Container), "UseItem")]
    static class ContainerUsePatch
    {
        static bool Prefix(Container __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    /// <summary>
    /// Interact, UseItem and the open request are all covered, so an inside container cannot be
    /// opened through any of these paths.
    /// </summary>
    [HarmonyPatch(typeof(Container), "RPC_RequestOpen")]
    static class ContainerOpenPatch
    {
        static bool Prefix(Container __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(CookingStation), "Interact")]
    static class CookingInteractPatch
    {
        static bool Prefix(CookingStation __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(CookingStation), "UseItem")]
    static class CookingUsePatch
    {
        static bool Prefix(CookingStation __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(CookingStation), "OnAddFoodSwitch")]
    static class CookingFoodPatch
    {
        static bool Prefix(CookingStation __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
    static class CookingFuelPatch
    {
        static bool Prefix(CookingStation __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(CookingStation), "RPC_AddItem")]
    static class CookingRpcItemPatch
    {
        static bool Prefix(CookingStation __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(CookingStation), "RPC_AddFuel")]
    static class CookingRpcFuelPatch
    {
        static bool Prefix(CookingStation __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Smelter has no Interact patch here. Its ore, fuel and empty callbacks and their RPC
    /// counterparts are what get skipped.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "OnAddOre")]
    static class SmelterOrePatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
    static class SmelterFuelPatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Smelter), "OnEmpty")]
    static class SmelterEmptyPatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Smelter), "RPC_AddOre")]
    static class SmelterRpcOrePatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Smelter), "RPC_AddFuel")]
    static class SmelterRpcFuelPatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Smelter), "RPC_EmptyProcessed")]
    static class SmelterRpcEmptyPatch
    {
        static bool Prefix(Smelter __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(SapCollector), "Interact")]
    static class SapInteractPatch
    {
        static bool Prefix(SapCollector __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(SapCollector), "UseItem")]
    static class SapUsePatch
    {
        static bool Prefix(SapCollector __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(SapCollector), "Extract")]
    static class SapExtractPatch
    {
        static bool Prefix(SapCollector __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(SapCollector), "RPC_Extract")]
    static class SapRpcPatch
    {
        static bool Prefix(SapCollector __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Both the local incinerate callback and the request RPC are skipped for an inside
    /// incinerator.
    /// </summary>
    [HarmonyPatch(typeof(Incinerator), "OnIncinerate")]
    static class IncineratorUsePatch
    {
        static bool Prefix(Incinerator __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Incinerator), "RPC_RequestIncinerate")]
    static class IncineratorRpcPatch
    {
        static bool Prefix(Incinerator __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Barber), "Interact")]
    static class BarberInteractPatch
    {
        static bool Prefix(Barber __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(Barber), "UseItem")]
    static class BarberUsePatch
    {
        static bool Prefix(Barber __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(ItemStand), "Interact")]
    static class ItemStandInteractPatch
    {
        static bool Prefix(ItemStand __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(ItemStand), "UseItem")]
    static class ItemStandUsePatch
    {
        static bool Prefix(ItemStand __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    /// <summary>
    /// Drop, attachment destruction and ownership requests are all skipped, so an item placed on an
    /// inside stand stays attached.
    /// </summary>
    [HarmonyPatch(typeof(ItemStand), "RPC_DropItem")]
    static class ItemStandDropPatch
    {
        static bool Prefix(ItemStand __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(ItemStand), "RPC_DestroyAttachment")]
    static class ItemStandDestroyAttachmentPatch
    {
        static bool Prefix(ItemStand __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(ItemStand), "RPC_RequestOwn")]
    static class ItemStandRequestOwnPatch
    {
        static bool Prefix(ItemStand __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Only UseItem goes through PrefixUser here. The drop and destroy RPCs below are skipped
    /// without a message.
    /// </summary>
    [HarmonyPatch(typeof(ArmorStand), "UseItem")]
    static class ArmorStandUsePatch
    {
        static bool Prefix(ArmorStand __instance, Humanoid __0, ref bool __result) => SimpleBlock.PrefixUser(__instance, __0, ref __result);
    }
    [HarmonyPatch(typeof(ArmorStand), "RPC_DropItem")]
    static class ArmorStandDropPatch
    {
        static bool Prefix(ArmorStand __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(ArmorStand), "RPC_DropItemByName")]
    static class ArmorStandDropItemByNamePatch
    {
        static bool Prefix(ArmorStand __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(ArmorStand), "RPC_DestroyAttachment")]
    static class ArmorStandDestroyAttachmentPatch
    {
        static bool Prefix(ArmorStand __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Runs before the original SetOwner and rewrites its uid parameter by name. For protected
    /// pieces on the server, any requested owner becomes the local session id. When that id is 0,
    /// the requested uid is left as given.
    /// </summary>
    [HarmonyPatch(typeof(ZDO), "SetOwner")]
    static class ProtectedPieceOwnershipPatch
    {
        static void Prefix(ZDO __instance, ref long uid)
        {
            if (!MarketLockPlugin.IsProtectedPiece(__instance)) return;
            long session = ZDOMan.GetSessionID();
            if (session != 0) uid = session;
        }
    }
    /// <summary>
    /// Forcing false here makes the game report inside pieces as non-removable. The actual removal
    /// paths are also skipped by the WearNTear patches below.
    /// </summary>
    [HarmonyPatch(typeof(Piece), "CanBeRemoved")]
    static class PieceRemovePatch
    {
        static bool Prefix(Piece __instance, ref bool __result)
        {
            if (!MarketLockPlugin.Inside(__instance)) return true;
            __result = false; return false;
        }
    }
    /// <summary>
    /// Same false result for WearNTear's own removal check, so both checks agree for inside
    /// objects.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), "CanBeRemoved")]
    static class WearRemoveCheckPatch
    {
        static bool Prefix(WearNTear __instance, ref bool __result)
        {
            if (!MarketLockPlugin.Inside(__instance)) return true;
            __result = false; return false;
        }
    }
    /// <summary>
    /// Damage, RPC_Damage and ApplyDamage are all skipped, so inside structures take no damage
    /// whether it arrives locally or over the network.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), "Damage")]
    static class WearDamagePatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(WearNTear), "RPC_Damage")]
    static class WearRpcDamagePatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(WearNTear), "ApplyDamage")]
    static class WearApplyDamagePatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Remove, RPC_Remove and Destroy are skipped inside the zone, so a structure cannot be taken
    /// down even when the removability checks are bypassed.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), "Remove")]
    static class WearRemovePatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(WearNTear), "RPC_Remove")]
    static class WearRpcRemovePatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(WearNTear), "Destroy")]
    static class WearDestroyPatch
    {
        static bool Prefix(WearNTear __instance) => SimpleBlock.Prefix(__instance);
    }
    /// <summary>
    /// Destructible objects inside the zone, not only built pieces, are covered. Their damage and
    /// destroy calls are skipped the same way as WearNTear's.
    /// </summary>
    [HarmonyPatch(typeof(Destructible), "Damage")]
    static class DestructibleDamagePatch
    {
        static bool Prefix(Destructible __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
    static class DestructibleRpcDamagePatch
    {
        static bool Prefix(Destructible __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Destructible), "DestroyNow")]
    static class DestructibleDestroyNowPatch
    {
        static bool Prefix(Destructible __instance) => SimpleBlock.Prefix(__instance);
    }
    [HarmonyPatch(typeof(Destructible), "Destroy")]
    static class DestructibleDestroyPatch
    {
        static bool Prefix(Destructible __instance) => SimpleBlock.Prefix(__instance);
    }
}
