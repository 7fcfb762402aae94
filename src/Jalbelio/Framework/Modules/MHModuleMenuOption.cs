/*
 * Declares an empty class with no fields or methods.
 */
namespace Jalbelio.Framework.Modules
{
	public class MHModuleMenuOption
	{

	}
}
