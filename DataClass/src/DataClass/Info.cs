/*
 * Holds the game's data in two layers. The first is serializable records (towns, products,
 * workshops, markets, companies, tradings, transports, players and recipes), which VirtualDB
 * gathers into lists. The second is a set of IInfo holders that group lists, a selected index and
 * running totals. Records point to each other through string fields, not object references. The
 * copy constructors take over the source's list references, so the two objects then share, and
 * clear, the same lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataClass
{
    public interface IInfo
    {
		/// <summary>
		/// Resets the holder to its empty state. Every implementer here empties its lists in place
		/// rather than replacing them.
		/// </summary>
		void Clear();
    }

	public class MainInfo : IInfo
	{
		// 플레이어
		public List<Town> Towns = new List<Town>();
		public double PlayerGold = 0;
		public double PlayerTotalIncome = 0;
		public double PlayerTotalWorkshopValue = 0;
		public double PlayerTotalTradingValue = 0;
		public int PlayerTotalWorkshopCount = 0;
		public int PlayerTotalTradingCount = 0;

		public MainInfo() {  }

		/// <summary>
		/// Copies only the player figures, Towns and SelectedTown. Towns and SelectedTown are
		/// shared references. Market, ShowingWorkshops and the town totals start fresh. Calling
		/// Clear on either object then empties the shared Towns list for both.
		/// </summary>
		public MainInfo(MainInfo info)
		{
			Towns = info.Towns;
			PlayerGold = info.PlayerGold;
			PlayerTotalIncome = info.PlayerTotalIncome;
			PlayerTotalWorkshopValue = info.PlayerTotalWorkshopValue;
			PlayerTotalTradingValue = info.PlayerTotalTradingValue;
			PlayerTotalWorkshopCount = info.PlayerTotalWorkshopCount;
			PlayerTotalTradingCount = info.PlayerTotalTradingCount;
			SelectedTown = info.SelectedTown;
		}

		// 마을
		public Town SelectedTown = new Town();
		public double TotalTownValue = 0;

		public MarketInfo Market = new MarketInfo();

		public double TownProductValue = 0;

		public List<Workshop> ShowingWorkshops = new List<Workshop>();

		public double TownWorkshopValue = 0;

		public void Clear()
		{
			Towns.Clear();
			PlayerGold = 0;
			PlayerTotalIncome = 0;
			PlayerTotalWorkshopValue = 0;
			PlayerTotalTradingValue = 0;
			PlayerTotalWorkshopCount = 0;
			PlayerTotalTradingCount = 0;

			// SelectedTown becomes null here rather than a new Town. After Clear, any code that
			// reads it must check for null first.
			SelectedTown = null;
			TotalTownValue = 0;

			// Market is emptied in place, so any reference to this MarketInfo stays valid.
			Market.Clear();

			TownProductValue = 0;

			ShowingWorkshops.Clear();

			TownWorkshopValue = 0;
		}
	}

	public class MarketInfo : IInfo
	{
		public void Clear()
		{
			Products.Clear();
			Demands.Clear();
		}

		/// <summary>
		/// Products and Demands are separate lists that Clear empties together. Nothing in this
		/// class ties their lengths to each other.
		/// </summary>
		public List<Market> Products = new List<Market>();
		public List<double> Demands = new List<double>();
	}

	public class ProductInfo : IInfo
	{
		public List<Product> Products = new List<Product>();
		/// <summary>
		/// -1 is both the initial value and the value Clear restores, and it lies outside every
		/// valid list index.
		/// </summary>
		public int SelectedIndex = -1;

		public List<Product> Material = new List<Product>();
		public List<Product> Production = new List<Product>();
		public List<Market> MarketProduction = new List<Market>();
		public List<Workshop> ShowingWorkshop = new List<Workshop>();

		public ProductInfo() { }

		/// <summary>
		/// Carries over only the shared Products list and SelectedIndex. The material, production,
		/// market and workshop lists start empty.
		/// </summary>
		public ProductInfo(ProductInfo info)
		{
			Products = info.Products;
			SelectedIndex = info.SelectedIndex;
		}

		public void Clear()
		{
			Products.Clear();
			SelectedIndex = -1;

			Material.Clear();
			Production.Clear();
			MarketProduction.Clear();

			ShowingWorkshop.Clear();
		}
	}

	public class CompanyInfo : IInfo
	{
		public List<Company> Companys = new List<Company>();
		public int SelectedIndex = -1;
		public double Income = 0;

		public List<Workshop> Workshops = new List<Workshop>();
		public double TotalWorkshopValue = 0;

		public List<Trading> Tradings = new List<Trading>();
		public double TotalTradingValue = 0;

		public CompanyInfo() { }

		/// <summary>
		/// Carries over only the shared Companys list and SelectedIndex. Income, the workshop and
		/// trading lists and their totals start at their defaults.
		/// </summary>
		public CompanyInfo(CompanyInfo info)
		{
			Companys = info.Companys;
			SelectedIndex = info.SelectedIndex;
		}

		public void Clear()
		{
			Companys.Clear();
			SelectedIndex = -1;
			Income = 0;
			
			Workshops.Clear();
			TotalWorkshopValue = 0;

			Tradings.Clear();
			TotalTradingValue = 0;
		}
	}

	public class TradingInfo : IInfo
	{
		public List<Trading> Tradings = new List<Trading>();
		public int SelectedIndex = -1;

		public double TranspotationPeriod = 0;
		public double TimeRemaining = 0;
		public double ExpectedIncome = 0;

		public TradingInfo() { }

		/// <summary>
		/// Carries over only the shared Tradings list and SelectedIndex. The period, remaining time
		/// and expected income start at 0.
		/// </summary>
		public TradingInfo(TradingInfo info)
		{
			Tradings = info.Tradings;
			SelectedIndex = info.SelectedIndex;
		}

		public void Clear()
		{
			Tradings.Clear();
			SelectedIndex = -1;

			TranspotationPeriod = 0;
			TimeRemaining = 0;
			ExpectedIncome = 0;
		}
	}

	public class WorkshopInfo : IInfo
	{
		public List<Workshop> Workshops = new List<Workshop>();
		public int SelectedIndex = -1;

		/// <summary>
		/// These figures are stored values only. Nothing here derives TotalCost or NetIncome from
		/// the others, so whoever sets them must keep them consistent.
		/// </summary>
		public double Wage = 0;
		public double MaterialCost = 0;
		public double TotalCost = 0;
		public double ProductionAmount = 0;
		public double Sales = 0;
		public double NetIncome = 0;

		public WorkshopInfo() { }

		public WorkshopInfo(WorkshopInfo info)
		{
			Workshops = info.Workshops;
			SelectedIndex = info.SelectedIndex;
		}

		public void Clear()
		{
			Workshops.Clear();
			SelectedIndex = -1;

			Wage = 0;
			MaterialCost = 0;
			TotalCost = 0;
			ProductionAmount = 0;
			Sales = 0;
			NetIncome = 0;
		}
	}

	// 데이터 오브젝트
	[DataContract]
	public class VirtualDB
	{
		/// <summary>
		/// Fills the static default list only when it is empty. Every VirtualDB shares that one
		/// list, and without the Count check each new instance would append the five names again.
		/// </summary>
		public VirtualDB()
		{
			if (DefaultTownProduction.Count == 0)
			{
				DefaultTownProduction.Add("마을나무");
				DefaultTownProduction.Add("마을광석");
				DefaultTownProduction.Add("마을곡식");
				DefaultTownProduction.Add("마을어류");
				DefaultTownProduction.Add("마을가축");
			}
		}

		/// <summary>
		/// Static, so a single list serves all instances and lasts beyond any one of them.
		/// </summary>
		[DataMember]	public static List<string> DefaultTownProduction = new List<string>();

		/// <summary>
		/// No DataMember gives an explicit Name, so each serialized name is the field name.
		/// Renaming any field in these records stops data saved under the old name from being read
		/// into it.
		/// </summary>
		[DataMember]	public List<Town> Towns = new List<Town>();
		[DataMember]	public List<Product> Products = new List<Product>();
		[DataMember]	public List<Workshop> Workshops = new List<Workshop>();
		[DataMember]	public List<Market> Markets = new List<Market>();
		[DataMember]	public List<Company> Companys = new List<Company>();
		[DataMember]	public List<Trading> Tradings = new List<Trading>();
		[DataMember]	public List<TradingProduct> TradingProducts = new List<TradingProduct>();
		[DataMember]	public List<Transportation> Transportations = new List<Transportation>();
		[DataMember]	public List<PlayerInfo> PlayerInfos = new List<PlayerInfo>();
		[DataMember]	public List<Recipe> Recipes = new List<Recipe>();
	}

	[DataContract]
	public class Town : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public double Tree = 0;
		[DataMember]	public double Ore = 0;
		[DataMember]	public double Food = 0;
		[DataMember]	public double Fish = 0;
		[DataMember]	public double Livestock = 0;

		[DataMember]	public double HPop = 0;
		[DataMember]	public double MPop = 0;
		[DataMember]	public double LPop = 0;

		[DataMember]	public int x = 0;
		[DataMember]	public int y = 0;

		[DataMember]	public string Image = "";

		[DataMember]	public double HPopChange = 0;
		[DataMember]	public double MPopChange = 0;
		[DataMember]	public double LPopChange = 0;

	}

	[DataContract]
	public class Product : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public double HPopChangePerProduct = 0;
		[DataMember]	public double MPopChangePerProduct = 0;
		[DataMember]	public double LPopChangePerProduct = 0;
		[DataMember]	public double HPopUse = 0;
		[DataMember]	public double MPopUse = 0;
		[DataMember]	public double LPopUse = 0;
		[DataMember]	public double Weight = 0;
		[DataMember]	public string Image = "";
	}

	/// <summary>
	/// Town, company and product are held as name strings. Renaming a Town, Company or Product
	/// record therefore leaves these fields holding the old name.
	/// </summary>
	[DataContract]
	public class Workshop : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public string TownName = "";
		[DataMember]	public int Workers = 0;
		[DataMember]	public string Company = "";
		[DataMember]	public string Product = "";
	}

	[DataContract]
	public class Market : IDBData
	{
		[DataMember]	public string TownName = "";
		[DataMember]	public string Product = "";
		[DataMember]	public double Amount = 0;
		[DataMember]	public double Price = 0;
	}

	[DataContract]
	public class Company : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public string PlayerName = "";
		[DataMember]	public double Gold = 0;
	}

	/// <summary>
	/// Trading and TradingProduct both carry an int Number. CreatingTradingAction pairs one Trading
	/// with its list of TradingProduct entries.
	/// </summary>
	[DataContract]
	public class Trading : IDBData
	{
		[DataMember]	public int Number = 0;
		[DataMember]	public string StartTown = "";
		[DataMember]	public string EndTown = "";
		[DataMember]	public string Company = "";
		[DataMember]	public double distance = 0;
		[DataMember]	public string transportation = "";
	}

	[DataContract]
	public class TradingProduct : IDBData
	{
		[DataMember]	public int Number = 0;
		[DataMember]	public string Product = "";
		[DataMember]	public double Amount = 0;
	}

	[DataContract]
	public class Transportation : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public double Speed = 0;
		[DataMember]	public double Capacity = 0;
		[DataMember]	public double CostPerDistance = 0;
	}

	[DataContract]
	public class PlayerInfo : IDBData
	{
		[DataMember]	public string Name = "";
		[DataMember]	public int PlayTime = 0;
		[DataMember]	public int TickUnit = 0;
	}
	/// <summary>
	/// Comsumtion, ManHour and Cost are plain stored values tied to one pair of production and
	/// material names.
	/// </summary>
	[DataContract]
	public class Recipe : IDBData
	{
		[DataMember]	public string ProductionName = "";
		[DataMember]	public string MaterialName = "";
		[DataMember]	public double Comsumtion = 0;
		[DataMember]	public int ManHour = 0;
		[DataMember]	public int Cost = 0;
	}
}
