/*
 * Plans one round of moves for computer-controlled companies over a shared VirtualDB and returns
 * them as an ActionList. AIMakingSequence builds a single MakingAction, which first works out a
 * demand figure for every market. It then starts one thread per company, and each thread runs four
 * planners in a fixed order: create a workshop, resize owned workshops, remove workshops, and open
 * a trade route. Planners pass their results to MakingAction.AddAction, which appends them under a
 * lock, and all threads are joined before the list is returned. Every thread draws random numbers
 * through AIModule.Next, so they all share one locked Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataClass;
using System.Threading;

namespace ComercioModule
{
    /// <summary>
    /// Singleton entry point; getInstance creates the instance lazily under LockObject, so
    /// concurrent first calls get the same object.
    /// </summary>
    public class AIModule
    {
        /// <summary>
        /// System.Random is not thread-safe, so the company threads draw from it only through Next,
        /// which takes the lock.
        /// </summary>
        public static Random random = new Random();

        private static AIModule instance = null;
        /// <summary>
        /// Shared by getInstance and Next, so instance creation and random draws are serialized
        /// against each other.
        /// </summary>
        private static Object LockObject = new Object();
        private AIModule() { }
        public static AIModule getInstance()
        {
            lock (LockObject)
            {
                if (instance == null)
                    instance = new AIModule();
                return instance;
            }
        }

        /// <summary>
        /// Returns a value in [minValue, maxValue) from the shared generator; CreatingWorkshop and
        /// CreatingTrading call it from several company threads at once.
        /// </summary>
        internal static int Next(int minValue, int maxValue)
        {
            lock (LockObject)
                return random.Next(minValue, maxValue);
        }

        /// <summary>
        /// Reused on every call: cleared at the start of AIMakingSequence, then filled with one
        /// thread per company.
        /// </summary>
        private List<Thread> ThreadList = new List<Thread>();

        /// <summary>
        /// Blocks until every company thread has finished, so the returned list holds all actions
        /// from this round; with no companies it returns an empty list at once. All threads share
        /// the same MakingAction, its demand list and the vdb passed in.
        /// </summary>
        public ActionList AIMakingSequence(VirtualDB vdb)
        {
            MakingAction makingAction = new MakingAction(vdb);
            ThreadList.Clear();
            foreach(Company c in vdb.Companys)
            {
                // Each thread receives its Company as the untyped start argument, which AIActivate
                // casts back.
                Thread t = new Thread(new ParameterizedThreadStart(makingAction.AIActivate));
                ThreadList.Add(t);
                t.Start(c);
            }

            // Joining happens in a separate loop, so all threads are already running concurrently
            // before the first wait.
            for (int i = 0; i < ThreadList.Count; i++)
            {
                ThreadList[i].Join();
            }

            return makingAction.GetActionList();
        }
    }

    /// <summary>
    /// Per-round state shared by all company threads: the demand list computed once up front and
    /// the accumulated ActionList.
    /// </summary>
    internal class MakingAction
    {
        private VirtualDB vdb;
        private ActionList ActionList;
        /// <summary>
        /// One entry per market, in the same order as vdb.Markets, so demand[i] belongs to
        /// vdb.Markets[i]; CreatingTrading relies on this index pairing.
        /// </summary>
        internal List<double> demand = new List<double>();
        /// <summary>
        /// For each market, finds its town, its product and the workshop making that product there,
        /// and falls back to a freshly constructed object when a lookup finds nothing. Demand is
        /// what the three population classes would use, minus the stock on the market and the
        /// workers at that workshop. Example: HPopUse 0.5 × HPop 100 = 50, MPopUse 0.2 × MPop 200 =
        /// 40, LPopUse 0.1 × LPop 300 = 30, giving 120; subtracting Amount 80 and Workers 10 leaves
        /// 30. Negative values mean oversupply and positive values mean shortage.
        /// </summary>
        internal MakingAction(VirtualDB vdb)
        {
            this.vdb = vdb;
            ActionList = new ActionList();
            foreach (Market m in vdb.Markets)
            {
                Town t = new Town();
                foreach (Town temp in vdb.Towns)
                {
                    if (m.TownName.Equals(temp.Name))
                    {
                        t = temp;
                        break;
                    }
                }
                Product p = new Product();
                foreach (Product temp in vdb.Products)
                {
                    if (m.Product.Equals(temp.Name))
                    {
                        p = temp;
                        break;
                    }
                }
                Workshop w = new Workshop();
                foreach (Workshop temp in vdb.Workshops)
                {
                    if (p.Name.Equals(temp.Product) && t.Name.Equals(temp.TownName))
                    {
                        w = temp;
                        break;
                    }
                }
                double popuse = p.HPopUse * t.HPop;
                popuse += p.MPopUse * t.MPop;
                popuse += p.LPopUse * t.LPop;
                popuse -= m.Amount + w.Workers;
                demand.Add(popuse);
            }
        }

        /// <summary>
        /// Static, so it guards AddAction across every MakingAction instance, not just this one.
        /// </summary>
        private static Object LockObject = new Object();
        /// <summary>
        /// Thread body for one company. The planners run in this order: DestroyingWorkshop sees
        /// worker counts that ChangingWorkshop has already rewritten for the same company.
        /// </summary>
        internal void AIActivate(Object Company)
        {
            List<IMakingAction> actions = new List<IMakingAction>();
            actions.Add(new CreatingWorkshop(this, vdb, (Company)Company));
            actions.Add(new ChangingWorkshop(this, vdb, (Company)Company));
            actions.Add(new DestroyingWorkshop(this, vdb, (Company)Company));
            actions.Add(new CreatingTrading(this, vdb, (Company)Company));
            foreach (IMakingAction a in actions)
                a.Activate();
        }

        /// <summary>
        /// Called concurrently from all company threads; the lock keeps appends to the shared list
        /// from interleaving.
        /// </summary>
        internal void AddAction(IAction action)
        {
            lock (LockObject)
            {
                ActionList.Actions.Add(action);
            }
        }
        /// <summary>
        /// The list is complete only after all threads are joined, which AIMakingSequence does
        /// before calling this.
        /// </summary>
        internal ActionList GetActionList()
        {
            return ActionList;
        }
    }

    internal class CreatingWorkshop : IMakingAction
    {
        MakingAction parent;
        Company company;
        VirtualDB vdb;
        public CreatingWorkshop(MakingAction parent, VirtualDB vdb, Company company)
        {
            this.parent = parent;
            this.vdb = vdb;
            this.company = company;
        }

        /// <summary>
        /// Fires on a 1-in-100 draw, or always when any market has a negative amount. It picks a
        /// random town and then tries up to eleven random products (Count runs from 10 down to 0).
        /// A product is accepted only if it is not a default town product, no workshop in that town
        /// already makes it, and every non-default material has a market there holding at least
        /// five times the recipe consumption. On success it queues a one-worker workshop and
        /// returns true; otherwise it returns false.
        /// </summary>
        bool IMakingAction.Activate()
        {
            CreatingWorkshopAction action = new CreatingWorkshopAction();
            action.Workshop.Company = company.Name;

            bool virtualMarket = false;
            foreach(Market m in vdb.Markets)
            {
                if(m.Amount < 0)
                {
                    virtualMarket = true; break;
                }
            }

            if (AIModule.Next(0, 100) == 1 | virtualMarket)
            {
                Town newtown = vdb.Towns[AIModule.Next(0, vdb.Towns.Count)];
                action.Workshop.TownName = newtown.Name;
                int Count = 10;
                // The loop also ends once a product is assigned, because Product is then no longer
                // empty.
                while (Count >= 0 && action.Workshop.Product.Equals(""))
                {
                    Product newproduct = vdb.Products[AIModule.Next(0, vdb.Products.Count)];
                    // Default town products are rejected; control falls through to the label and
                    // still uses up an attempt.
                    if (VirtualDB.DefaultTownProduction.Contains(newproduct.Name)) { }
                    else
                    {
                        bool NotMakingSameProduct = true;
                        List<Recipe> materialRecipes = new List<Recipe>();
                        // Only materials that are not default town products need to be checked
                        // against markets.
                        foreach (Recipe r in vdb.Recipes)
                        {
                            if (newproduct.Name.Equals(r.ProductionName))
                                if (!VirtualDB.DefaultTownProduction.Contains(r.MaterialName))
                                    materialRecipes.Add(r);
                        }

                        for (int i = 0; i < vdb.Workshops.Count; i++)
                        {
                            if (vdb.Workshops[i].TownName.Equals(newtown.Name) && vdb.Workshops[i].Product.Equals(newproduct.Name))
                            {
                                NotMakingSameProduct = false; break;
                            }
                        }
                        if (!NotMakingSameProduct) goto JUMP;

                        bool hasMaterials = false;
                        foreach (Recipe r in materialRecipes)
                        {
                            // Reset for each recipe so the flag reflects only the current
                            // material; the first material without enough stock stops the check.
                            hasMaterials = false;
                            foreach (Market m in vdb.Markets)
                            {
                                if (m.TownName.Equals(newtown.Name))
                                    if (r.MaterialName.Equals(m.Product))
                                        if (m.Amount >= r.Comsumtion * 5)
                                        {
                                            hasMaterials = true;
                                            break;
                                        }
                            }
                            if (!hasMaterials) { break; }
                        }
                        // With no recipes to check, hasMaterials stays false, so the count test is
                        // what lets such products pass.
                        if (!hasMaterials && materialRecipes.Count > 0) goto JUMP;

                        action.Workshop.Product = newproduct.Name;
                        break;
                    }
                    JUMP:
                    Count--;
                }
                if (!action.Workshop.Product.Equals(""))
                {
                    action.Workshop.Workers = 1;
                    action.Workshop.Name = action.Workshop.Company + "의 " + action.Workshop.Product + " 사업장";
                    parent.AddAction(action);
                    return true;
                } 
            }
            return false;
        }

    }

    internal class ChangingWorkshop : IMakingAction
    {
        MakingAction parent;
        Company company;
        VirtualDB vdb;
        public ChangingWorkshop(MakingAction parent, VirtualDB vdb, Company company)
        {
            this.parent = parent;
            this.vdb = vdb;
            this.company = company;
        }

        /// <summary>
        /// For each workshop the company owns, totals the material cost per unit from the town's
        /// markets. A workshop is skipped if any material is neither sold there nor a default town
        /// product. The new worker count grows with the ratio of selling price to material cost, is
        /// then halved, and is capped by the company's gold. The workshop object in vdb is changed
        /// in place and also passed on as a ChangingWorkshopAction. Always returns true.
        /// </summary>
        bool IMakingAction.Activate()
        {
            foreach (Workshop ws in vdb.Workshops)
                if (ws.Company.Equals(company.Name))
                {
                    Town town = new Town();
                    foreach (Town t in vdb.Towns)
                        if (ws.TownName.Equals(t.Name))
                        {
                            town = t;
                            break;
                        }

                    Product product = new Product();
                    foreach (Product p in vdb.Products)
                        if (p.Name.Equals(ws.Product))
                        {
                            product = p;
                            break;
                        }
                    List<Recipe> rcps = new List<Recipe>();
                    foreach (Recipe rcp in vdb.Recipes)
                        if (ws.Product.Equals(rcp.ProductionName))
                            rcps.Add(rcp);
                    List<Market> mks = new List<Market>();
                    foreach (Market mk in vdb.Markets)
                        if (ws.TownName.Equals(mk.TownName))
                            mks.Add(mk);

                    double MaterialCost = 0;

                    bool hasMaterial = false;
                    foreach (Recipe rcp in rcps)
                    {
                        hasMaterial = false;
                        // Default town products count as available even without a market; if a
                        // market does sell them, their price is still added below.
                        if (VirtualDB.DefaultTownProduction.Contains(rcp.MaterialName)) hasMaterial = true;
                        foreach (Market mk in mks)
                            if (rcp.MaterialName.Equals(mk.Product))
                            {
                                // Each material adds market price times consumption plus the
                                // recipe's own cost, e.g. price 3 × consumption 2 + cost 4 = 10.
                                MaterialCost += mk.Price * rcp.Comsumtion + rcp.Cost;
                                hasMaterial = true; break;
                            }
                        if (!hasMaterial) { break; }
                    }
                    if (!hasMaterial) { continue; }
                    // Keeps the divisions by MaterialCost below from dividing by zero when every
                    // material was free.
                    if (MaterialCost == 0) MaterialCost += 1;


                    double popuse = town.HPop * product.HPopUse;
                    popuse += town.MPop * product.MPopUse;
                    popuse += town.LPop * product.LPopUse;
                    // Without a market for the product in this town, the raw population usage
                    // stands in as the price.
                    double price = popuse;
                    foreach (Market m in mks)
                        if (m.Product.Equals(product.Name))
                        {
                            price = m.Price;
                            break;
                        }

                    // Convert.ToInt32 rounds the sum to the nearest integer (halves go to even)
                    // before the integer division by 2. Example: Workers 4, price 30, MaterialCost
                    // 10 gives 4 + 3 = 7, then 7 / 2 = 3.
                    ws.Workers = Convert.ToInt32(ws.Workers + price / MaterialCost) / 2;

                    // Caps spending at 90% of gold; the replacement count is gold divided by cost,
                    // rounded. Example: Gold 20, cost 10, 3 workers: 18 < 30, so Workers becomes
                    // 2.
                    if (company.Gold * 0.9 < MaterialCost * ws.Workers)
                        ws.Workers = Convert.ToInt32(company.Gold / MaterialCost);

                    ChangingWorkshopAction action = new ChangingWorkshopAction();
                    action.Workshop = ws;
                    parent.AddAction(action);
                }
            return true;
        }
    }

    internal class DestroyingWorkshop : IMakingAction
    {
        MakingAction parent;
        Company company;
        VirtualDB vdb;
        public DestroyingWorkshop(MakingAction parent, VirtualDB vdb, Company company)
        {
            this.parent = parent;
            this.vdb = vdb;
            this.company = company;
        }

        /// <summary>
        /// Queues removal of each owned workshop whose worker count is negative, but only when its
        /// town still has a market for its product with a positive amount. The break allows at most
        /// one action per workshop. Always returns true.
        /// </summary>
        bool IMakingAction.Activate()
        {
            // Owned workshops are collected first, so the selection is fixed before any action is
            // queued.
            List<Workshop> workshops = new List<Workshop>();
            foreach (Workshop w in vdb.Workshops)
                if (company.Name.Equals(w.Company))
                    workshops.Add(w);
            foreach (Workshop w in workshops)
            {
                if (w.Workers < 0)
                {
                    foreach (Market m in vdb.Markets)
                        if (m.Product.Equals(w.Product) && m.TownName.Equals(w.TownName) && m.Amount > 0)
                        {
                            DestroyingWorkshopAction action = new DestroyingWorkshopAction();
                            action.Workshop = w;
                            parent.AddAction(action);
                            break;
                        }
                }
            }
            return true;
        }
    }

    internal class CreatingTrading : IMakingAction
    {
        MakingAction parent;
        Company company;
        VirtualDB vdb;
        public CreatingTrading(MakingAction parent, VirtualDB vdb, Company company)
        {
            this.parent = parent;
            this.vdb = vdb;
            this.company = company;
        }

        /// <summary>
        /// Fires on a 1-in-100 draw and makes up to eleven attempts to build one trade route; the
        /// first successful attempt queues the action and returns. Returns true whether or not a
        /// route was found.
        /// </summary>
        bool IMakingAction.Activate()
        {
            CreatingTradingAction action = new CreatingTradingAction();
            action.Trading = new Trading();
            action.TradingProducts = new List<TradingProduct>();
            if (AIModule.Next(0, 100) == 1)
            {
                int Count = 10;
                while (Count >= 0)
                {
                    bool notMadeThere = true;
                    Town startTown = vdb.Towns[AIModule.Next(0, vdb.Towns.Count)];
                    // Source market: among the start town's markets, the one with the most
                    // negative demand, i.e. the largest oversupply; if none is below zero, the
                    // index stays 0.
                    double lessSup = 0;
                    int lessSupIndex = 0;
                    for (int i = 0; i < vdb.Markets.Count; i++)
                    {
                        if (startTown.Name.Equals(vdb.Markets[i].TownName)
                            && parent.demand[i] < lessSup)
                        {
                            lessSup = parent.demand[i];
                            lessSupIndex = i;
                        }
                    }
                    if (vdb.Markets.Count == 0) goto JUMP;
                    Market now_market = vdb.Markets[lessSupIndex];
                    Product product = new Product();
                    foreach (Product p in vdb.Products)
                        if (p.Name.Equals(now_market.Product))
                        {
                            product = p;
                            break;
                        }
                    // The attempt is abandoned when the start town already has a workshop making
                    // that product.
                    foreach(Workshop w in vdb.Workshops)
                    {
                        if (w.Product.Equals(product.Name) && 
                            w.TownName.Equals(startTown.Name))

                            notMadeThere = false;
                    }
                    if (!notMadeThere) goto JUMP;

                    // Destination: across all towns, the market for the same product with the
                    // highest positive demand.
                    Town endTown = new Town();
                    lessSup = 0;
                    lessSupIndex = 0;
                    foreach (Town t in vdb.Towns)
                    {
                        for (int i = 0; i < vdb.Markets.Count; i++)
                        {
                            if (vdb.Markets[i].TownName.Equals(t.Name)
                                && vdb.Markets[i].Product.Equals(product.Name)
                                && parent.demand[i] > lessSup)
                            {
                                lessSup = parent.demand[i];
                                lessSupIndex = i;
                                endTown = t;
                            }
                        }
                    }
                    Market less_market = vdb.Markets[lessSupIndex];
                    // With no positive-demand market found, endTown is still the freshly
                    // constructed Town, and the attempt is retried.
                    if (endTown.Name.Equals("")) goto JUMP;
                    double distance = Math.Sqrt(Math.Pow(startTown.x - endTown.x, 2) + Math.Pow(startTown.y - endTown.y, 2));
                    Transportation transportation = new Transportation();
                    double profit = 0;
                    double cost_per_piece = 0;
                    // Unit cost is freight (weight ÷ capacity × distance × cost per distance) plus
                    // the purchase price, marked up 10%. Example: weight 2, capacity 10, distance
                    // 50 and cost 1 give 10; adding price 20 gives 30; × 1.1 gives 33; against a
                    // selling price of 40 the profit is 7. The transport with the highest positive
                    // profit wins.
                    foreach (Transportation t in vdb.Transportations)
                    {
                        double cost_per_p = product.Weight * (1 / t.Capacity) * distance * t.CostPerDistance + now_market.Price;
                        cost_per_p *= 1.1; // 회사 수익
                        double now_profit = less_market.Price - cost_per_p;
                        if (now_profit > profit)
                        {
                            cost_per_piece = cost_per_p;
                            transportation = t;
                            profit = now_profit;
                        }
                    }
                    // No transport gave a positive profit, so the placeholder Transportation was
                    // never replaced.
                    if (String.IsNullOrEmpty(transportation.Name))
                        goto JUMP;
                    int piece = 0;
                    double remained_gold = 0;

                    // Buys the whole stock if affordable, otherwise as many pieces as gold allows.
                    // remained_gold is set only in the affordable branch, so extra products are
                    // added only then. Example: gold 100, unit cost 33, amount 2: 66 ≤ 100, so 2
                    // pieces are bought and 34 gold remains.
                    if ((cost_per_piece * now_market.Amount) > company.Gold)
                    {
                        piece = Convert.ToInt32(Math.Floor(company.Gold / cost_per_piece));
                    }
                    else
                    {
                        piece = Convert.ToInt32(now_market.Amount);
                        remained_gold = company.Gold - (piece * cost_per_piece);
                    }

                    action.Trading.StartTown = startTown.Name;
                    action.Trading.EndTown = endTown.Name;
                    action.Trading.distance = distance;
                    action.Trading.Company = company.Name;
                    action.Trading.transportation = transportation.Name;
                    TradingProduct tp = new TradingProduct();
                    tp.Product = product.Name;
                    tp.Amount = piece;
                    action.TradingProducts.Add(tp);

                    // Up to ten rounds spend leftover gold on other oversupplied products from the
                    // start town, shipped by the same transport to the same end town.
                    for (int time = 0; time < 10 && remained_gold > 0; time++)
                    {
                        // Five random picks look for a start-town market with negative demand; if
                        // none hits, the previous now_market is reused.
                        for (int i = 0; i < 5; i++)
                        {
                            int index = AIModule.Next(0, vdb.Markets.Count);
                            if (startTown.Name.Equals(
                                vdb.Markets[index].TownName) && parent.demand[index] < 0)
                            {
                                now_market = vdb.Markets[index];
                                break;
                            }
                        }

                        foreach (Product p in vdb.Products)
                            if (p.Name.Equals(now_market.Product))
                            {
                                product = p;
                                break;
                            }
                        less_market = null;
                        foreach (Market m in vdb.Markets)
                            if (m.TownName.Equals(endTown.Name) && m.Product.Equals(product.Name))
                            {
                                less_market = m;
                                break;
                            }
                        // The end town has no market for this product, so the round is skipped.
                        if (less_market == null) continue;

                        profit = 0;
                        cost_per_piece = 0;
                        double now_profit_again = 0;
                        double cost_p = product.Weight * (1 / transportation.Capacity) * distance * transportation.CostPerDistance + now_market.Price;
                        cost_p *= 1.1; // 회사 수익
                        now_profit_again = less_market.Price - cost_p;
                        // Unprofitable products are skipped; the transport is fixed here, so
                        // nothing is compared across transports.
                        if (now_profit_again > profit)
                        {
                            cost_per_piece = cost_p;
                            profit = now_profit_again;
                        }
                        else continue;
                        piece = 0;

                        if ((cost_per_piece * now_market.Amount) > remained_gold)
                        {
                            piece = Convert.ToInt32(Math.Floor(remained_gold / cost_per_piece));
                            remained_gold -= piece * cost_per_piece;
                        }
                        else
                        {
                            piece = Convert.ToInt32(now_market.Amount);
                            remained_gold -= piece * cost_per_piece;
                        }

                        TradingProduct tp1 = new TradingProduct();
                        tp1.Product = product.Name;
                        tp1.Amount = piece;

                        // A product is dropped when an existing entry has the same Number and
                        // Product, or when the affordable amount is below one.
                        bool addProduct = true;
                        foreach (TradingProduct tp2 in action.TradingProducts)
                            if ((tp2.Number == tp1.Number && tp2.Product.Equals(tp1.Product))
                                || tp1.Amount < 1)
                                addProduct = false;
                        if (addProduct)
                            action.TradingProducts.Add(tp1);
                    }
                    // Reached only on success; failed attempts jump past it, so the action is
                    // queued at most once.
                    parent.AddAction(action);
                    return true;
                JUMP:
                    Count--;
                }
            }
            return true;
        }
    }
}
