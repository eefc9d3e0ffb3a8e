/*
 * xUnit builds a new instance for each test, so each test gets a new Host, which resets the shared
 * statics and loads the mod and world. Dispose unloads the mod. Each test places objects with Read
 * and advances time with RunFrame. It then checks the log, the colliders, the layer, the tooltips
 * or the window. Pick gives null for an object that the mod has not made an agent.
 */
using System;
using System.Linq;
using Game;
using SrrStationAgents;
using UnityEngine;
using Xunit;

// One class: the stand-ins hold shared statics.
public class StationAgentTests : IDisposable
{
    private readonly Host _host = new Host();

    public void Dispose() => _host.Mod.OnModUnload();

    private static IPickable Pick(Transform placed) => placed.GetComponent<IPickable>();

    [Fact]
    public void ScanMakesMarkedObjectsAgentsOnceEveryFiveSecondsUntilUnload()
    {
        // Title Depot, center 1.5,2,0 and box 8,3,8 follow the marker, matching the log line and
        // the collider expected below.
        var depot = _host.Read("object 10,0,5 station-agent|Depot|1.5,2,0|8,3,8");
        _host.Read("object 0,0,0 station-agent|");
        // A center with two numbers and a size containing x are expected to fall back to the
        // default center and box, while the title Bad stays.
        _host.Read("object 0,0,0 station-agent|Bad|1,2|1,x,3");
        _host.Read("object 0,0,0 shed");
        // This frame runs the first scan. Late, placed after it, is expected to become an agent
        // only once 4 plus 1 seconds have passed.
        Time.RunFrame(0);
        var late = _host.Read("object 0,0,0 station-agent|Late");
        Time.RunFrame(4);
        Assert.Null(Pick(late));
        Time.RunFrame(1);
        // The second scan added no agent twice.
        Assert.Equal(new[]
        {
            "[Info] SrrStationAgents 0.1.0 loaded",
            "[Info] SrrStationAgents: 'Depot' agent at (10.00, 0.00, 5.00), box (8.00, 3.00, 8.00)",
            "[Info] SrrStationAgents: 'Yard Office' agent at (0.00, 0.00, 0.00), box (10.00, 4.00, 10.00)",
            "[Info] SrrStationAgents: 'Bad' agent at (0.00, 0.00, 0.00), box (10.00, 4.00, 10.00)",
            "[Info] SrrStationAgents: 'Late' agent at (0.00, 0.00, 0.00), box (10.00, 4.00, 10.00)"
        }, _host.Context.Lines);
        // These are the four agents' boxes in Root's child order. The unmarked shed adds none.
        Assert.Equal(new[] { new Vector3(1.5f, 2, 0), new Vector3(0, 2, 0), new Vector3(0, 2, 0), new Vector3(0, 2, 0) },
            _host.Root.GetComponentsInChildren<BoxCollider>(true).Select(box => box.center));
        Assert.Equal(Helpers.Layers.Clickable, depot.gameObject.layer);

        var unloaded = _host.Read("object 0,0,0 station-agent|Unloaded");
        _host.Mod.OnModUnload();
        // Sixty seconds after unload would span many five-second scans, yet the new object stays
        // plain.
        Time.RunFrame(60);
        Assert.Null(Pick(unloaded));
    }

    [Fact]
    public void TooltipCountsAndClickListsActiveWaybillsSorted()
    {
        var office = _host.Read("object 0,0,0 station-agent|Office");
        var far = _host.Read("object 401,0,0 station-agent|Far");
        _host.Read("car c1 B Y");
        Time.RunFrame(0);
        Time.RunFrame(1);
        // One waybill gives the singular wording.
        Assert.EndsWith("Window\n1 active freight waybill on the railroad", Pick(office).TooltipInfo.Text);
        // The completed car, the bardo car, the car without a waybill and the added car without an
        // id are all expected to be left out of the list below. That list is sorted by position,
        // then by destination.
        foreach (var car in new[] { "c2 A Z", "c3 B X", "done A X completed", "gone A X bardo", "none A" })
            _host.Read("car " + car);
        Track.TrainController.Shared.Cars.Add(new Track.Car { Position = "A" });
        // Far lies 401 units from the camera at the origin and shows no count before the click.
        // After the click, with no frame run since, its tooltip counts three.
        Assert.Equal("\n[hover] Far: <sprite name=\"MouseLeft\"> Open Window\n[window] Far: The railroad"
            + "\n  c2 at A to Z\n  c3 at B to X\n  c1 at B to Y", Host.HoverAndClick(Pick(far)));
        Assert.EndsWith("Window\n3 active freight waybills on the railroad", Pick(far).TooltipInfo.Text);
    }

    [Fact]
    public void ClickWithoutStationWindowLogsAWarning()
    {
        // The host had set the window. With it cleared, the click is expected to log a warning
        // rather than throw.
        UI.StationWindow.StationWindow.Shared = null;
        var office = _host.Read("object 0,0,0 station-agent|Office");
        Time.RunFrame(0);
        Pick(office).Activate(new PickableActivateEvent());
        Assert.StartsWith("[Warning] SrrStationAgents: could not open the waybill window", _host.Context.Lines.Last());
    }
}
