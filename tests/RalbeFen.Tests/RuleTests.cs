/*
 * Checks the game rules that sit below the timer: SystemModule's answers to harmless mistakes,
 * AIModule's orders, DecodeAction and the WorkingProcess steps. The last three run directly on
 * small VirtualDB objects built by Village. WorkingProcess takes the state, then a VirtualDB
 * collecting inserts and one collecting deletes, and the tests read results from all three.
 * AIModule.random is reseeded before each AI call so its choices repeat.
 */
using System;
using System.Linq;
using ComercioModule;
using DataClass;
using Xunit;

namespace RalbeFen.Tests
{
    // The rules the jobs rest on: the checked mistakes, the AI's orders, the decoding of orders and one tick of WorkingProcess.
    public class RuleTests
    {
        public RuleTests() { Game.Enter(); }

        [Fact]
        public void HarmlessMistakesAreTurnedAway()
        {
            // With no game initialized, RefreshInfos fails. A missing save and an empty image name
            // are turned away without throwing.
            SystemModule.getInstance().ResetSystem();
            Assert.False(SystemModule.getInstance().RefreshInfos());
            Assert.False(SystemModule.getInstance().DeleteSaveFile("없는저장"));
            Assert.Null(FileModule.Instance.GetImage(""));

            SystemModule system = Game.New("실수");
            Game.Order(new CreatingWorkshopAction { Workshop = new Workshop { Name = "실수의 빵 사업장", TownName = ChangeDB.Instance.GetVDB().Towns[0].Name, Company = "실수상단", Product = "빵", Workers = 1 } });
            // Three ticks apply the workshop order before the views are read.
            Game.Ticks(3);
            ProductInfo product = null; CompanyInfo company = null; TradingInfo trading = null; WorkshopInfo workshop = null;
            system.ProductInfoUpdateEvent += i => product = i;
            system.CompanyInfoUpdateEvent += i => company = i;
            system.TradingInfoUpdateEvent += i => trading = i;
            system.WorkshopInfoUpdateEvent += i => workshop = i;
            // RefreshInfos raises the four views subscribed above and returns true now that a game
            // exists.
            Assert.True(system.RefreshInfos());

            // Views handed back as raised, with no selection set by the test, fill to empty lists
            // and zero values.
            Assert.Empty(system.FillProductInfo(product).Material);
            Assert.Empty(system.FillCompanyInfo(company).Workshops);
            Assert.Equal(0, system.FillTradingInfo(trading).TranspotationPeriod);
            Assert.Equal(0, system.FillWorkshopInfo(workshop).Wage);
        }

        static VirtualDB Village()
        {
            // Town 가 has 100 HPop at (0, 0) and 나 has 200 LPop at (3, 4), so they are 5 apart.
            // Bread is made of 마을곡식, furniture of lumber, and tools of 철, which no product or
            // market names. There is one company with 1000 gold and one transportation.
            VirtualDB db = new VirtualDB();
            db.Towns.Add(new Town { Name = "가", HPop = 100, x = 0, y = 0 });
            db.Towns.Add(new Town { Name = "나", LPop = 200, x = 3, y = 4 });
            db.Products.Add(new Product { Name = "마을곡식" });
            db.Products.Add(new Product { Name = "빵", HPopUse = 0.1, LPopUse = 0.05, HPopChangePerProduct = 0.01 });
            db.Products.Add(new Product { Name = "목재", HPopUse = 0.2, LPopUse = 0.1 });
            db.Products.Add(new Product { Name = "가구", HPopUse = 0.05 });
            db.Products.Add(new Product { Name = "도구", HPopUse = 0.05 });
            db.Recipes.Add(new Recipe { ProductionName = "빵", MaterialName = "마을곡식", Comsumtion = 2, ManHour = 1, Cost = 5 });
            db.Recipes.Add(new Recipe { ProductionName = "가구", MaterialName = "목재", Comsumtion = 3, ManHour = 3, Cost = 30 });
            db.Recipes.Add(new Recipe { ProductionName = "도구", MaterialName = "철", Comsumtion = 2, ManHour = 3, Cost = 30 });
            db.Companys.Add(new Company { Name = "상단", Gold = 1000 });
            db.Transportations.Add(new Transportation { Name = "마차", Speed = 2, Capacity = 300, CostPerDistance = 2 });
            return db;
        }

        [Fact]
        public void AICreatesWorkshopsOnlyWhereMarketsRunShort()
        {
            VirtualDB db = Village();
            db.Markets.Add(new Market { TownName = "가", Product = "빵", Amount = 100, Price = 1 });
            // Seed 7 is used both times, so the two calls differ only in the bread market's
            // amount.
            AIModule.random = new Random(7);
            // A bread surplus of 100 gives no workshop order.
            Assert.DoesNotContain(AIModule.getInstance().AIMakingSequence(db).Actions, a => a is CreatingWorkshopAction);

            // A negative amount marks the market as short of bread.
            db.Markets[0].Amount = -10;
            AIModule.random = new Random(7);
            CreatingWorkshopAction created = (CreatingWorkshopAction)AIModule.getInstance().AIMakingSequence(db).Actions.Single(a => a is CreatingWorkshopAction);
            Assert.Equal("상단", created.Workshop.Company);
            Assert.Equal(1, created.Workshop.Workers);
            Assert.Equal("상단의 " + created.Workshop.Product + " 사업장", created.Workshop.Name);
            // The chosen product is not a default town production, and the town has no workshop
            // for it yet.
            Assert.DoesNotContain(created.Workshop.Product, VirtualDB.DefaultTownProduction);
            Assert.DoesNotContain(db.Workshops, w => w.TownName == created.Workshop.TownName && w.Product == created.Workshop.Product);
        }

        [Fact]
        public void AITradesOnlyAtAProfitAndChangesEachWorkshop()
        {
            VirtualDB db = Village();
            // Products[1] is bread, given a weight of 1.
            db.Products[1].Weight = 1;
            // A slower, smaller transportation with a lower cost per distance; the trading is
            // still expected to use 마차.
            db.Transportations.Add(new Transportation { Name = "수레", Speed = 1, Capacity = 100, CostPerDistance = 1 });
            // Bread costs 1 in 가 and 50 in 나, while lumber costs 1 in both, so only bread leaves a
            // margin.
            db.Markets.Add(new Market { TownName = "가", Product = "빵", Amount = 500, Price = 1 });
            db.Markets.Add(new Market { TownName = "가", Product = "목재", Amount = 100, Price = 1 });
            db.Markets.Add(new Market { TownName = "나", Product = "빵", Amount = 0, Price = 50 });
            db.Markets.Add(new Market { TownName = "나", Product = "목재", Amount = 0, Price = 1 });
            // The tools workshop's material 철 has no market here.
            db.Workshops.Add(new Workshop { Name = "도구", TownName = "나", Company = "상단", Product = "도구", Workers = 3 });
            db.Workshops.Add(new Workshop { Name = "빵", TownName = "나", Company = "상단", Product = "빵", Workers = 3 });
            AIModule.random = new Random(137);  // this seed lets the company trade this turn

            ActionList actions = AIModule.getInstance().AIMakingSequence(db);

            // bread bought in 가 sells in 나 on the cheapest transportation; lumber would sell at a loss
            CreatingTradingAction trading = (CreatingTradingAction)actions.Actions.Single(a => a is CreatingTradingAction);
            Assert.Equal("가", trading.Trading.StartTown);
            Assert.Equal("나", trading.Trading.EndTown);
            Assert.Equal("마차", trading.Trading.transportation);
            TradingProduct bread = trading.TradingProducts.Single();
            Assert.Equal("빵", bread.Product);
            // The order takes all 500 bread that 가 holds.
            Assert.Equal(500, bread.Amount);
            // the workshop that lacks its material is left, the next one is still changed
            Assert.Equal("빵", ((ChangingWorkshopAction)actions.Actions.Single(a => a is ChangingWorkshopAction)).Workshop.Name);
        }

        [Fact]
        public void TownsConsumeAndWorkshopsUseMaterialsAndProduce()
        {
            // insert collects new markets. The added recipe makes furniture need bread as well as
            // lumber.
            VirtualDB db = Village(), insert = new VirtualDB();
            db.Recipes.Add(new Recipe { ProductionName = "가구", MaterialName = "빵", Comsumtion = 1, ManHour = 1, Cost = 10 });
            db.Markets.Add(new Market { TownName = "가", Product = "빵", Amount = 50, Price = 3 });
            db.Markets.Add(new Market { TownName = "가", Product = "목재", Amount = 50, Price = 2 });
            db.Workshops.Add(new Workshop { Name = "빵", TownName = "가", Company = "상단", Product = "빵", Workers = 4 });
            db.Workshops.Add(new Workshop { Name = "가구", TownName = "가", Company = "상단", Product = "가구", Workers = 3 });
            db.Workshops.Add(new Workshop { Name = "도구", TownName = "가", Company = "상단", Product = "도구", Workers = 3 });
            WorkingProcess process = new WorkingProcess(db, insert, new VirtualDB());

            // 가's 100 HPop uses 0.1 × 100 = 10 bread (50 → 40) and 0.2 × 100 = 20 lumber (50 →
            // 30).
            process.TownsUse();
            Assert.Equal(40, db.Markets[0].Amount, 6);
            Assert.Equal(30, db.Markets[1].Amount, 6);

            process.WorkshopsUseAndProduction();
            // Bread becomes 40 + 4 from the 4 bread workers, less the 3 taken by the furniture
            // workshop; lumber loses 3 to it.
            Assert.Equal(44 - 3, db.Markets[0].Amount, 6);
            Assert.Equal(27, db.Markets[1].Amount, 6);
            Market furniture = insert.Markets.Single();
            Assert.Equal("가구", furniture.Product);
            // No furniture market exists, so one is inserted. Its amount of 0.75 matches 3 workers
            // over the summed man-hours 3 + 1 of the two furniture recipes.
            Assert.Equal(3.0 / (3 + 1), furniture.Amount, 6);
            // Gold starts at 1000, less the bread recipe cost of 5, plus 4 bread at price 3. Then
            // less 3 lumber at 2 with its recipe cost of 30, and less 3 bread at 3 with its recipe
            // cost of 10. The tools workshop adds nothing.
            Assert.Equal(1000 - 5 + 4 * 3 - (3 * 2 + 30) - (3 * 3 + 10), db.Companys[0].Gold, 6);
        }

        [Fact]
        public void ArrivingTradingSellsIntoTheEndTownsMarkets()
        {
            VirtualDB db = Village(), insert = new VirtualDB(), delete = new VirtualDB();
            db.Markets.Add(new Market { TownName = "나", Product = "빵", Amount = 10, Price = 2 });
            // The towns are 5 apart and 마차 moves 2 per tick. Tradings 1 and 3, at distance 3,
            // arrive; trading 2 moves from 0 to 2.
            db.Tradings.Add(new Trading { Number = 1, StartTown = "가", EndTown = "나", Company = "상단", distance = 3, transportation = "마차" });
            db.Tradings.Add(new Trading { Number = 2, StartTown = "가", EndTown = "나", Company = "상단", distance = 0, transportation = "마차" });
            db.Tradings.Add(new Trading { Number = 3, StartTown = "나", EndTown = "가", Company = "상단", distance = 3, transportation = "마차" });
            db.TradingProducts.Add(new TradingProduct { Number = 1, Product = "빵", Amount = 6 });
            db.TradingProducts.Add(new TradingProduct { Number = 1, Product = "목재", Amount = 4 });
            db.TradingProducts.Add(new TradingProduct { Number = 2, Product = "빵", Amount = 7 });
            db.TradingProducts.Add(new TradingProduct { Number = 3, Product = "빵", Amount = 5 });

            new WorkingProcess(db, insert, delete).TradingMove();

            Assert.Equal(new[] { 1, 3 }, delete.Tradings.Select(t => t.Number).OrderBy(n => n));
            Assert.Equal(2, db.Tradings[1].distance);
            Assert.Equal(3, delete.TradingProducts.Count);
            // Bread arriving in 나 adds to its market: 10 + 6 = 16.
            Assert.Equal(16, db.Markets[0].Amount);
            Market lumber = insert.Markets.Single(m => m.TownName == "나");
            Assert.Equal("목재", lumber.Product);
            Assert.Equal(4, lumber.Amount);
            // Lumber has no market in 나, so one is inserted with the cargo amount and a price of
            // 200 LPop × 0.1 = 20. Bread in 가 likewise gets 100 HPop × 0.1 = 10.
            Assert.Equal(20, lumber.Price);
            Market bread = insert.Markets.Single(m => m.TownName == "가");
            Assert.Equal(5, bread.Amount);
            Assert.Equal(10, bread.Price);
            // Each arrival sells its cargo at those prices into the company's gold.
            Assert.Equal(1000 + 6 * 2 + 4 * 20 + 5 * 10, db.Companys[0].Gold);

            // many tradings arriving in one tick, each on its own thread, are all deleted
            db = Village(); delete = new VirtualDB();
            db.Markets.Add(new Market { TownName = "나", Product = "빵", Amount = 0, Price = 1 });
            // All 2000 tradings are already at distance 5, so every one arrives this tick.
            for (int i = 0; i < 2000; i++)
            {
                db.Tradings.Add(new Trading { Number = i, StartTown = "가", EndTown = "나", Company = "상단", distance = 5, transportation = "마차" });
                db.TradingProducts.Add(new TradingProduct { Number = i, Product = "빵", Amount = 1 });
            }
            new WorkingProcess(db, new VirtualDB(), delete).TradingMove();
            // Sorted numbers equal to 0 through 1999 show that each trading and product was
            // deleted exactly once, with none lost and none doubled.
            Assert.Equal(Enumerable.Range(0, 2000), delete.Tradings.Select(t => t.Number).OrderBy(n => n));
            Assert.Equal(Enumerable.Range(0, 2000), delete.TradingProducts.Select(p => p.Number).OrderBy(n => n));
        }

        [Fact]
        public void OrdersDecodedOnManyThreadsMakeEachWorkshopOnce()
        {
            VirtualDB insert = new VirtualDB();
            ActionList list = new ActionList();
            // 4000 orders spread over 2000 names, each name used twice.
            for (int i = 0; i < 4000; i++)
                list.Actions.Add(new CreatingWorkshopAction { Workshop = new Workshop { Name = "공방" + i % 2000 } });
            new DecodeAction(insert, new VirtualDB(), new VirtualDB(), list).Run();
            // Duplicate names yield one inserted workshop each, giving 2000 distinct workshops.
            Assert.Equal(2000, insert.Workshops.Count);
            Assert.Equal(2000, insert.Workshops.Select(w => w.Name).Distinct().Count());
        }

        [Fact]
        public void PricesRiseWhereMarketsRunShortAndPopulationsFollowUse()
        {
            VirtualDB db = Village();
            db.Markets.Add(new Market { TownName = "가", Product = "빵", Amount = 20, Price = 4 });
            db.Markets.Add(new Market { TownName = "나", Product = "빵", Amount = -5, Price = 4 });

            new WorkingProcess(db, new VirtualDB(), new VirtualDB()).PopAndMarketChange();

            // 가 uses 10 bread against 20 held, so the price becomes (4 × 10 / 20 + 4) / 2 = 3.
            Assert.Equal((4 * 10.0 / 20 + 4) / 2, db.Markets[0].Price, 6);
            // 나 uses 200 × 0.05 = 10 with a shortage of 5. The shortage multiplies, giving (4 × 10
            // × 5 + 4) / 2 = 102.
            Assert.Equal((4 * 10.0 * 5 + 4) / 2, db.Markets[1].Price, 6);
            // 가's HPop grows to 101 through bread's HPopChangePerProduct of 0.01.
            Assert.Equal(100 + 0.01 * 10 * 10, db.Towns[0].HPop, 6);
        }
    }
}
