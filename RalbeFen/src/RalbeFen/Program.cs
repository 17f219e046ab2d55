/*
 * Command-line start of the game. It loads database connection settings from the application
 * config into the shared ChangeDB instance. It initializes the SystemModule singleton with a
 * player name, a company name and optional speed, company count and town count, and prints one
 * status line each time the main info event fires. The game ticks on its timer until a line is
 * read from standard input; then it is saved and paused. The exit code is 2 when too few arguments
 * are given, 1 when initialization fails, and 0 otherwise.
 */
using System;
using System.Configuration;
using ComercioModule;

namespace RalbeFen {
    static class Program {
        static int Main(string[] args) {
            if (args.Length < 2) {
                Console.Error.WriteLine("usage: RalbeFen.exe <player> <company> [speed] [companies] [towns]");
                return 2;
            }
            ChangeDB.Instance.Username = ConfigurationManager.AppSettings["Username"];
            ChangeDB.Instance.Password = ConfigurationManager.AppSettings["Password"];
            ChangeDB.Instance.Host = ConfigurationManager.AppSettings["Host"];
            ChangeDB.Instance.Sid = ConfigurationManager.AppSettings["Sid"];

            SystemModule system = SystemModule.getInstance();
            // Missing optional arguments default to speed 1, 3 other companies and 5 towns. A
            // non-numeric argument makes Parse throw rather than return an exit code.
            if (!system.InitializeSystem(args[0], args[1], args.Length > 2 ? double.Parse(args[2]) : 1,
                    args.Length > 3 ? int.Parse(args[3]) : 3, args.Length > 4 ? int.Parse(args[4]) : 5))
                return 1;

            // This handler is subscribed before Start, so the first tick is printed. Play time
            // comes from GetPlayerInfo, which in a tick's event still shows the count before that
            // tick, so the first line reads play time 0.
            system.MainInfoUpdateEvent += (info) => Console.WriteLine("play time {0}, gold {1:F0}, workshops {2}, tradings {3}",
                system.GetPlayerInfo().PlayTime, info.PlayerGold, info.PlayerTotalWorkshopCount, info.PlayerTotalTradingCount);
            system.Start();
            // Blocks the main thread while the timer runs the ticks; any line, even an empty one,
            // ends the game.
            Console.ReadLine();
            // The save may come while a tick is running; that tick ends before the save is
            // written, and Pause then stops further ticks.
            system.SaveGame();
            system.Pause();
            return 0;
        }
    }
}
