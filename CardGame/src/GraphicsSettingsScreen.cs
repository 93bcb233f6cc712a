using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
	/// <summary>
	/// Purpose of code: This screen will show the available resolutions for the desired platform.
	/// </summary>
	public class GraphicsSettingsScreen : MenuScreen
	{
		private ReturnToOptionsButton returnToOptionsButton;

		/// <summary>
		/// This constructor creates the Graphics Settings Menu Screen, which displays a title, the current options, and
		/// lets the user change the current resolution, window mode, and back to the options screen.
		/// </summary>
		public GraphicsSettingsScreen()
			: base("Graphics")
		{
			// The return button takes the first row, since it is the first button on this screen.
			returnToOptionsButton = new ReturnToOptionsButton(GetButtonPos());
			AddButton(returnToOptionsButton);
		}
	}
}
