/*
 * Runs the game simulation: a single SystemModule owns the loaded VirtualDB, advances it on each
 * System.Timers.Timer tick, and publishes five info snapshots to subscribers through events.
 * InitializeSystem must run before Start; it either builds a new world in the database or resumes
 * a save keyed by player name, then sets the tick interval. Each tick hands AI and queued player
 * actions to DecodeAction, which spreads them over threads and stages inserts and deletes, then
 * runs the WorkingProcess steps, syncs the database, reloads CurVDB from it and refreshes the
 * infos. The Fill methods compute detail figures for a selected item on demand from the current
 * CurVDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using DataClass;

namespace ComercioModule {
    public class SystemModule {
        #region Singleton

        /// <summary>
        /// Created lazily by getInstance and replaced by ResetSystem.
        /// </summary>
        static SystemModule instance = null;

        #endregion

        #region EventDelegator

        /// <summary>
        /// Raised by RefreshInfos; during ticks this happens on the timer's thread-pool thread, so
        /// handlers run off the UI thread.
        /// </summary>
        public event _MainInfoUpdate MainInfoUpdateEvent;
        public delegate void _MainInfoUpdate(MainInfo info);
        public event _ProductInfoUpdate ProductInfoUpdateEvent;
        public delegate void _ProductInfoUpdate(ProductInfo info);
        public event _CompanyInfoUpdate CompanyInfoUpdateEvent;
        public delegate void _CompanyInfoUpdate(CompanyInfo info);
        public event _TradingInfoUpdate TradingInfoUpdateEvent;
        public delegate void _TradingInfoUpdate(TradingInfo info);
        public event _WorkshopInfoUpdate WorkshopInfoUpdateEvent;
        public delegate void _WorkshopInfoUpdate(WorkshopInfo info);

        #endregion

        #region Private Values
        System.Timers.Timer MainTimer = new System.Timers.Timer();
        /// <summary>
        /// Timer interval in milliseconds; 100 until InitializeSystem or SetTick replaces it.
        /// </summary>
        private double TheTick = 100;
        private bool Paused = false;
        /// <summary>
        /// Working copy of all game data, edited in place during a tick and replaced by a fresh
        /// read from the database at the end of each one.
        /// </summary>
        private VirtualDB CurVDB;
        private PlayerInfo player = new PlayerInfo();
        private ActionList ActionList = new ActionList();
        /// <summary>
        /// Rows staged during a tick for insertion and deletion; applied to the database after the
        /// tick's processing and then replaced with empty instances.
        /// </summary>
        private VirtualDB InsertVDB = new VirtualDB();
        private VirtualDB DeleteVDB = new VirtualDB();
        
        /// <summary>
        /// Position matters: RefreshInfos casts index 0 to MainInfo through index 4 to
        /// WorkshopInfo, and these same objects are passed to every event raise.
        /// </summary>
        private IInfo[] Infos = { new MainInfo(), new ProductInfo(), new CompanyInfo(), new TradingInfo(), new WorkshopInfo() };
        #endregion
        #region modules
        AIModule AIModule = AIModule.getInstance();
        FileModule FileModule = FileModule.Instance;
        ChangeDB DBModule = ChangeDB.Instance;
        #endregion

        #region Constructor - singleton
        /// <summary>
        /// AutoReset keeps the timer firing; OnTickEvent itself stops and restarts it around each
        /// tick.
        /// </summary>
        private SystemModule() {

            MainTimer.Interval = TheTick;
            MainTimer.Elapsed += OnTickEvent;
            MainTimer.AutoReset = true;
        }

        public static SystemModule getInstance() {
            if (instance == null)
                instance = new SystemModule();
            return instance;
        }
        #endregion
        #region load game

        /// <summary>
        /// Clears and recreates the database schema, then starts a new game or, if
        /// saves/&lt;playerName&gt;.vdb loads, resumes it, in which case companyName, gameSpeed and
        /// the counts are not used. Returns false after showing a message when the data cannot be
        /// read; the timer is not started here.
        /// </summary>
        public bool InitializeSystem(string playerName, string companyName, double gameSpeed, int companiesCount, int townsCount)
        {
            DBModule = ChangeDB.Instance;

            DBModule.ClearDB();
            DBModule.ExecuteDDL();
            VirtualDB findVdb = FileModule.Instance.GetSavedVirtualDB(playerName);

            if (findVdb == null)
            {
                DBModule.ExecuteDML();
                // TickUnit is the interval in ms: gameSpeed 2 gives (1/2)*100 = 50, gameSpeed 0.5
                // gives 200. The player's company starts with 10,000,000 gold and the AI companies
                // exclude its name.
                InsertVDB.PlayerInfos.Add(new PlayerInfo() { Name = playerName, PlayTime = 0 , TickUnit = (int)((1.0 / gameSpeed) * 100) });
                InsertVDB.Companys.Add(new Company() { Name = companyName, Gold = 10000000, PlayerName = playerName });
                InsertVDB.Towns.AddRange(FileModule.Instance.GetInitialTownList(townsCount));
                InsertVDB.Companys.AddRange(FileModule.Instance.GetInitialCompanyList(companiesCount, companyName));

                DBModule.InsertDB(InsertVDB);

                // Emptied after the insert so the first tick's InsertDB call does not insert these
                // rows a second time.
                InsertVDB.Towns = new List<Town>();
                InsertVDB.Companys = new List<Company>();
                InsertVDB.PlayerInfos = new List<PlayerInfo>();

                // CurVDB is read back from the database rather than taken from InsertVDB, so it
                // holds the database's view of the new game.
                CurVDB = this.DBModule.GetVDB();
                if (CurVDB == null)
                {
                    MessageBox.Show("데이터 베이스 로드에 실패했습니다.");
                    return false;
                }
            }
            else
            {
                CurVDB = FileModule.GetSavedVirtualDB(playerName);
                DBModule.InsertDB(CurVDB);
                if (CurVDB == null)
                {
                    MessageBox.Show("저장된 데이터 베이스를 불러오는데 실패했습니다.");
                    return false;
                }
            }
            // The first PlayerInfo is treated as the player, and its TickUnit sets the timer
            // interval.
            player = CurVDB.PlayerInfos[0];
            TheTick = player.TickUnit;
            MainTimer.Interval = TheTick;
            return true;
        }

        #endregion
        #region Info Updater

        /// <summary>
        /// Rebuilds all five infos from CurVDB and raises each event with them; returns false
        /// without raising anything when no game is loaded.
        /// </summary>
        public bool RefreshInfos()
        {
            if (CurVDB == null)
                return false;
            foreach (IInfo i in Infos)
                i.Clear();

            MakeInfos makeInfos = new MakeInfos(CurVDB, player);

            makeInfos.RefreshMainInfo((MainInfo)Infos[0]);
            makeInfos.RefreshProductInfo((ProductInfo)Infos[1]);
            makeInfos.RefreshCompanyInfo((CompanyInfo)Infos[2]);
            makeInfos.RefreshTradingInfo((TradingInfo)Infos[3]);
            makeInfos.RefreshWorkshopInfo((WorkshopInfo)Infos[4]);


            MainInfoUpdateEvent?.Invoke((MainInfo)Infos[0]);
            ProductInfoUpdateEvent?.Invoke((ProductInfo)Infos[1]);
            CompanyInfoUpdateEvent?.Invoke((CompanyInfo)Infos[2]);
            TradingInfoUpdateEvent?.Invoke((TradingInfo)Infos[3]);
            WorkshopInfoUpdateEvent?.Invoke((WorkshopInfo)Infos[4]);
            return true;
        }

        public PlayerInfo GetPlayerInfo()
        {
            return player;
        }

        public List<Town> GetTowns()
        {
            return CurVDB.Towns;
        }
        #endregion

        #region Fill Informations


        /// <summary>
        /// Works on a copy of temp. For each market in the selected town, demand is population use
        /// of the product, minus local workshop output valued at the market price, minus the
        /// market's stock. Example: HPopUse 0.5 × HPop 100 plus MPopUse 0.2 × MPop 200 = 90; one
        /// workshop with 3 workers at price 10 subtracts 30 and adds 30 to TownWorkshopValue;
        /// Amount 20 leaves 40.
        /// </summary>
        public MainInfo FillMainInfo(MainInfo temp)
        {
            MainInfo Info = new MainInfo(temp);

            if (Info.SelectedTown != null)
            {
                foreach (Market m in CurVDB.Markets)
                {
                    if (Info.SelectedTown.Name.Equals(m.TownName))
                    {
                        Info.Market.Products.Add(m);
                        double demand = 0;
                        foreach (Product p in CurVDB.Products)
                        {
                            if (m.Product.Equals(p.Name))
                            {
                                demand += p.HPopUse * Info.SelectedTown.HPop;
                                demand += p.MPopUse * Info.SelectedTown.MPop;
                                demand += p.LPopUse * Info.SelectedTown.LPop;

                                double workers = 0;
                                foreach (Workshop w in CurVDB.Workshops)
                                {
                                    if (w.Product.Equals(p.Name) && w.TownName.Equals(Info.SelectedTown.Name))
                                    {
                                        Info.ShowingWorkshops.Add(w);
                                        Info.TownWorkshopValue += w.Workers * m.Price;
                                        workers += w.Workers;
                                    }
                                }
                                demand -= workers * m.Price;
                                demand -= m.Amount;

                                break;
                            }
                        }
                        // A market whose product is not in Products contributes a demand of 0 but
                        // still gets an entry, keeping Demands aligned with Market.Products.
                        Info.TownProductValue += demand;

                        Info.Market.Demands.Add(demand);
                    }
                }

                Info.TotalTownValue = Info.TownProductValue + Info.TownWorkshopValue;
            }

            return Info;
        }

        public ProductInfo FillProductInfo(ProductInfo temp)
        {
            ProductInfo Info = new ProductInfo(temp);

            // Nothing is added unless SelectedIndex points into Products.
            if (Info.SelectedIndex > -1 && Info.SelectedIndex < Info.Products.Count)
            {
                // Material collects products used to make the selected one and Production those
                // made from it, one entry per matching recipe.
                foreach (Recipe r in CurVDB.Recipes)
                {
                    if (Info.Products[Info.SelectedIndex].Name.Equals(r.ProductionName))
                    {
                        foreach (Product p in CurVDB.Products)
                        {
                            if (r.MaterialName.Equals(p.Name))
                            {
                                Info.Material.Add(p);
                                break;
                            }
                        }
                    }

                    if (Info.Products[Info.SelectedIndex].Name.Equals(r.MaterialName))
                    {
                        foreach (Product p in CurVDB.Products)
                        {
                            if (r.ProductionName.Equals(p.Name))
                            {
                                Info.Production.Add(p);
                                break;
                            }
                        }
                    }
                }

                foreach (Market m in CurVDB.Markets)
                {
                    if (Info.Products[Info.SelectedIndex].Name.Equals(m.Product))
                        Info.MarketProduction.Add(m);
                }
                foreach (Workshop w in CurVDB.Workshops)
                {
                    if (Info.Products[Info.SelectedIndex].Name.Equals(w.Product))
                        Info.ShowingWorkshop.Add(w);
                }
            }
            return Info;
        }

        /// <summary>
        /// For the selected company, sums workers × price from the first market matching each
        /// workshop's town and product, and amount × price at each trading's destination market for
        /// its cargo. Income takes only the workshop value.
        /// </summary>
        public CompanyInfo FillCompanyInfo(CompanyInfo temp)
        {
            CompanyInfo Info = new CompanyInfo(temp);

            if (Info.SelectedIndex > -1 && Info.SelectedIndex < Info.Companys.Count)
            {
                foreach (Workshop w in CurVDB.Workshops)
                {
                    if (Info.Companys[Info.SelectedIndex].Name.Equals(w.Company))
                    {
                        Info.Workshops.Add(w);

                        foreach (Market m in CurVDB.Markets)
                        {
                            if (w.TownName.Equals(m.TownName) && w.Product.Equals(m.Product))
                            {
                                Info.TotalWorkshopValue += w.Workers * m.Price;
                                break;
                            }
                        }
                    }
                }

                foreach (Trading t in CurVDB.Tradings)
                {
                    if (Info.Companys[Info.SelectedIndex].Name.Equals(t.Company))
                    {
                        Info.Tradings.Add(t);

                        foreach (TradingProduct p in CurVDB.TradingProducts)
                        {
                            if (t.Number == p.Number)
                            {
                                foreach (Market m in CurVDB.Markets)
                                {
                                    if (t.EndTown.Equals(m.TownName) && p.Product.Equals(m.Product))
                                    {
                                        Info.TotalTradingValue += p.Amount * m.Price;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                Info.Income = Info.TotalWorkshopValue;
            }

            return Info;
        }

        /// <summary>
        /// Derives route length and travel times from the first transportation named by the
        /// selected trading, plus the cargo's value at destination prices.
        /// </summary>
        public TradingInfo FillTradingInfo(TradingInfo temp)
        {
            TradingInfo Info = new TradingInfo(temp);

            if (Info.SelectedIndex > -1 && Info.SelectedIndex < Info.Tradings.Count)
            {
                foreach (Transportation trans in CurVDB.Transportations)
                {
                    if (Info.Tradings[Info.SelectedIndex].transportation.Equals(trans.Name))
                    {
                        double dist = 0;
                        double distY = 0;
                        // Start coordinates are added and end coordinates subtracted, leaving the
                        // vector between them; e.g. start (10,10) and end (40,50) give (−30,−40)
                        // and a distance of 50. With speed 5 the period is 10, and with 20 already
                        // travelled 6 remains. If start and end are the same town the distance is
                        // 0.
                        foreach (Town t in CurVDB.Towns)
                        {
                            if (Info.Tradings[Info.SelectedIndex].StartTown.Equals(t.Name))
                            {
                                dist += t.x; distY += t.y;
                            }
                            if (Info.Tradings[Info.SelectedIndex].EndTown.Equals(t.Name))
                            {
                                dist -= t.x; distY -= t.y;
                            }
                        }
                        dist = Math.Sqrt(Math.Pow(dist, 2) + Math.Pow(distY, 2));

                        Info.TranspotationPeriod = dist / trans.Speed;
                        Info.TimeRemaining = (dist - Info.Tradings[Info.SelectedIndex].distance) / trans.Speed;

                        break;
                    }
                }
                foreach (TradingProduct p in CurVDB.TradingProducts)
                {
                    if (Info.Tradings[Info.SelectedIndex].Number == p.Number)
                    {
                        foreach (Market m in CurVDB.Markets)
                        {
                            if (Info.Tradings[Info.SelectedIndex].EndTown.Equals(m.TownName) && p.Product.Equals(m.Product))
                            {
                                Info.ExpectedIncome += p.Amount * m.Price;
                                break;
                            }
                        }
                    }
                }
            }
            return Info;
        }

        /// <summary>
        /// For each recipe producing the workshop's product, adds workers × recipe cost to Wage and
        /// consumption × material price in the same town to MaterialCost, and takes the product's
        /// local price as Sales. Example: 4 workers, cost 2, consumption 3, material price 5 and
        /// product price 20 give Wage 8, MaterialCost 15, Sales 80, TotalCost 23 and NetIncome 57.
        /// </summary>
        public WorkshopInfo FillWorkshopInfo(WorkshopInfo temp)
        {
            WorkshopInfo Info = new WorkshopInfo(temp);
            if (Info.SelectedIndex > -1 && Info.SelectedIndex < Info.Workshops.Count)
            {
                foreach (Recipe r in CurVDB.Recipes)
                {
                    if (Info.Workshops[Info.SelectedIndex].Product.Equals(r.ProductionName))
                    {
                        Info.Wage += Info.Workshops[Info.SelectedIndex].Workers * r.Cost;
                        foreach (Market m in CurVDB.Markets)
                        {
                            if (Info.Workshops[Info.SelectedIndex].TownName.Equals(m.TownName) && r.MaterialName.Equals(m.Product))
                            {
                                Info.MaterialCost += r.Comsumtion * m.Price;
                            }

                            if (Info.Workshops[Info.SelectedIndex].TownName.Equals(m.TownName) && Info.Workshops[Info.SelectedIndex].Product.Equals(m.Product))
                            {
                                Info.Sales = m.Price;
                            }
                        }

                        Info.ProductionAmount = Info.Workshops[Info.SelectedIndex].Workers;
                        // Sales holds a unit price until here; multiplying by the worker count,
                        // which is the production amount, turns it into total sales.
                        Info.Sales *= Info.ProductionAmount;
                        Info.TotalCost = Info.MaterialCost + Info.Wage;
                        Info.NetIncome = Info.Sales - Info.TotalCost;
                    }
                }
            }
            return Info;
        }


        #endregion

        #region Command
        /// <summary>
        /// Queued actions are consumed by the next tick, which then starts a new empty list.
        /// </summary>
        public void AddActionList(ActionList list) => ActionList.Add(list);
        public void Start() { Paused = false; MainTimer.Start(); }
        public void Pause() { Paused = true; MainTimer.Stop(); }
        /// <summary>
        /// Timer.Stop does not wait for a tick already running, so the one-second sleep gives it
        /// time to finish before CurVDB is serialized; the timer restarts only if the game was
        /// running beforehand.
        /// </summary>
        public void SaveGame()
        {
            bool paused = Paused;
            Pause();
            Thread.Sleep(1000);
            FileModule.SaveVirtualDB(CurVDB);
            if (!paused) Start();
        }
        public void SetTick(int Value)
        {
            MainTimer.Stop();
            MainTimer.BeginInit();

            // Value is on a 100× scale of InitializeSystem's gameSpeed: Value 100 gives 10000/100
            // = 100 ms, and Value 200 gives 50 ms, the same as gameSpeed 2. Storing it in TickUnit
            // lets the speed be saved and restored.
            TheTick = 1.0 / Value * 10000.0;
            CurVDB.PlayerInfos[0].TickUnit = (int)TheTick;
            MainTimer.Interval = TheTick;
            MainTimer.EndInit();
            if (!Paused) MainTimer.Start();
        }
        /// <summary>
        /// Detaches all event handlers, stops the timer repeatedly over about one second, then
        /// replaces the static instance so the next getInstance returns a fresh SystemModule;
        /// callers still holding the old object reach the stopped one.
        /// </summary>
        public void ResetSystem()
        {
            instance.MainInfoUpdateEvent = null;
            instance.ProductInfoUpdateEvent = null;
            instance.CompanyInfoUpdateEvent = null;
            instance.TradingInfoUpdateEvent = null;
            instance.WorkshopInfoUpdateEvent = null;
            for(int i = 0; i < 100; i++)
            {
                MainTimer.Stop();
                Thread.Sleep(10);
            }
            instance = new SystemModule();
            Thread.Sleep(1000);
        }
        #endregion
        #region MainLoop


        /// <summary>
        /// Stopping the timer and detaching the handler keeps ticks from overlapping while this one
        /// runs; isTimerEnabled records whether to restart afterwards.
        /// </summary>
        private void OnTickEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool isTimerEnabled = MainTimer.Enabled;
            MainTimer.Stop();
            MainTimer.Elapsed -= OnTickEvent;

            if (CurVDB == null)
                return;
            // The first company with a PlayerName is taken out of CurVDB while the AI plans, so
            // AIMakingSequence sees only the other companies; it is re-added at the end of the
            // list. The break is required because the list was modified inside the foreach.
            foreach (Company c in CurVDB.Companys)
            {
                if (c.PlayerName.Length > 0)
                {
                    CurVDB.Companys.Remove(c);
                    AddActionList(AIModule.AIMakingSequence(CurVDB));
                    CurVDB.Companys.Add(c);
                    break;
                }
            }

            // Applies queued player and AI actions, staging new and removed rows in InsertVDB and
            // DeleteVDB and editing CurVDB in place.
            DecodeAction DecodeAction = new DecodeAction(InsertVDB, CurVDB, DeleteVDB, ActionList);
            DecodeAction.Run();
            ActionList = new ActionList();

            // The simulation steps run in this order each tick over the same three VirtualDBs.
            WorkingProcess workingProcess = new WorkingProcess(CurVDB, InsertVDB, DeleteVDB);
            workingProcess.TownsUse();
            workingProcess.WorkshopsUseAndProduction();
            workingProcess.TradingMove();
            workingProcess.PopAndMarketChange();


            // Inserts, updates and deletes are written in that order, then CurVDB is reloaded so
            // the next tick starts from the stored state.
            DBModule.InsertDB(InsertVDB);
            DBModule.UpdateDB(CurVDB);
            DBModule.DeleteDB(DeleteVDB);

            CurVDB = DBModule.GetVDB();

            InsertVDB = new VirtualDB();
            DeleteVDB = new VirtualDB();

            RefreshInfos();

            

            MainTimer.Elapsed += OnTickEvent;

            // player keeps the PlayerInfo taken at initialization while CurVDB is reloaded every
            // tick, so both play-time counters are advanced.
            player.PlayTime++;
            CurVDB.PlayerInfos[0].PlayTime++;
            // Restarts only if the timer was running when the tick began and the game has not been
            // paused meanwhile.
            if (isTimerEnabled && !Paused)
                MainTimer.Start();

        }
        #endregion

        public List<SaveFileInfo> GetSaveFileInfos() =>  FileModule.Instance.GetSaveFileInfos();

        public bool DeleteSaveFile(string saveFileName) => FileModule.Instance.DeleteSaveFile(saveFileName);
    }
    /// <summary>
    /// Fills the info objects with CurVDB's lists and the player's totals; RefreshInfos calls Clear
    /// on each info before these run, so AddRange does not accumulate across refreshes.
    /// </summary>
    class MakeInfos
    {
        VirtualDB CurVDB;
        PlayerInfo player;
        public MakeInfos(VirtualDB CurVDB, PlayerInfo player)
        {
            this.CurVDB = CurVDB;
            this.player = player;
        }

        internal MainInfo RefreshMainInfo(MainInfo info)
        {
            info.Towns.AddRange(CurVDB.Towns);
            Company myCompany = new Company();
            // The player's company is the one whose PlayerName equals the player's name, and
            // PlayerGold comes from it.
            foreach (Company c in CurVDB.Companys)
                if (player.Name.Equals(c.PlayerName))
                {
                    myCompany = c; info.PlayerGold = c.Gold;
                    break;
                }

            // Unlike FillCompanyInfo, every matching market adds to the workshop value, not just
            // the first one found.
            foreach(Workshop w in CurVDB.Workshops)
                if(myCompany.Name.Equals(w.Company))
                {
                    foreach (Market m in CurVDB.Markets)
                        if (w.TownName.Equals(m.TownName) && w.Product.Equals(m.Product))
                        {
                            info.PlayerTotalWorkshopValue += w.Workers * m.Price;
                        }
                    info.PlayerTotalWorkshopCount++;
                }
            info.PlayerTotalIncome = info.PlayerTotalWorkshopValue;

            // Each of the company's tradings counts once, whatever its cargo; its value is amount
            // × price at the destination town's market.
            foreach (Trading t in CurVDB.Tradings)
                if (myCompany.Name.Equals(t.Company))
                {
                    foreach (TradingProduct p in CurVDB.TradingProducts)
                    {
                        if (t.Number == p.Number)
                        {
                            foreach (Market m in CurVDB.Markets)
                            {
                                if (t.EndTown.Equals(m.TownName) && p.Product.Equals(m.Product))
                                {
                                    info.PlayerTotalTradingValue += p.Amount * m.Price;
                                    break;
                                }
                            }
                        }
                    }
                    info.PlayerTotalTradingCount++;
                }
            return info;
        }

        internal ProductInfo RefreshProductInfo(ProductInfo info)
        {
            info.Products.AddRange(CurVDB.Products);
            return info;
        }

        internal CompanyInfo RefreshCompanyInfo(CompanyInfo info)
        {
            info.Companys.AddRange(CurVDB.Companys);
            return info;
        }

        internal TradingInfo RefreshTradingInfo(TradingInfo info)
        {
            info.Tradings.AddRange(CurVDB.Tradings);
            return info;
        }

        internal WorkshopInfo RefreshWorkshopInfo(WorkshopInfo info)
        {
            info.Workshops.AddRange(CurVDB.Workshops);
            return info;
        }
    }
    /// <summary>
    /// Applies one tick's actions: Run spreads them across threads, and each Decode overload stages
    /// its result under LockObject.
    /// </summary>
    class DecodeAction
    {
        VirtualDB InsertVDB, CurVDB, DeleteVDB;
        ActionList ActionList;
        /// <summary>
        /// Shared by all instances and used only inside the lock, because Random is not safe for
        /// concurrent use.
        /// </summary>
        static Random random = new Random();
        static object LockObject = new object();
        /// <summary>
        /// A range is split again while half its span exceeds this value.
        /// </summary>
        int SplitCount = 10;

        internal DecodeAction(VirtualDB insertVDB, VirtualDB curVDB, VirtualDB deleteVDB, ActionList ActionList)
        {
            InsertVDB = insertVDB;
            CurVDB = curVDB;
            DeleteVDB = deleteVDB;
            this.ActionList = ActionList;
        }

        /// <summary>
        /// Blocks until every worker thread has finished, so the tick continues only after all
        /// actions are decoded.
        /// </summary>
        internal void Run()
        {
            List<Thread> threadlist = new List<Thread>();
            MakeThread(threadlist, ActionList.Actions, 0, ActionList.Actions.Count - 1);
            foreach (Thread t in threadlist)
                t.Join();
            ActionList = new ActionList();
        }

        /// <summary>
        /// Recursively halves [StartIndex, EndIndex] until half the span is at most SplitCount,
        /// then starts one thread per range, so each thread gets at most 22 actions. Example: 0..99
        /// splits into 0..50 and 51..99, 0..50 into 0..25 and 26..50, 0..25 into 0..13 and 14..25.
        /// An empty list gives 0..−1 and one thread that does nothing.
        /// </summary>
        private void MakeThread(List<Thread> threadlist, List<IAction> list, int StartIndex, int EndIndex)
        {
            int half = (EndIndex - StartIndex) / 2;
            Thread t = null;


            if (half > SplitCount)
            {
                MakeThread(threadlist, list, StartIndex, EndIndex - half);
                MakeThread(threadlist, list, EndIndex - half + 1, EndIndex);
            }
            else
            {
                // The lambda captures this call's StartIndex and EndIndex, which do not change
                // afterwards, so each thread sees its own range.
                t = new Thread(() =>
                {
                    for (int i = StartIndex; i <= EndIndex; i++)
                        Decode(list[i]);
                });
                t.Start();
                threadlist.Add(t);
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so subclasses and other IAction types are ignored.
        /// </summary>
        private void Decode(IAction action)
        {
            if (action.GetType() == typeof(CreatingWorkshopAction))
                Decode((CreatingWorkshopAction)action);
            else if (action.GetType() == typeof(ChangingWorkshopAction))
                Decode((ChangingWorkshopAction)action);
            else if (action.GetType() == typeof(DestroyingWorkshopAction))
                Decode((DestroyingWorkshopAction)action);
            else if (action.GetType() == typeof(CreatingTradingAction))
                Decode((CreatingTradingAction)action);
        }

        /// <summary>
        /// A workshop whose Name is already staged this tick is dropped, so the first such action
        /// wins.
        /// </summary>
        private void Decode(CreatingWorkshopAction action)
        {
            lock (LockObject)
            {
                foreach (Workshop w in InsertVDB.Workshops)
                    if (w.Name.Equals(action.Workshop.Name))
                        return;
                InsertVDB.Workshops.Add(action.Workshop);
            }
        }


        /// <summary>
        /// Finds the live workshop by name, town and company and copies its worker count and
        /// product; no match changes nothing.
        /// </summary>
        private void Decode(ChangingWorkshopAction action)
        {
            foreach (Workshop w in CurVDB.Workshops)
                if (action.Workshop.Name.Equals(w.Name) && action.Workshop.TownName.Equals(w.TownName) && action.Workshop.Company.Equals(w.Company))
                    lock (LockObject)
                    {
                        w.Workers = action.Workshop.Workers;
                        w.Product = action.Workshop.Product;
                    }
        }


        /// <summary>
        /// Only staged here; the row is removed when the tick calls DeleteDB.
        /// </summary>
        private void Decode(DestroyingWorkshopAction action)
        {
            lock (LockObject)
            {
                DeleteVDB.Workshops.Add(action.Workshop);
            }
        }


        /// <summary>
        /// Picks a random Number from 0 to int.MaxValue−1 that no trading in CurVDB uses, then
        /// stamps it on every TradingProduct, since the Fill and Refresh methods link cargo to a
        /// trading by equal Number.
        /// </summary>
        private void Decode(CreatingTradingAction action)
        {
            lock (LockObject)
            {
                bool duplicate;
                do
                {
                    action.Trading.Number = random.Next(int.MaxValue);
                    duplicate = false;
                    foreach (Trading t in CurVDB.Tradings)
                        if (t.Number == action.Trading.Number)
                        {
                            duplicate = true;
                            break;
                        }
                } while (duplicate);
                foreach(TradingProduct p in action.TradingProducts)
                    p.Number = action.Trading.Number;
                InsertVDB.Tradings.Add(action.Trading);
                InsertVDB.TradingProducts.AddRange(action.TradingProducts);
            }
        }
    }
}
