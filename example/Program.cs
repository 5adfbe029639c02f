// Plays the loader's part (creates the plug-in, its config in BepInEx/config under the current
// folder) and the game's (a local player interacting with a crafting station in the market and
// with one 200 m east of it).
using System;
using GrandMarketLock;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<MarketLockPlugin>();
Time.time = 10f;
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
foreach (float east in new[] {0f, 200f})
{
    var go = new GameObject("Workbench");
    go.transform.position = new Vector3(-841.32f + east, 0f, 400.26f);
    bool used = go.AddComponent<CraftingStation>().Interact(Player.m_localPlayer);
    Console.WriteLine($"Interact with the station {east} m east of the market centre: {used}");
}
