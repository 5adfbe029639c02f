// Stand-in for the game, a host that no registry serves: only the types and members that the
// plug-in, the example and the tests call, in the global namespace. A patched method does no game
// logic: it records in m_calls that it ran, and a bool one returns true. The range searches look
// through the registry that CraftingStation.Start fills; the network types hold what the host sets.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// The record of the patched methods that ran on this object. Patched methods are not inlined, so a
/// patch also holds for a caller that the JIT compiles later.
/// </summary>
public abstract class RecordingBehaviour : MonoBehaviour
{
    public readonly List<string> m_calls = new List<string>();

    protected bool Ran([CallerMemberName] string method = null)
    {
        m_calls.Add(method);
        return true;
    }
}

public class Humanoid : RecordingBehaviour
{
    public readonly List<string> m_messages = new List<string>();

    /// <summary>
    /// Shows the text on the console, as the HUD would, and records it.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg)
    {
        System.Console.WriteLine($"[{type}] {msg}");
        m_messages.Add(msg);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class ZDO
{
    public Vector3 m_position;
    public int m_prefab;
    public long m_owner;
    public Vector3 GetPosition() => m_position;
    public int GetPrefab() => m_prefab;
    [MethodImpl(NoInlining)] public void SetOwner(long uid) => m_owner = uid;
}

public class ZNet
{
    public static ZNet instance;
    public bool m_isServer;
    public bool IsServer() => m_isServer;
}

public class ZNetScene
{
    public static ZNetScene instance;
    public readonly Dictionary<int, GameObject> m_prefabs = new Dictionary<int, GameObject>();
    public GameObject GetPrefab(int hash) => m_prefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
}

public static class ZDOMan
{
    public static long m_sessionID;
    public static long GetSessionID() => m_sessionID;
}

public class Piece : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool CanBeRemoved() => Ran();
}

public class CraftingStation : RecordingBehaviour
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();
    public float m_discoverRange = 4f, m_rangeBuild = 20f, m_extraRangePerLevel = 4f, m_useDistance = 2f;

    private void Start() => m_allStations.Add(this);
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();

    [MethodImpl(NoInlining)]
    public static CraftingStation HaveBuildStationInRange(Vector3 point) =>
        m_allStations.Find(s => s.DistanceTo(point) <= s.m_rangeBuild);

    [MethodImpl(NoInlining)]
    public static CraftingStation FindClosestStationInRange(Vector3 point, float range) =>
        m_allStations.Where(s => s.DistanceTo(point) <= range).OrderBy(s => s.DistanceTo(point)).FirstOrDefault();

    [MethodImpl(NoInlining)]
    public static void FindStationsInRange(Vector3 point, float range, List<CraftingStation> stations) =>
        stations.AddRange(m_allStations.FindAll(s => s.DistanceTo(point) <= range));

    private float DistanceTo(Vector3 point) => Vector3.Distance(transform.position, point);
}

public class Feast : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_TryEat() => Ran();
}

public class Beehive : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void Extract() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Extract() => Ran();
}

public class Fermenter : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_AddItem() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Tap() => Ran();
}

public class TeleportWorld : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void Teleport() => Ran();
}

public class Bed : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_SetOwner() => Ran();
}

public class Container : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_RequestOpen() => Ran();
}

public class CookingStation : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void OnAddFoodSwitch() => Ran();
    [MethodImpl(NoInlining)] public void OnAddFuelSwitch() => Ran();
    [MethodImpl(NoInlining)] public void RPC_AddItem() => Ran();
    [MethodImpl(NoInlining)] public void RPC_AddFuel() => Ran();
}

public class Smelter : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public void OnAddOre() => Ran();
    [MethodImpl(NoInlining)] public void OnAddFuel() => Ran();
    [MethodImpl(NoInlining)] public void OnEmpty() => Ran();
    [MethodImpl(NoInlining)] public void RPC_AddOre() => Ran();
    [MethodImpl(NoInlining)] public void RPC_AddFuel() => Ran();
    [MethodImpl(NoInlining)] public void RPC_EmptyProcessed() => Ran();
}

public class SapCollector : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void Extract() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Extract() => Ran();
}

public class Incinerator : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public void OnIncinerate() => Ran();
    [MethodImpl(NoInlining)] public void RPC_RequestIncinerate() => Ran();
}

public class Barber : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
}

public class ItemStand : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool Interact(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_DropItem() => Ran();
    [MethodImpl(NoInlining)] public void RPC_DestroyAttachment() => Ran();
    [MethodImpl(NoInlining)] public void RPC_RequestOwn() => Ran();
}

public class ArmorStand : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool UseItem(Humanoid user) => Ran();
    [MethodImpl(NoInlining)] public void RPC_DropItem() => Ran();
    [MethodImpl(NoInlining)] public void RPC_DropItemByName() => Ran();
    [MethodImpl(NoInlining)] public void RPC_DestroyAttachment() => Ran();
}

public class WearNTear : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public bool CanBeRemoved() => Ran();
    [MethodImpl(NoInlining)] public void Damage() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Damage() => Ran();
    [MethodImpl(NoInlining)] public void ApplyDamage() => Ran();
    [MethodImpl(NoInlining)] public void Remove() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Remove() => Ran();
    [MethodImpl(NoInlining)] public void Destroy() => Ran();
}

public class Destructible : RecordingBehaviour
{
    [MethodImpl(NoInlining)] public void Damage() => Ran();
    [MethodImpl(NoInlining)] public void RPC_Damage() => Ran();
    [MethodImpl(NoInlining)] public void DestroyNow() => Ran();
    [MethodImpl(NoInlining)] public void Destroy() => Ran();
}
