// Stand-in for the game; its station window draws nothing, only keeps what it shows.
using System.Collections.Generic;
using System.Linq;
using Game.Messages;
using Model.Ops;
using Track;
using UI.SwitchList;
using UnityEngine;

namespace Game
{
    public class MapObjectManager
    {
        public static MapObjectManager Shared;
        public Transform Root;
    }

    public interface IPickable
    {
        TooltipInfo TooltipInfo { get; }
        void Activate(PickableActivateEvent evt);
    }

    public enum PickableActivationFilter { PrimaryOnly }

    public struct PickableActivateEvent { }
}

namespace Game.Messages
{
    public class TooltipInfo
    {
        public readonly string Title, Text;

        public TooltipInfo(string title, string text)
        {
            Title = title;
            Text = text;
        }
    }
}

namespace Helpers
{
    public static class Layers
    {
        public const int Clickable = 8;
    }
}

namespace Track
{
    public class TrainController
    {
        public static TrainController Shared;
        public readonly List<Car> Cars = new List<Car>();
    }

    public class Car
    {
        public string id, Position;
        public bool IsInBardo;

        public Waybill? GetWaybill(OpsController ops) =>
            ops.Waybills.TryGetValue(id, out var waybill) ? waybill : (Waybill?)null;
    }
}

namespace Model.Ops
{
    public class OpsController
    {
        public static OpsController Shared;
        public readonly Dictionary<string, Waybill> Waybills = new Dictionary<string, Waybill>();
    }

    public struct Waybill
    {
        public bool Completed;
        public string Destination;
    }

    public class Area
    {
        public string identifier, name;
    }
}

namespace UI.SwitchList
{
    public class OpsCarList
    {
        public List<(Car Car, Waybill Waybill)> Entries { get; private set; }

        public void Rebuild(List<string> carIds) => Entries = carIds
            .Select(id => TrainController.Shared.Cars.First(car => car.id == id))
            .Select(car => (car, car.GetWaybill(OpsController.Shared).Value)).ToList();

        public void SortByPositionDestination() =>
            Entries = Entries.OrderBy(e => e.Car.Position).ThenBy(e => e.Waybill.Destination).ToList();
    }
}

namespace UI.Windows
{
    public class BuilderWindowBase<T>
    {
        public static T Shared;
    }
}

namespace UI.StationWindow
{
    public class StationWindow : UI.Windows.BuilderWindowBase<StationWindow>
    {
        public (string Title, List<Area> Areas, OpsCarList List) Shown;

        public void Show(string title, List<Area> areas, object selected, OpsCarList list) =>
            Shown = (title, areas, list);
    }
}
