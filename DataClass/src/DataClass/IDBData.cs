/*
 * Declares an empty interface with no members, usable only as a marker type.
 */
namespace DataClass
{
	public interface IDBData
	{
	}
}
