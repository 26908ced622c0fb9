/*
 * Keeps one shared static list of small idle progress-bar controls and calls Begin on the rotation
 * storyboard of every visible one each time a control is added, so their animations start
 * together.
 */
using Brirotro.TelneVia.Custom.CircularProgressBar;
using System.Collections.Generic;

namespace Brirotro.TelneVia.Controllers.TransferManager
{
	//Description: Controller class for StaticClass SyncAnimation
	internal class ControllerSyncAnimation
	{
		private static List<CircularProgressBarSmallIdle> _listOfBusyClocks = new List<CircularProgressBarSmallIdle>();

		public static void AddNewAnimationSync(CircularProgressBarSmallIdle circProgBarSmallIdle)
		{
			_listOfBusyClocks.Add(circProgBarSmallIdle);
			// Adding one control restarts the storyboards of all visible controls in the list, not
			// only the new one.
			RunAnimations();
		}

		public static void RemoveNewAnimationSync(CircularProgressBarSmallIdle circProgBarSmallIdle)
		{
			_listOfBusyClocks.Remove(circProgBarSmallIdle);
		}

		public static void RunAnimations()
		{
			foreach (CircularProgressBarSmallIdle item in _listOfBusyClocks)
			{
				if (item.IsVisible)
					item.StoryBoardRotation.Begin();
			}
		}
	}
}
