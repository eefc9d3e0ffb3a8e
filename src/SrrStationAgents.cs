/*
 * Turns specially named map objects into clickable station agents that list freight cars with
 * active waybills. The entry point creates a runner object when a world loads and destroys it on
 * unload. Every five seconds the runner scans the map root; each object whose name starts with the
 * marker and has no agent yet gets a box collider on the clickable layer and an agent component.
 * Each agent keeps a cached car count for its tooltip, refreshed only while the main camera is
 * near. On click, the agent rebuilds a car list and shows it in the station window.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Model.Ops;
using Track;
using Game;
using Game.Messages;
using Railroader.Modding;

namespace SrrStationAgents
{
    public class ModEntryPoint : IModEntryPoint, IWorldLifecycle
    {
        public const string Version = "0.1.0";

        /// <summary>
        /// Static so the runner and agents can log through it; it is null before load and after
        /// unload, which is why callers use the null-conditional form.
        /// </summary>
        public static IModLogger Log { get; private set; }
        private GameObject _runner;

        public void OnModLoad(IModContext context)
        {
            Log = context.Log;
            Log.Info($"SrrStationAgents {Version} loaded");
        }

        public void OnModUnload()
        {
            // The runner is destroyed before the logger is cleared, so no agent outlives the mod.
            OnWorldUnload();
            Log = null;
        }

        public void OnWorldLoad()
        {
            _runner = new GameObject("SrrStationAgents");
            _runner.AddComponent<AgentRunner>();
        }

        public void OnWorldUnload()
        {
            if (_runner != null) UnityEngine.Object.Destroy(_runner);
            _runner = null;
        }
    }

    // Map objects named "station-agent|Title|cx,cy,cz|sx,sy,sz" become
    // clickable agents: the optional centre and size set the click box.
    public class AgentRunner : MonoBehaviour
    {
        private const string Marker = "station-agent|";
        private const float ScanEvery = 5f;
        /// <summary>
        /// Starts at zero, so the first Update scans at once.
        /// </summary>
        private float _next;

        private void Update()
        {
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + ScanEvery;
            var root = MapObjectManager.Shared?.Root;
            if (root == null) return;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.StartsWith(Marker, StringComparison.Ordinal)) continue;
                // Skipping objects that already carry an agent keeps rescans from stacking another
                // collider and agent on the same object every five seconds.
                if (t.GetComponent<WaybillAgent>() != null) continue;
                // For example, "station-agent|Depot|0,3,0" gives the title Depot, centre (0,3,0)
                // and the default 10×4×10 size, since there is no fourth part; an empty title
                // falls back to "Yard Office".
                var bits = t.name.Split('|');
                var title = bits.Length > 1 && bits[1].Length > 0 ? bits[1] : "Yard Office";
                var center = bits.Length > 2 ? Vec(bits[2], new Vector3(0f, 2f, 0f))
                    : new Vector3(0f, 2f, 0f);
                var size = bits.Length > 3 ? Vec(bits[3], new Vector3(10f, 4f, 10f))
                    : new Vector3(10f, 4f, 10f);
                var go = t.gameObject;
                go.layer = Helpers.Layers.Clickable;
                var box = go.AddComponent<BoxCollider>();
                box.center = center;
                box.size = size;
                var agent = go.AddComponent<WaybillAgent>();
                agent.Title = title;
                ModEntryPoint.Log?.Info(
                    $"SrrStationAgents: '{title}' agent at {t.position}, box {size}");
            }
        }

        /// <summary>
        /// Invariant culture makes a dot decimal parse in any locale. A wrong part count or any
        /// unparseable part returns the whole fallback, never a partially parsed vector.
        /// </summary>
        private static Vector3 Vec(string text, Vector3 fallback)
        {
            var bits = text.Split(',');
            if (bits.Length != 3) return fallback;
            if (float.TryParse(bits[0], NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var x)
                && float.TryParse(bits[1], NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var y)
                && float.TryParse(bits[2], NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var z))
                return new Vector3(x, y, z);
            return fallback;
        }
    }

    // Clicking the agent opens the station window with every car on the
    // railroad that carries an active freight waybill.
    public class WaybillAgent : MonoBehaviour, IPickable
    {
        public string Title = "Yard Office";

        private readonly UI.SwitchList.OpsCarList _list = new UI.SwitchList.OpsCarList();
        /// <summary>
        /// The window is given this single area as its only area.
        /// </summary>
        private readonly Area _railroad = new Area
        {
            identifier = "srr-station-agents",
            name = "The railroad"
        };
        /// <summary>
        /// -1 means no count has been taken yet, and the tooltip then leaves out the count line.
        /// </summary>
        private int _count = -1;
        private float _nextCount;

        public float MaxPickDistance => 60f;
        public int Priority => 0;
        public PickableActivationFilter ActivationFilter => PickableActivationFilter.PrimaryOnly;

        /// <summary>
        /// A count of 1 reads "1 active freight waybill on the railroad"; 3 reads "3 active freight
        /// waybills on the railroad".
        /// </summary>
        public TooltipInfo TooltipInfo => new TooltipInfo(
            Title,
            "<sprite name=\"MouseLeft\"> Open Window"
            + (_count < 0 ? "" : "\n" + Plural(_count, "active freight waybill") + " on the railroad"));

        private void Update()
        {
            if (Time.unscaledTime < _nextCount) return;
            _nextCount = Time.unscaledTime + 10f;
            var cam = Camera.main;
            // Squared distances are compared to avoid a square root, so the count refreshes at
            // most every 10 seconds and only within 400 units of the camera.
            if (cam == null
                || (cam.transform.position - transform.position).sqrMagnitude > 400f * 400f)
                return;
            _count = Waybilled().Count();
        }

        // Every car on the railroad with an active freight waybill.
        private static IEnumerable<string> Waybilled()
        {
            var ops = OpsController.Shared;
            var ctl = TrainController.Shared;
            if (ops == null || ctl == null) yield break;
            foreach (var car in ctl.Cars)
            {
                // A car whose waybill lookup throws is skipped, so one bad car does not end the
                // enumeration.
                if (car == null || car.IsInBardo) continue;
                Waybill? wb;
                try { wb = car.GetWaybill(ops); } catch { continue; }
                if (wb.HasValue && !wb.Value.Completed) yield return car.id;
            }
        }

        public void Activate(PickableActivateEvent evt)
        {
            try
            {
                _list.Rebuild(Waybilled().ToList());
                _list.SortByPositionDestination();
                // The count is taken from the freshly rebuilt list, so the tooltip matches the
                // window right after a click.
                _count = _list.Entries.Count;
                UI.Windows.BuilderWindowBase<UI.StationWindow.StationWindow>.Shared.Show(
                    Title,
                    new List<Area> { _railroad },
                    null, _list);
            }
            catch (Exception x)
            {
                // Failures are logged here instead of escaping from the pick handler.
                ModEntryPoint.Log?.Warning(
                    $"SrrStationAgents: could not open the waybill window: {x}");
            }
        }

        public void Deactivate() { }

        private static string Plural(int n, string word) => n == 1 ? "1 " + word : n + " " + word + "s";
    }
}
