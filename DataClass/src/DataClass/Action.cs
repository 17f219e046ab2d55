/*
 * Action records for creating, changing or removing a workshop and for creating a trading with its
 * product lines, plus a list that collects them in order.
 */
using System.Collections.Generic;

namespace DataClass
{
	public class CreatingWorkshopAction : IAction
	{
		public Workshop Workshop = new Workshop();
	}
	public class ChangingWorkshopAction : IAction
	{
		public Workshop Workshop = new Workshop();
	}
	public class DestroyingWorkshopAction : IAction
	{
		public Workshop Workshop = new Workshop();
	}
	public class CreatingTradingAction : IAction
	{
		public Trading Trading = new Trading();
		public List<TradingProduct> TradingProducts = new List<TradingProduct>();
	}

	public class ActionList
	{
		/// <summary>
		/// Appends the other list's actions after the existing ones and leaves that list unchanged,
		/// so both then hold the same action objects. A null argument throws.
		/// </summary>
		public void Add(ActionList list)
		{
			Actions.AddRange(list.Actions);
		}

		public List<IAction> Actions = new List<IAction>();
	}
}
