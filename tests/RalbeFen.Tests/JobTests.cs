/*
 * Checks the game end to end through the SystemModule singleton. It covers the built executable
 * under mono, a new game's database contents, loading a save, the tick timer with its five view
 * events, and game speed. It also covers workshop and trading orders, saving, listing and deleting
 * saves, returning to a fresh instance, and image loading. Each test starts its own game with
 * Game.New under a distinct player name, so saves and companies of different tests do not mix.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ComercioModule;
using DataClass;
using Xunit;

namespace RalbeFen.Tests
{
    // One test a job of shared/JOBS.md, through SystemModule as the start joins it.
    public class JobTests
    {
        public JobTests() { Game.Enter(); }

        [Fact]
        public void StartPrintsTicksAndSavesOnEnter()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalbeFen.exe");
            // Only player and company are given, so the executable runs with its defaults, in the
            // tests' folder where the data files were copied.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" starter startercompany")
            {
                WorkingDirectory = Game.Folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // The first status line is printed in the first tick's event, before PlayTime
                // advances, and shows the starting gold.
                Assert.StartsWith("play time 0, gold 10000000,", process.StandardOutput.ReadLine());
                Assert.StartsWith("play time 1,", process.StandardOutput.ReadLine());
                // An empty line on standard input ends the run: the executable saves, pauses and
                // returns 0.
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
            // The tick that printed play time 1 ends before the save is written, so the save holds
            // at least two ticks.
            Assert.True(FileModule.Instance.GetSavedVirtualDB("starter").PlayerInfos[0].PlayTime >= 2);
        }

        [Fact]
        public void NewGameWritesTheStartStateToTheDatabase()
        {
            // Arguments are speed 1, 3 other companies and 4 towns.
            SystemModule system = Game.New("새게임", 1, 3, 4);
            VirtualDB db = ChangeDB.Instance.GetVDB();

            Assert.Equal("새게임", db.PlayerInfos.Single().Name);
            // At speed 1 the tick unit is 100; GameSpeedSetsTheTick shows 400 at speed 0.25.
            Assert.Equal(100, system.GetPlayerInfo().TickUnit);
            Company mine = db.Companys.Single(c => c.PlayerName == "새게임");
            Assert.Equal("새게임상단", mine.Name);
            Assert.Equal(10000000, mine.Gold);
            // Companies with an empty PlayerName are the ones not owned by the player, one per
            // requested company.
            Assert.Equal(3, db.Companys.Count(c => c.PlayerName == ""));
            Assert.Equal(4, db.Towns.Count);
            // The database holds one product for each product INSERT line of the copied dml.sql.
            Assert.Equal(File.ReadLines("dml.sql").Count(l => l.StartsWith("INSERT INTO 상품")), db.Products.Count);
            Assert.NotEmpty(db.Recipes);
            Assert.NotEmpty(db.Transportations);
        }

        [Fact]
        public void LoadGameGoesOnFromTheSave()
        {
            SystemModule system = Game.New("이어하기");
            // Three ticks from 0 leave PlayTime at 3 before the save.
            Game.Ticks(3);
            system.SaveGame();
            system.Pause();
            VirtualDB saved = FileModule.Instance.GetSavedVirtualDB("이어하기");

            system.ResetSystem();
            system = SystemModule.getInstance();
            // Same player with another company name: the existing save is loaded, so play time,
            // company name and each company's gold come from it and the new name goes unused.
            Assert.True(system.InitializeSystem("이어하기", "다른상단", 1, 1, 2));
            Assert.Equal(3, system.GetPlayerInfo().PlayTime);
            VirtualDB db = ChangeDB.Instance.GetVDB();
            Assert.Equal("이어하기상단", db.Companys.Single(c => c.PlayerName == "이어하기").Name);
            foreach (Company c in saved.Companys)
                Assert.Equal(c.Gold, db.Companys.Single(d => d.Name == c.Name).Gold, 0.01);

            // The loaded game keeps ticking on from the saved count.
            Game.Ticks(1);
            Assert.Equal(4, system.GetPlayerInfo().PlayTime);
        }

        [Fact]
        public void RunTicksRaiseTheViewsAndPauseStopsThem()
        {
            SystemModule system = Game.New("진행");
            // One counter per event, in the order they are subscribed below.
            int[] raised = new int[5];
            system.MainInfoUpdateEvent += i => raised[0]++;
            system.ProductInfoUpdateEvent += i => raised[1]++;
            system.CompanyInfoUpdateEvent += i => raised[2]++;
            system.TradingInfoUpdateEvent += i => raised[3]++;
            system.WorkshopInfoUpdateEvent += i => raised[4]++;

            system.Start();
            Game.WaitFor(() => system.GetPlayerInfo().PlayTime >= 3);
            system.Pause();
            int paused = system.GetPlayerInfo().PlayTime;
            // After Pause, at most the tick already running may still end; no tick beyond it may
            // come within 1.5 s.
            Assert.False(System.Threading.SpinWait.SpinUntil(() => system.GetPlayerInfo().PlayTime > paused + 1, 1500));

            // Each of the five events is raised once per tick, so every counter equals the ticks
            // run.
            Assert.All(raised, n => Assert.Equal(system.GetPlayerInfo().PlayTime, n));
            // The database row lags the in-memory play time by one.
            Assert.Equal(system.GetPlayerInfo().PlayTime - 1, ChangeDB.Instance.GetVDB().PlayerInfos[0].PlayTime);
        }

        [Fact]
        public void GameSpeedSetsTheTick()
        {
            SystemModule system = Game.New("속도", 0.25);
            // This matches 100 / speed: 100 / 0.25 = 400.
            Assert.Equal(400, system.GetPlayerInfo().TickUnit);
            Stopwatch watch = Stopwatch.StartNew();
            Game.Ticks(3);
            // Three ticks of 400 ms make 1200 ms, and the 1000 ms bound sits below that.
            Assert.True(watch.ElapsedMilliseconds >= 1000, watch.ElapsedMilliseconds + " ms");

            int pausedAt = system.GetPlayerInfo().PlayTime;
            // SetTick on a paused game changes the unit without starting the timer, as the check
            // right after shows.
            system.SetTick(20);
            Assert.False(System.Threading.SpinWait.SpinUntil(() => system.GetPlayerInfo().PlayTime > pausedAt, 1200));
            watch.Restart();
            VirtualDB db = Game.Ticks(3);
            // A unit of 500 is expected after SetTick(20), and it is stored in the database. Three
            // ticks then take about 1500 ms, above the 1200 ms bound.
            Assert.True(watch.ElapsedMilliseconds >= 1200, watch.ElapsedMilliseconds + " ms");
            Assert.Equal(500, db.PlayerInfos[0].TickUnit);
        }

        [Fact]
        public void WorkshopOrdersTakeEffectAtTheNextTick()
        {
            SystemModule system = Game.New("사업");
            string town = ChangeDB.Instance.GetVDB().Towns[0].Name;
            // Every order carries the same name, town, company and product; only Workers changes.
            Func<int, Workshop> workshop = workers => new Workshop { Name = "사업의 빵 사업장", TownName = town, Company = "사업상단", Product = "빵", Workers = workers };
            WorkshopInfo view = null;
            // Keeps the last workshop view raised, so it can be checked alongside the database.
            system.WorkshopInfoUpdateEvent += info => view = info;

            Game.Order(new CreatingWorkshopAction { Workshop = workshop(5) });
            // An order queued while paused takes effect in the next tick.
            VirtualDB db = Game.Ticks(1);
            Assert.Equal(5, db.Workshops.Single(w => w.Company == "사업상단").Workers);

            Game.Order(new ChangingWorkshopAction { Workshop = workshop(9) });
            db = Game.Ticks(1);
            Assert.Equal(9, db.Workshops.Single(w => w.Company == "사업상단").Workers);
            Assert.Equal(9, view.Workshops.Single(w => w.Company == "사업상단").Workers);

            // Destroying removes the workshop both from the database and from the view raised in
            // that tick.
            Game.Order(new DestroyingWorkshopAction { Workshop = workshop(9) });
            db = Game.Ticks(1);
            Assert.DoesNotContain(db.Workshops, w => w.Company == "사업상단");
            Assert.DoesNotContain(view.Workshops, w => w.Company == "사업상단");
        }

        [Fact]
        public void TradingTravelsArrivesSellsAndIsDeleted()
        {
            SystemModule system = Game.New("상행");
            VirtualDB db = ChangeDB.Instance.GetVDB();
            string from = db.Towns[0].Name, to = db.Towns[1].Name;
            double distance = Game.Distance(db, from, to);
            // One trading carries two products from the first town to the second.
            Game.Order(new CreatingTradingAction
            {
                Trading = new Trading { StartTown = from, EndTown = to, Company = "상행상단", transportation = "상선" },
                TradingProducts = { new TradingProduct { Product = "빵", Amount = 50 }, new TradingProduct { Product = "목재", Amount = 20 } }
            });
            db = Game.Ticks(1);
            // The trading appears after one tick with distance 0, and its products carry its
            // Number.
            Trading trading = db.Tradings.Single(t => t.Company == "상행상단");
            Assert.Equal(trading.Number, db.TradingProducts.Single(p => p.Product == "빵").Number);
            Assert.Equal(0, trading.distance);

            int moves = 0;
            double gold, price;
            do
            {
                // The cargo keeps its order and amounts for the whole journey.
                Assert.Equal(new[] { "빵 50", "목재 20" }, db.TradingProducts.Where(p => p.Number == trading.Number).Select(p => p.Product + " " + p.Amount));
                Company company = db.Companys.Single(c => c.Name == "상행상단");
                gold = company.Gold;
                Town end = db.Towns.Single(t => t.Name == to);
                // The sale price at the end town is that town's market price if it holds a market
                // for the product. Otherwise it is the town's populations times the product's use
                // rates, rounded by Convert.ToInt32.
                Func<string, double> priceOf = name =>
                {
                    Market market = db.Markets.SingleOrDefault(m => m.TownName == to && m.Product == name);
                    Product product = db.Products.Single(p => p.Name == name);
                    return market != null ? market.Price : Convert.ToInt32(end.HPop * product.HPopUse + end.MPop * product.MPopUse + end.LPop * product.LPopUse);
                };
                // Gold and cargo value are taken before each tick, so after the arrival tick they
                // hold the state just before selling.
                price = 50 * priceOf("빵") + 20 * priceOf("목재");
                db = Game.Ticks(1);
                moves++;
                if (db.Tradings.Any(t => t.Company == "상행상단"))
                    Assert.Equal(4 * moves, db.Tradings.Single(t => t.Company == "상행상단").distance);
            } while (db.Tradings.Any(t => t.Company == "상행상단") && moves < 100);

            // Arrival takes ceil(distance / 4) moves: a distance of 10 goes 4, then 8, then
            // arrives on the third.
            Assert.Equal((int)Math.Ceiling(distance / 4), moves);
            Assert.Empty(db.TradingProducts.Where(p => p.Number == trading.Number));
            // On arrival the company's gold grows by the cargo's value at the end town.
            Assert.Equal(gold + price, db.Companys.Single(c => c.Name == "상행상단").Gold, 0.01);
        }

        [Fact]
        public void SaveIsListedAndDeleted()
        {
            SystemModule system = Game.New("저장");
            // SaveGame called while a tick runs: that tick ends, and no other runs through the save.
            int held = -1, duringSave = 0;
            bool saving = false;
            system.MainInfoUpdateEvent += info =>
            {
                // The first event sleeps 300 ms, so SaveGame is called while that tick is still
                // running.
                if (held < 0) { held = system.GetPlayerInfo().PlayTime; System.Threading.Thread.Sleep(300); }
                else if (saving) duringSave++;
            };
            system.Start();
            Game.WaitFor(() => held >= 0);
            saving = true;
            system.SaveGame();
            saving = false;
            system.Pause();

            VirtualDB saved = FileModule.Instance.GetSavedVirtualDB("저장");
            // Saves are written as saves/<player>.vdb under the current directory.
            Assert.True(File.Exists(Path.Combine("saves", "저장.vdb")));
            Assert.Equal(0, duringSave);
            // The held tick ended before the save, so the save holds one tick more than held.
            Assert.Equal(held + 1, saved.PlayerInfos[0].PlayTime);
            Assert.Equal(2, saved.Towns.Count);
            Assert.NotEmpty(saved.Products);
            // a save made while paused leaves the game paused
            int pausedAt = system.GetPlayerInfo().PlayTime;
            system.SaveGame();
            Assert.False(System.Threading.SpinWait.SpinUntil(() => system.GetPlayerInfo().PlayTime > pausedAt + 1, 1500));

            // Each listed save carries its player info and company and is found by file name.
            SaveFileInfo listed = system.GetSaveFileInfos().Single(s => s.FileName == "저장");
            Assert.Equal("저장", listed.PlayerInfo.Name);
            Assert.Equal("저장상단", listed.Company.Name);

            // Deleting an existing save returns true and removes both the file and its listing.
            Assert.True(system.DeleteSaveFile("저장"));
            Assert.False(File.Exists(Path.Combine("saves", "저장.vdb")));
            Assert.DoesNotContain(system.GetSaveFileInfos(), s => s.FileName == "저장");
        }

        [Fact]
        public void BackToTitleLeavesAFreshSystem()
        {
            SystemModule old = Game.New("타이틀");
            int raised = 0;
            old.MainInfoUpdateEvent += i => raised++;
            old.Start();
            Game.WaitFor(() => raised > 0);

            // ResetSystem stops the running game: the old instance raises no more events, even
            // from RefreshInfos.
            old.ResetSystem();
            int playTime = old.GetPlayerInfo().PlayTime, seen = raised;
            old.RefreshInfos();
            Assert.Equal(seen, raised);

            // getInstance now hands out a new object. The fresh game starts at 0 and leaves the
            // old instance's play time untouched.
            SystemModule fresh = SystemModule.getInstance();
            Assert.NotSame(old, fresh);
            Assert.True(fresh.InitializeSystem("타이틀2", "타이틀2상단", 1, 1, 2));
            Assert.Equal(0, fresh.GetPlayerInfo().PlayTime);
            Assert.Equal(playTime, old.GetPlayerInfo().PlayTime);
        }

        [Fact]
        public void PicturesAreLoadedOnceFromImages()
        {
            System.Drawing.Image town = FileModule.Instance.GetImage("town");
            Assert.NotNull(town);
            // A second request returns the same image object, so each picture is loaded only once.
            Assert.Same(town, FileModule.Instance.GetImage("town"));
            // An unknown name gives null rather than an exception.
            Assert.Null(FileModule.Instance.GetImage("없는그림"));
        }
    }
}
