using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Patches and settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrandMarketLock.Tests
{
    /// <summary>
    /// Each test loads the plug-in as the loader does, its .cfg in a fresh folder, then calls the
    /// game's methods as the game does; the plug-in is unloaded after.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        /// <summary>
        /// The default market centre, matching the "(-841.3, 400.3)" in the load log; X + 200 is
        /// used throughout as a point well outside the default 120 m radius.
        /// </summary>
        private const float X = -841.32f, Z = 400.26f;
        /// <summary>
        /// Types whose Interact, UseItem and parameterless methods the tests filter out of
        /// Methods(Interactive); Piece, WearNTear and Destructible are checked separately.
        /// </summary>
        private static readonly Type[] Interactive =
        {
            typeof(CraftingStation), typeof(Feast), typeof(Beehive), typeof(Fermenter), typeof(TeleportWorld), typeof(Bed),
            typeof(Container), typeof(CookingStation), typeof(Smelter), typeof(SapCollector), typeof(Incinerator),
            typeof(Barber), typeof(ItemStand), typeof(ArmorStand)
        };
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private MarketLockPlugin _plugin;
        private string CfgPath => Path.Combine(_dir, MarketLockPlugin.PluginGuid + ".cfg");

        public JobTests()
        {
            // Must be set before Load, because the BaseUnityPlugin constructor reads
            // Paths.ConfigPath to build the .cfg path.
            Paths.ConfigPath = _dir;
            // Time.time is static and only grows, so each test starts at least 10 s after the
            // previous one, which is more than the one-second message gap.
            Time.time += 10f;
            // The registry is static, so stations placed by earlier tests would otherwise show up
            // in the registry assertions and range searches.
            CraftingStation.m_allStations.Clear();
        }

        public void Dispose()
        {
            // Null only if the test never got a plug-in loaded; Destroy runs the plug-in's
            // OnDestroy.
            if (_plugin != null) Object.Destroy(_plugin);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes the given .cfg lines, if any, then loads the plug-in.
        /// </summary>
        private void Load(params string[] cfg)
        {
            // With no lines no file is written and the plug-in starts from its defaults; the file
            // has to exist before AddComponent, since the ConfigFile reads it in the plug-in's
            // constructor.
            if (cfg.Length > 0) File.WriteAllLines(CfgPath, cfg);
            _plugin = new GameObject("BepInEx_Manager").AddComponent<MarketLockPlugin>();
        }

        private static RecordingBehaviour Place(Type type, float x, float z, float y = 0f)
        {
            var go = new GameObject(type.Name);
            // The position is set before the component is added because AddComponent runs Awake
            // and Start at once, and StationsInTheAreaLoseTheirRangesAndRegistration expects a
            // station at the centre to be stripped by the time it returns.
            go.transform.position = new Vector3(x, y, z);
            // AddComponent is generic with a new() constraint, so for a Type known only at run
            // time it is called through reflection.
            return (RecordingBehaviour)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(go, null);
        }

        private static T Place<T>(float x, float z, float y = 0f) where T : RecordingBehaviour => (T)Place(typeof(T), x, z, y);

        /// <summary>
        /// DeclaredOnly keeps out inherited public members such as ToString and the gameObject and
        /// transform getters, which record no call.
        /// </summary>
        private static IEnumerable<MethodInfo> Methods(params Type[] types) =>
            types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));

        /// <summary>
        /// Each method, on an object at the market's centre, neither runs nor gives true; on one
        /// 200 m east of it, it runs.
        /// </summary>
        private static void AssertRunsOutsideOnly(IEnumerable<MethodInfo> methods, params object[] args)
        {
            // Each method gets a fresh object per position, so m_calls holds only that one call:
            // inside, the count must be 0 and the result false or null; outside, the count must be
            // 1 and the result true or null.
            foreach (MethodInfo method in methods)
            foreach (bool outside in new[] {false, true})
            {
                RecordingBehaviour target = Place(method.DeclaringType, outside ? X + 200f : X, Z);
                // Parameterless methods are invoked with no arguments; Interact and UseItem
                // receive args, here the player.
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                Assert.True(target.m_calls.Count == (outside ? 1 : 0) && (result == null || (bool)result == outside),
                    $"{method.DeclaringType}.{method.Name}, outside: {outside}");
            }
        }

        [Fact]
        public void LoadWritesTheSettingsAndPatchesUntilUnloaded()
        {
            TextWriter stdout = Console.Out;
            var log = new StringWriter();
            // The plug-in logs through Console.WriteLine, so stdout is captured to read the
            // activation line and restored right after loading.
            Console.SetOut(log);
            Load();
            Console.SetOut(stdout);
            Assert.Contains("Grand Market Lock active at (-841.3, 400.3), r=120.0m", log.ToString());
            // No .cfg existed before Load, so its presence shows that loading saves every setting,
            // including the internal schema entry.
            string cfg = File.ReadAllText(CfgPath);
            foreach (string key in new[] {"Enabled", "Center X", "Center Z", "Radius", "Denied message"})
                Assert.Contains($"{key} = ", cfg);
            Assert.Contains("Config schema = 2", cfg);

            Container market = Place<Container>(X, Z), away = Place<Container>(X + 200f, Z);
            var player = Place<Player>(X, Z);
            Assert.False(market.Interact(player));
            // Empty m_calls shows the refused call never reached the original body, not just that
            // its result was replaced.
            Assert.Empty(market.m_calls);
            Assert.True(away.Interact(player));
            Object.Destroy(_plugin);
            Assert.True(market.Interact(player));
            // Exactly one entry: the refused call before unloading left nothing, and the call
            // after Destroy ran.
            Assert.Equal(new[] {"Interact"}, market.m_calls);
        }

        /// <summary>
        /// Schema 1 with radius 50 is migrated to radius 120; schema 2 keeps radius 80; both end
        /// with schema 2 written back.
        /// </summary>
        [Theory]
        [InlineData(1, 50, true)]
        [InlineData(2, 80, false)]
        public void LegacySchemaResetsTheRadiusOnce(int schema, int radius, bool migrated)
        {
            Load("[Market]", $"Radius = {radius}", "[Internal]", $"Config schema = {schema}");
            string cfg = File.ReadAllText(CfgPath);
            Assert.Contains(migrated ? "Radius = 120" : "Radius = 80", cfg);
            Assert.Contains("Config schema = 2", cfg);
            // 100 m from the centre is inside at 120 m and outside at 80 m.
            Assert.Equal(!migrated, Place<Container>(X + 100f, Z).Interact(null));
        }

        /// <summary>
        /// Centre moved to (0, 0), radius left at the default 120. (0, 500, 0) lies 500 m above the
        /// centre and is still refused, so height is ignored. (120, 0, 0) sits exactly on the edge
        /// and is refused, so the edge counts as inside. (90, 0, 80) is √(8100 + 6400) ≈ 120.4 m
        /// away and runs. The old default centre is about 932 m away and runs.
        /// </summary>
        [Theory]
        [InlineData(0f, 500f, 0f, false)]
        [InlineData(120f, 0f, 0f, false)]
        [InlineData(90f, 0f, 80f, true)]
        [InlineData(X, 0f, Z, true)]
        public void TheAreaIsAVerticalCylinderAroundTheConfiguredCentre(float x, float y, float z, bool runs)
        {
            Load("[Market]", "Center X = 0", "Center Z = 0");
            Assert.Equal(runs, Place<Container>(x, z, y).Interact(null));
        }

        [Fact]
        public void DisabledProtectsNothing()
        {
            Load("[Market]", "Enabled = false");
            Assert.True(Place<Container>(X, Z).Interact(null));
        }

        [Fact]
        public void InteractionsAreRefusedInTheArea()
        {
            Load();
            AssertRunsOutsideOnly(Methods(Interactive).Where(m => m.Name is "Interact" or "UseItem"), Place<Player>(X, Z));
        }

        [Fact]
        public void TheDeniedMessageReachesTheLocalPlayerAtMostOnceASecond()
        {
            Load();
            // Only the player in Player.m_localPlayer should see the message; other is a second
            // player at the same spot.
            Player local = Player.m_localPlayer = Place<Player>(X, Z), other = Place<Player>(X, Z);
            var bed = Place<Bed>(X, Z);
            bed.Interact(local);
            Time.time += 0.5f;
            // Half a second after the first message, the refusal stays silent.
            bed.Interact(local);
            Assert.Equal(new[] {"Grand Market: objeto de exhibición"}, local.m_messages);
            Time.time += 0.6f;
            // 1.1 s after the first message, so a second message is shown.
            bed.UseItem(local);
            Assert.Equal(2, local.m_messages.Count);
            Time.time += 2f;
            bed.Interact(other);
            Assert.Empty(other.m_messages);
        }

        [Fact]
        public void NetworkAndInternalCallsAreRefusedSilentlyInTheArea()
        {
            Load();
            Player local = Player.m_localPlayer = Place<Player>(X, Z);
            // RPCs and internal actions such as Extract, Teleport or OnAddOre take no user and
            // must be refused without any message to the local player.
            AssertRunsOutsideOnly(Methods(Interactive).Where(m => m.GetParameters().Length == 0));
            Assert.Empty(local.m_messages);
        }

        [Fact]
        public void StationsInTheAreaLoseTheirRangesAndRegistration()
        {
            Load();
            CraftingStation market = Place<CraftingStation>(X, Z), away = Place<CraftingStation>(X + 200f, Z);
            // All four ranges of the station at the centre are zeroed, while the one away keeps
            // its nonzero defaults and alone stays registered.
            Assert.All(Ranges(market), range => Assert.Equal(0f, range));
            Assert.DoesNotContain(0f, Ranges(away));
            Assert.Equal(new[] {away}, CraftingStation.m_allStations);
        }

        private static float[] Ranges(CraftingStation s) => new[] {s.m_discoverRange, s.m_rangeBuild, s.m_extraRangePerLevel, s.m_useDistance};

        [Fact]
        public void RangeSearchesSkipARegisteredStationInTheArea()
        {
            // The station is placed with protection off, so it keeps its ranges and stays in
            // m_allStations; after reloading with protection on, only the range searches can keep
            // it out.
            Load("[Market]", "Enabled = false");
            var market = Place<CraftingStation>(X, Z);
            Object.Destroy(_plugin);
            Load("[Market]", "Enabled = true");
            var away = Place<CraftingStation>(X + 200f, Z);
            var centre = new Vector3(X, 0f, Z);
            Assert.Contains(market, CraftingStation.m_allStations);
            // The market station is 0 m from the centre, within its own 20 m build range, yet it
            // is not returned.
            Assert.Null(CraftingStation.HaveBuildStationInRange(centre));
            Assert.Null(CraftingStation.FindClosestStationInRange(centre, 10f));
            var found = new List<CraftingStation>();
            // A 500 m search would find both stations; only the one 200 m away comes back.
            CraftingStation.FindStationsInRange(centre, 500f, found);
            Assert.Equal(new[] {away}, found);
        }

        [Fact]
        public void StructuresInTheAreaCannotBeRemovedOrDamaged()
        {
            Load();
            // Piece.CanBeRemoved and every WearNTear and Destructible method must be refused at
            // the centre; CanBeRemoved must give false there.
            AssertRunsOutsideOnly(Methods(typeof(Piece), typeof(WearNTear), typeof(Destructible)));
        }

        /// <summary>
        /// Owner 42 (the session id) replaces 7 only when all four hold: the host is the server,
        /// the prefab has a Piece, the ZDO is inside the area and the session id is nonzero; each
        /// other row breaks one condition and keeps owner 7.
        /// </summary>
        [Theory]
        [InlineData(true, true, 0f, 42L, 42L)]
        [InlineData(false, true, 0f, 42L, 7L)]
        [InlineData(true, false, 0f, 42L, 7L)]
        [InlineData(true, true, 200f, 42L, 7L)]
        [InlineData(true, true, 0f, 0L, 7L)]
        public void OnTheServerPiecesInTheAreaStayWithTheSession(bool server, bool piece, float east, long session, long owner)
        {
            Load();
            ZNet.instance = new ZNet {m_isServer = server};
            ZNetScene.instance = new ZNetScene();
            ZNetScene.instance.m_prefabs[1] = new GameObject("prefab");
            // The prefab is looked up by the ZDO's m_prefab hash 1; without a Piece component the
            // ZDO does not count as a piece.
            if (piece) ZNetScene.instance.m_prefabs[1].AddComponent<Piece>();
            ZDOMan.m_sessionID = session;
            var zdo = new ZDO {m_position = new Vector3(X + east, 0f, Z), m_prefab = 1};
            // SetOwner is the patched call; asking for owner 7 and reading m_owner shows whether
            // the patch replaced it.
            zdo.SetOwner(7L);
            Assert.Equal(owner, zdo.m_owner);
        }
    }
}
