/*
 * SetDirty has an empty body, so calling it changes nothing.
 */
namespace HutongGames.PlayMaker
{
	public class UpdateHelper
	{
		public static void SetDirty(Fsm fsm)
		{
		}
	}
}
