/*
 * Runs one simulation tick's steps over the shared game data: town consumption, workshop use and
 * production, movement and delivery of tradings, and population and price changes. Each method
 * starts one thread per town, workshop, trading or market, then joins them all, so every step has
 * finished its changes before the method returns. The threads change objects held in the current
 * data directly, under the one static lock. Markets that should be created are collected in the
 * insert data. Finished tradings and delivered trading products are collected in the delete data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DataClass;

namespace ComercioModule
{
	/// <summary>
	/// 'WorkingProcess' contains all of required behavior of the game.
	/// Each method process the only one task of the game.
	/// </summary>
	internal class WorkingProcess
	{
		/// <summary>
		/// 'VDB' is current data.
		/// </summary>
		VirtualDB VDB; 
		/// <summary>
		/// 'InsertVDB' is a data to be added.
		/// </summary>
		VirtualDB InsertVDB;
		/// <summary>
		/// 'DeleteVDB' is a data to be deleted.
		/// </summary>
		VirtualDB DeleteVDB; 

		/// <summary>
		/// Constructor of 'WorkingProcess'.
		/// Insert to members of 'WorkingProcess'.
		/// </summary>
		/// <param name="CurVDB"> Current data. </param>
		/// <param name="InsertVDB"> Data to be added. </param>
		/// <param name="DeleteVDB"> Data to be deleted. </param>
		internal WorkingProcess(VirtualDB CurVDB, VirtualDB InsertVDB, VirtualDB DeleteVDB)
		{
			VDB = CurVDB;
			this.InsertVDB = InsertVDB;
			this.DeleteVDB = DeleteVDB;
		}
		/// <summary>
		/// Calculate amount of products used by towns.
		/// </summary>
		internal void TownsUse()
		{
			// One thread per town. Since C# 5, each foreach iteration gets a fresh variable, so
			// every lambda works on its own town.
			List<Thread> threadlist = new List<Thread>();
			foreach (Town thistown in VDB.Towns)
			{
				Thread t = new Thread(() =>
					{
						foreach (Market m in VDB.Markets)
						{
							if (m.TownName.Equals(thistown.Name))
							{
								foreach (Product p in VDB.Products)
								{
									if (p.Name.Equals(m.Product))
									{
										lock (LockObject)
										{
											// Each tier uses population times per-head use. For
											// example, HPop 10 with HPopUse 0.5 removes 5 units.
											// The three tiers are summed against this town's
											// market for the product, and the break stops after
											// the first matching product.
											m.Amount -= thistown.HPop * p.HPopUse;
											m.Amount -= thistown.MPop * p.MPopUse;
											m.Amount -= thistown.LPop * p.LPopUse;
										}
										break;
									}
								}
							}
						}
					});
				threadlist.Add(t);
				t.Start();
			}

			// Joining every thread makes the method block until all towns have finished consuming.
			foreach(Thread td in threadlist)
			{
				td.Join();
			}
		}
		/// <summary>
		/// Calculate amount of products used and produced by workshops.
		/// </summary>
		internal void WorkshopsUseAndProduction()
		{
			List<Thread> threadlist = new List<Thread>();
			foreach (Workshop thisworkshop in VDB.Workshops)
			{
				Thread t = new Thread(() =>
			 {
				 Company thiscompany = new Company();
				 Market productMarket = new Market();
				 Town thistown = new Town();
				 List<Market> materialMarkets = new List<Market>();
				 List<Recipe> recipes = new List<Recipe>();
				 // The flag stays false when no company, town or recipe matches, and production is
				 // then skipped.
				 bool hasMaterials = false;
				 foreach (Company c in VDB.Companys)
				 {
					 if (thisworkshop.Company.Equals(c.Name))
					 {
						 thiscompany = c;
						 foreach (Town t1 in VDB.Towns)
						 {
							 if (thisworkshop.TownName.Equals(t1.Name))
							 {
								 thistown = t1;
								 foreach (Recipe r in VDB.Recipes)
								 {
									 if (thisworkshop.Product.Equals(r.ProductionName))
									 {
										 recipes.Add(r);
										 // A material in the default town production list needs no
										 // real market. A new local Market is used, so its amount
										 // change never reaches the current data.
										 if (VirtualDB.DefaultTownProduction.Contains(r.MaterialName))
										 {
											 Market m1 = new Market();
											 m1.Product = r.MaterialName;
											 m1.TownName = t1.Name;
											 materialMarkets.Add(m1);
											 hasMaterials = true;
										 }
										 else
										 {
											 // The flag is reset for each non-default recipe, so
											 // it ends true only if a market was found for every
											 // recipe processed.
											 hasMaterials = false;
											 foreach (Market m1 in VDB.Markets)
											 {
												 if (t1.Name.Equals(m1.TownName))
												 {
													 if (r.MaterialName.Equals(m1.Product))
													 {
														 hasMaterials = true;
														 materialMarkets.Add(m1);
													 }
												 }
											 }
										 }
										 // One missing material stops the recipe scan, and the
										 // workshop then neither uses materials nor produces.
										 if (!hasMaterials) break;
									 }
								 }
								 break;
							 }
						 }
						 break;
					 }
				 }
				 if (hasMaterials)
				 {
					 double Hourdivider = 0;
					 for (int index = 0; index < recipes.Count; index++)
					 {
						 lock (LockObject)
						 {
							 Hourdivider += recipes[index].ManHour;
							 // Material used per recipe equals workers times consumption divided
							 // by man-hours. For example, 10 workers, consumption 2 and man-hour 4
							 // give 5 units. At price 3 and cost 1, the company pays 5*3+1 = 16
							 // gold.
							 double usedAmount = thisworkshop.Workers * recipes[index].Comsumtion / recipes[index].ManHour;
							 materialMarkets[index].Amount -= usedAmount;
							 thiscompany.Gold -= usedAmount * materialMarkets[index].Price + recipes[index].Cost;
						 }
					 }

					 lock (LockObject)
					 {
						 foreach (Market m1 in VDB.Markets)
						 {
							 if (thisworkshop.Product.Equals(m1.Product) && thisworkshop.TownName.Equals(m1.TownName))
							 {
								 productMarket = m1;
								 break;
							 }
						 }

						 // Output equals workers divided by the total man-hours, with 0 raised to
						 // 1 to avoid dividing by zero. For example, 10 workers and man-hours 4
						 // and 1 make 10/5 = 2 units.
						 if (Hourdivider == 0) Hourdivider++;
						 Hourdivider = thisworkshop.Workers / Hourdivider;
						 bool newMarket = true;
						 // If no market in the town sold the product, productMarket is still the
						 // new Market made at the start and is treated as new.
						 if (!String.IsNullOrEmpty(productMarket.Product))
						 {
							 newMarket = false;
						 }
						 productMarket.Product = thisworkshop.Product;
						 productMarket.TownName = thisworkshop.TownName;
						 thiscompany.Gold += Hourdivider * productMarket.Price;
						 productMarket.Amount += Hourdivider;
						 // A pending insert for the same town and product gets this market's
						 // amount and price instead of a duplicate entry.
						 if (newMarket)
						 {
							 foreach (Market m1 in InsertVDB.Markets)
							 {
								 if (m1.TownName.Equals(productMarket.TownName) && m1.Product.Equals(productMarket.Product))
								 {
									 m1.Amount = productMarket.Amount;
									 m1.Price = productMarket.Price;
									 newMarket = false;
									 break;
								 }
							 }
							 if (newMarket) InsertVDB.Markets.Add(productMarket);
						 }
					 }

				 }
			 });
				threadlist.Add(t);
				t.Start();
			}

			foreach (Thread td in threadlist)
			{
				td.Join();
			}
		}
		/// <summary>
		/// Moving trading product by transportations.
		/// </summary>
		internal void TradingMove()
		{
			List<Thread> threadlist = new List<Thread>();
			foreach (Trading thistrading in VDB.Tradings)
			{
				Thread t = new Thread(() =>
			 {
				 foreach (Transportation tf in VDB.Transportations)
				 {
					 if (thistrading.transportation.Equals(tf.Name))
					 {
						 // Each call advances the trading by the speed of its first matching
						 // transportation.
						 thistrading.distance += tf.Speed;
						 break;
					 }
				 }
				 Town startTown = null;
				 Town endTown = null;
				 double distance = 0;
				 foreach (Town t1 in VDB.Towns)
				 {
					 if (thistrading.StartTown.Equals(t1.Name))
					 {
						 startTown = t1;
					 }
					 else if (thistrading.EndTown.Equals(t1.Name))
					 {
						 endTown = t1;
					 }
					 if (startTown != null && endTown != null) break;
				 }
				 if (startTown != null && endTown != null)
				 {
					 // Straight-line distance between the towns. For example, (0,0) to (3,4) gives
					 // 5, and the trading arrives once its travelled distance reaches 5.
					 distance = Math.Sqrt(Math.Pow(startTown.x - endTown.x, 2) + Math.Pow(startTown.y - endTown.y, 2));
					 if (thistrading.distance >= distance)
					 {
						 lock (LockObject)
							 DeleteVDB.Tradings.Add(thistrading);
						 // Trading products belong to a trading through a shared Number, and every
						 // matching product is delivered to the end town.
						 foreach (TradingProduct tp in VDB.TradingProducts)
						 {
							 if (thistrading.Number == tp.Number)
							 {
								 foreach (Company company in VDB.Companys)
								 {
									 if (company.Name.Equals(thistrading.Company))
									 {
										 bool newMarket = true;
										 foreach (Market m1 in VDB.Markets)
										 {
											 if (endTown.Name.Equals(m1.TownName))
											 {
												 newMarket = true;
												 if (tp.Product.Equals(m1.Product))
												 {
													 newMarket = false;
													 lock (LockObject)
													 {
														 DeleteVDB.TradingProducts.Add(tp);
														 m1.Amount += tp.Amount;
														 company.Gold += tp.Amount * m1.Price;
													 }
													 break;
												 }
											 }
										 }
										 // No market for the product exists in the end town, so
										 // one is created and its price comes from the town's
										 // demand.
										 if (newMarket)
										 {
											 lock (LockObject)
											 {
												 DeleteVDB.TradingProducts.Add(tp);
												 Market m1 = new Market();
												 m1.Product = tp.Product;
												 m1.TownName = endTown.Name;
												 m1.Amount = tp.Amount;
												 foreach (Product p in VDB.Products)
												 {
													 if (p.Name.Equals(tp.Product))
													 {
														 // Demand is the per-tier population times per-tier
														 // use. Convert.ToInt32 rounds it to the nearest
														 // whole number, and exact halves go to the even
														 // number.
														 m1.Price = Convert.ToInt32(endTown.HPop * p.HPopUse + endTown.MPop * p.MPopUse + endTown.LPop * p.LPopUse);
														 break;
													 }
												 }
												 company.Gold += m1.Price * tp.Amount;
												 // As in workshop production, a pending insert for
												 // the same town and product is updated rather than
												 // added twice.
												 foreach (Market m2 in InsertVDB.Markets)
												 {
													 if (m2.TownName.Equals(m1.TownName) && m2.Product.Equals(m1.Product))
													 {
														 m2.Amount = m1.Amount;
														 m2.Price = m1.Price;
														 newMarket = false;
														 break;
													 }
												 }
												 if (newMarket) InsertVDB.Markets.Add(m1);
											 }
										 }
										 break;
									 }
								 }
							 }
						 }
					 }
				 }
			 });
				threadlist.Add(t);
				t.Start();
			}
			foreach (Thread td in threadlist)
			{
				td.Join();
			}
		}
		/// <summary>
		/// Change population and market values.
		/// </summary>
		internal void PopAndMarketChange()
		{
			List<Thread> threadlist = new List<Thread>();
			foreach (Market thismarket in VDB.Markets)
			{
				Thread t = new Thread(() =>
			 {
				 foreach (Town t1 in VDB.Towns) // set population
				 {
					 if (thismarket.TownName.Equals(t1.Name))
					 {
						 foreach (Product p in VDB.Products)
						 {
							 if (p.Name.Equals(thismarket.Product))
							 {
								 lock (LockObject)
								 {
									 double x = 0;
									 // This demand is computed before the population changes
									 // below, so the population change uses the old figures.
									 x += t1.HPop * p.HPopUse;
									 x += t1.MPop * p.MPopUse;
									 x += t1.LPop * p.LPopUse;

									 t1.HPop += p.HPopChangePerProduct * x * 10;
									 t1.MPop += p.MPopChangePerProduct * x * 10;
									 t1.LPop += p.LPopChangePerProduct * x * 10;
									 // Demand per unit in stock, or demand times the shortage when
									 // the amount is negative. An amount of zero makes x zero.
									 if (thismarket.Amount > 0)
										 x = x / thismarket.Amount;
									 else x = x * (thismarket.Amount * -1);
									 // A price of zero is raised to 1, so the price can rise again
									 // from demand.
									 if (thismarket.Price == 0) thismarket.Price++;
									 x = thismarket.Price * x;
									 foreach (Workshop w in VDB.Workshops)
									 {
										 if (w.TownName.Equals(thismarket.TownName))
										 {
											 foreach (Recipe r in VDB.Recipes)
											 {
												 // Each workshop in the town whose recipe uses this
												 // product as a material adds its worker count to the
												 // price pressure.
												 if (r.MaterialName.Equals(p.Name) && r.ProductionName.Equals(w.Product))
													 x += w.Workers;
											 }
										 }
									 }
									 // The new price averages the pressure with the old price. For
									 // example, demand 20, amount 10 and price 3 give 2, then 6,
									 // plus 4 workers makes 10, and (10+3)/2 = 6.5.
									 thismarket.Price = (x + thismarket.Price) / 2;
									 if (thismarket.Price < 0.01)
										 thismarket.Price = 0;
								 }
								 break;
							 }
						 }
					 }

				 }
			 });
				threadlist.Add(t);
				t.Start();
			}
			foreach (Thread td in threadlist)
			{
				td.Join();
			}
		}
		/// <summary>
		/// The lock is static, so it is shared by every WorkingProcess instance and every thread
		/// they start.
		/// </summary>
		private static object LockObject = new object(); // for 'lock'.

	}
}
