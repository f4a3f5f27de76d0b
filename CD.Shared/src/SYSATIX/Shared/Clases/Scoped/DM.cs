/*
 * Declares DM, an empty class with only a parameterless constructor.
 */
namespace SYSATIX.Shared.Clases.Scoped
{
	public class DM
	{
		public DM() { }
    }
}
