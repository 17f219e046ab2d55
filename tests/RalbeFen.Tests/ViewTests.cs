/*
 * Checks the five views against one game that ViewGame builds and shares with every ViewTests test
 * through IClassFixture. The fixture orders two player workshops in one town and a trading into
 * that town, runs four ticks, collects each view from RefreshInfos and snapshots the database.
 * Each test puts a selection on a new info object built from a fixture view and passes it to the
 * matching Fill method. It then compares the result with sums and prices computed from the
 * snapshot.
 */
using System.Linq;
using ComercioModule;
using DataClass;
using Xunit;

namespace RalbeFen.Tests
{
    // A game the views are read on: the player's lumber and furniture workshops in one town, furniture made of lumber and
    // town trees, and lumber and furniture on their way there.
    public class ViewGame
    {
        public readonly SystemModule System;
        public readonly VirtualDB DB;
        public readonly string Town, From;
        public MainInfo Main;
        public ProductInfo Product;
        public CompanyInfo Company;
        public TradingInfo Trading;
        public WorkshopInfo Workshop;

        public ViewGame()
        {
            Game.Enter();
            System = Game.New("보기");
            // Goes straight into the database before any tick, giving furniture a recipe from 마을나무
            // at cost 10.
            ChangeDB.Instance.InsertDB(new VirtualDB { Recipes = { new Recipe { ProductionName = "가구", MaterialName = "마을나무", Comsumtion = 1, ManHour = 1, Cost = 10 } } });
            VirtualDB db = ChangeDB.Instance.GetVDB();
            Town = db.Towns[0].Name;
            From = db.Towns[1].Name;
            Game.Order(
                new CreatingWorkshopAction { Workshop = new Workshop { Name = "보기의 목재 사업장", TownName = Town, Company = "보기상단", Product = "목재", Workers = 5 } },
                new CreatingWorkshopAction { Workshop = new Workshop { Name = "보기의 가구 사업장", TownName = Town, Company = "보기상단", Product = "가구", Workers = 2 } },
                new CreatingTradingAction
                {
                    Trading = new Trading { StartTown = From, EndTown = Town, Company = "보기상단", transportation = "수레" },
                    TradingProducts = { new TradingProduct { Product = "목재", Amount = 10 }, new TradingProduct { Product = "가구", Amount = 2 } }
                });
            // The orders apply in the first of the four ticks, so the trading has three moves
            // behind it.
            Game.Ticks(4);
            System.MainInfoUpdateEvent += info => Main = info;
            System.ProductInfoUpdateEvent += info => Product = info;
            System.CompanyInfoUpdateEvent += info => Company = info;
            System.TradingInfoUpdateEvent += info => Trading = info;
            System.WorkshopInfoUpdateEvent += info => Workshop = info;
            // Raises each view once into the fields subscribed above.
            Assert.True(System.RefreshInfos());
            // The snapshot is taken after the views and is the state every test compares them
            // with.
            DB = ChangeDB.Instance.GetVDB();
        }

        public double Price(string product)
        {
            return Game.Market(DB, Town, product).Price;
        }

        /// <summary>
        /// Cargo value is 10 lumber and 2 furniture at the town's market prices.
        /// </summary>
        public double Cargo => 10 * Price("목재") + 2 * Price("가구");
    }

    public class ViewTests : IClassFixture<ViewGame>
    {
        readonly ViewGame game;

        public ViewTests(ViewGame game) { this.game = game; }

        [Fact]
        public void TownViewHoldsTheTownsMarketsDemandsAndWorkshops()
        {
            Assert.Equal(game.DB.Companys.Single(c => c.Name == "보기상단").Gold, game.Main.PlayerGold);
            Assert.Equal(2, game.Main.PlayerTotalWorkshopCount);
            Assert.Equal(1, game.Main.PlayerTotalTradingCount);
            // Workshop value counts workers times product price: 5 lumber workers and 2 furniture
            // workers.
            Assert.Equal(5 * game.Price("목재") + 2 * game.Price("가구"), game.Main.PlayerTotalWorkshopValue, 6);
            Assert.Equal(game.Cargo, game.Main.PlayerTotalTradingValue, 6);

            // The selection goes on a new MainInfo built from the fixture's view rather than on
            // that view itself.
            MainInfo info = game.System.FillMainInfo(new MainInfo(game.Main) { SelectedTown = game.DB.Towns.Single(t => t.Name == game.Town) });
            Assert.Equal(game.DB.Markets.Count(m => m.TownName == game.Town), info.Market.Products.Count);
            // Markets and Demands are parallel lists, so lumber's index in one finds its demand in
            // the other.
            int lumber = info.Market.Products.FindIndex(m => m.Product == "목재");
            Town town = info.SelectedTown;
            Product product = game.DB.Products.Single(p => p.Name == "목재");
            int workers = game.DB.Workshops.Where(w => w.TownName == game.Town && w.Product == "목재").Sum(w => w.Workers);
            Market market = game.DB.Markets.Single(m => m.TownName == game.Town && m.Product == "목재");
            double demand = product.HPopUse * town.HPop + product.MPopUse * town.MPop + product.LPopUse * town.LPop - workers * market.Price - market.Amount;
            Assert.Equal(demand, info.Market.Demands[lumber], 6);
            // The town's product value is the sum of its demands, and its total adds the workshop
            // value.
            Assert.Equal(info.Market.Demands.Sum(), info.TownProductValue, 6);
            Assert.Contains(info.ShowingWorkshops, w => w.Name == "보기의 가구 사업장");
            Assert.Equal(info.TownProductValue + info.TownWorkshopValue, info.TotalTownValue, 6);
        }

        [Fact]
        public void ProductViewHoldsMaterialsProductionsMarketsAndWorkshops()
        {
            ProductInfo info = game.System.FillProductInfo(new ProductInfo(game.Product) { SelectedIndex = game.Product.Products.FindIndex(p => p.Name == "목재") });
            // Lumber's materials and productions come from the recipes: it is made of 마을나무 and
            // used for furniture.
            Assert.Equal(new[] { "마을나무" }, info.Material.Select(p => p.Name));
            Assert.Equal(new[] { "가구" }, info.Production.Select(p => p.Name));
            // The market and workshop lists cover every town holding lumber, not only the
            // fixture's town.
            Assert.Equal(game.DB.Markets.Count(m => m.Product == "목재"), info.MarketProduction.Count);
            Assert.Equal(game.DB.Workshops.Count(w => w.Product == "목재"), info.ShowingWorkshop.Count);
        }

        [Fact]
        public void CompanyViewHoldsWorkshopsTradingsAndIncome()
        {
            CompanyInfo info = game.System.FillCompanyInfo(new CompanyInfo(game.Company) { SelectedIndex = game.Company.Companys.FindIndex(c => c.Name == "보기상단") });
            Assert.Equal(2, info.Workshops.Count);
            Assert.Equal(5 * game.Price("목재") + 2 * game.Price("가구"), info.TotalWorkshopValue, 6);
            Assert.Equal(game.From, info.Tradings.Single().StartTown);
            Assert.Equal(game.Cargo, info.TotalTradingValue, 6);
            // Income equals the workshop value here; the trading does not add to it.
            Assert.Equal(info.TotalWorkshopValue, info.Income);
        }

        [Fact]
        public void TradingViewHoldsPeriodRemainingTimeAndIncome()
        {
            TradingInfo info = game.System.FillTradingInfo(new TradingInfo(game.Trading) { SelectedIndex = game.Trading.Tradings.FindIndex(t => t.Company == "보기상단") });
            double distance = Game.Distance(game.DB, game.From, game.Town);
            // The period is the straight distance between the towns, and the three moves already
            // taken leave distance − 3.
            Assert.Equal(distance, info.TranspotationPeriod, 6);
            Assert.Equal(distance - 3, info.TimeRemaining, 6);
            Assert.Equal(game.Cargo, info.ExpectedIncome, 6);
        }

        [Fact]
        public void WorkshopViewHoldsCostsSalesAndNetIncome()
        {
            WorkshopInfo info = game.System.FillWorkshopInfo(new WorkshopInfo(game.Workshop) { SelectedIndex = game.Workshop.Workshops.FindIndex(w => w.Name == "보기의 가구 사업장") });
            // The wage is 2 workers times the furniture recipes' costs of 30 and 10; the material
            // cost is 3 lumber at market price.
            Assert.Equal(2 * 30 + 2 * 10, info.Wage);
            Assert.Equal(3 * game.Price("목재"), info.MaterialCost, 6);
            // The total cost adds the wage of 80 to the material cost.
            Assert.Equal(80 + 3 * game.Price("목재"), info.TotalCost, 6);
            Assert.Equal(2, info.ProductionAmount);
            Assert.Equal(2 * game.Price("가구"), info.Sales, 6);
            // Net income is the sale of 2 furniture at market price, less the total cost.
            Assert.Equal(info.Sales - info.TotalCost, info.NetIncome, 6);
        }
    }
}
