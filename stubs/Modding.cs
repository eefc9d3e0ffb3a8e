// Stand-in for the game's mod loader and the context it hands a mod.
using System;
using System.Collections.Generic;

namespace Railroader.Modding
{
    public interface IModEntryPoint
    {
        void OnModLoad(IModContext context);
        void OnModUnload();
    }

    public interface IWorldLifecycle
    {
        void OnWorldLoad();
        void OnWorldUnload();
    }

    public interface IModContext
    {
        IModLogger Log { get; }
    }

    public interface IModLogger
    {
        void Info(string message);
        void Warning(string message);
    }

    public class ModContext : IModContext, IModLogger
    {
        public readonly List<string> Lines = new List<string>();
        public IModLogger Log => this;

        public void Info(string message) => Write("[Info] " + message);

        public void Warning(string message) => Write("[Warning] " + message);

        private void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }
}
