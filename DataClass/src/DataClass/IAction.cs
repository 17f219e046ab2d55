/*
 * Declares an empty marker interface; Game.Order takes workshop and trading orders as this type.
 */
namespace DataClass
{
	public interface IAction
	{
	}
}
