/*
 * Marks a component that a DALVEROOptimizedScrollRect reuses as one of its items.
 */
namespace Core
{
	public interface IFRGOptimizedScrollRectItem
	{
	}
}
