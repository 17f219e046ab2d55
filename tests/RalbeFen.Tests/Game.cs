/*
 * Shared helpers for every test class, which all drive the process-wide SystemModule, ChangeDB and
 * FileModule singletons. For that reason the assembly attribute turns off parallel test runs. The
 * static constructor makes a private temp folder, copies the data files and images into it and
 * makes it the current directory. New starts a fresh game, Order queues actions for the next tick,
 * Ticks runs a counted number of ticks and returns the database state, and Distance and Market
 * look values up in that state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ComercioModule;
using DataClass;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalbeFen.Tests
{
    // The tests play in a folder of their own, holding a copy of the game's data files, as the start does.
    static class Game
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "RalbeFen.Tests." + Guid.NewGuid().ToString("N"));

        static Game()
        {
            string data = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "images"));
            foreach (string file in new[] { "ddl.sql", "dml.sql", "towns.json", "companies.json" })
                File.Copy(Path.Combine(data, file), Path.Combine(Folder, file));
            foreach (string file in Directory.GetFiles(Path.Combine(data, "images")))
                File.Copy(file, Path.Combine(Folder, "images", Path.GetFileName(file)));
            // From here on, relative paths such as the data files, images and saves resolve
            // against this folder.
            Directory.SetCurrentDirectory(Folder);
            ChangeDB.Instance.Sid = "RALBEFEN_TEST";
        }

        /// <summary>
        /// Calling this from a test constructor runs the static constructor first, so the folder
        /// and Sid are in place before any game is made.
        /// </summary>
        public static void Enter() { }

        public static SystemModule New(string player, double speed = 1, int companies = 1, int towns = 2)
        {
            SystemModule.getInstance().ResetSystem();
            // Any save of that player is deleted first, because InitializeSystem with a saved
            // player loads that save instead of starting over.
            FileModule.Instance.DeleteSaveFile(player);
            SystemModule system = SystemModule.getInstance();
            Assert.True(system.InitializeSystem(player, player + "상단", speed, companies, towns));
            return system;
        }

        public static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 60000));
        }

        // Runs n ticks on the game's timer, the last pausing the game from its own info event, and reads the state back.
        public static VirtualDB Ticks(int n)
        {
            SystemModule system = SystemModule.getInstance();
            int end = system.GetPlayerInfo().PlayTime + n;
            // In a tick's info event PlayTime still shows the count before that tick, hence the +
            // 1. For example, from 5 with n = 3, end is 8: the event seen at 7 calls Pause, that
            // tick ends at 8, and no further tick starts.
            SystemModule._MainInfoUpdate pause = info => { if (system.GetPlayerInfo().PlayTime + 1 >= end) system.Pause(); };
            system.MainInfoUpdateEvent += pause;
            system.Start();
            WaitFor(() => system.GetPlayerInfo().PlayTime >= end);
            // Removed so that later Start calls are not paused by this handler.
            system.MainInfoUpdateEvent -= pause;
            return ChangeDB.Instance.GetVDB();
        }

        public static void Order(params IAction[] actions)
        {
            ActionList list = new ActionList();
            list.Actions.AddRange(actions);
            SystemModule.getInstance().AddActionList(list);
        }

        public static double Distance(VirtualDB db, string from, string to)
        {
            Town a = db.Towns.Single(t => t.Name == from), b = db.Towns.Single(t => t.Name == to);
            return Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2));
        }

        public static Market Market(VirtualDB db, string town, string product)
        {
            return db.Markets.Single(m => m.TownName == town && m.Product == product);
        }
    }
}
