/*
 * Contract for objects that carry a readable and writable string ID.
 */
namespace GarroTix
{
	public interface IIDObject
	{
		string ID { get; set; }
	}
}
