// The host's part: loads the mod and a world file, then hovers over and clicks each agent.
using System.Globalization;
using Game;
using Model.Ops;
using Railroader.Modding;
using SrrStationAgents;
using Track;
using UI.StationWindow;
using UnityEngine;

// The constructor sets the shared statics and loads the mod and the world before any line of the
// world file is read.
var host = new Host();
// The first argument names the world file, or the example file is used. A wait line advances time
// while the file is still being read, so scans can run partway through it.
foreach (var line in File.ReadLines(args.Length > 0 ? args[0] : "example/world.txt"))
    host.Read(line);
// The scan, then the new agents' first count.
Time.RunFrame(5);
Time.RunFrame(5);
// Every IPickable component under Root, searched recursively, is taken as an agent.
foreach (var agent in host.Root.GetComponentsInChildren<IPickable>(true))
    Console.WriteLine(Host.HoverAndClick(agent));
// World unload comes before mod unload, the reverse of the load order in the constructor.
host.Mod.OnWorldUnload();
host.Mod.OnModUnload();

// The game's loader and world, on the stand-ins.
public class Host
{
    public readonly ModEntryPoint Mod = new ModEntryPoint();
    public readonly ModContext Context = new ModContext();
    public readonly Transform Root = new GameObject("Map").transform;

    public Host()
    {
        MapObjectManager.Shared = new MapObjectManager { Root = Root };
        TrainController.Shared = new TrainController();
        OpsController.Shared = new OpsController();
        StationWindow.Shared = new StationWindow();
        Camera.main = new GameObject("Camera").AddComponent<Camera>();
        Mod.OnModLoad(Context);
        Mod.OnWorldLoad();
    }

    /// <summary>
    /// Splits one line on single spaces and handles "wait s", "car id position [destination]
    /// [completed|bardo]" and "object x,y,z name". It returns the placed transform only for object
    /// lines, and null for every other line, including blank lines and unknown words.
    /// </summary>
    public Transform Read(string line)
    {
        var words = line.Split(' ');
        if (words[0] == "wait")
            Time.RunFrame(float.Parse(words[1], CultureInfo.InvariantCulture));
        if (words[0] == "car")
        {
            TrainController.Shared.Cars.Add(
                new Car { id = words[1], Position = words[2], IsInBardo = words.Contains("bardo") });
            // A fourth word of completed or bardo is a flag, not a destination, so that car gets
            // no waybill. "car done A X completed" gets destination X with Completed set. A
            // repeated id replaces the earlier waybill.
            if (words.Length > 3 && words[3] is not ("completed" or "bardo"))
                OpsController.Shared.Waybills[words[1]] =
                    new Waybill { Destination = words[3], Completed = words.Contains("completed") };
        }
        if (words[0] != "object")
            return null;
        // Fewer than three numbers throws at the indexing below. The invariant culture reads 1.5
        // the same in any locale.
        var at = words[1].Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        // The name is every word after the position, joined with single spaces.
        var placed = new GameObject(string.Join(' ', words[2..])).transform;
        placed.position = new Vector3(at[0], at[1], at[2]);
        placed.SetParent(Root);
        return placed;
    }

    // The tooltip on hover, then the window that a click opens.
    public static string HoverAndClick(IPickable agent)
    {
        // The tooltip is read before Activate runs, so it shows the text as it stood before the
        // click.
        var seen = $"\n[hover] {agent.TooltipInfo.Title}: {agent.TooltipInfo.Text}\n";
        agent.Activate(new PickableActivateEvent());
        // Reads whatever the last StationWindow.Show stored. The entries print in the list's own
        // order.
        var (title, areas, list) = StationWindow.Shared.Shown;
        return seen + $"[window] {title}: {string.Join(", ", areas.Select(area => area.name))}"
            + string.Concat(list.Entries.Select(e => $"\n  {e.Car.id} at {e.Car.Position} to {e.Waybill.Destination}"));
    }
}
