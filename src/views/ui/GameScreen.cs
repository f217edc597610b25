/*
 * Abstract base for screens: holds the shared app data and controller and declares the initialize,
 * open, close and per-frame hooks.
 */
using datas;

namespace views.ui
{
	public abstract class GameScreen
	{
		public AppData appData;
		public AppController appController;
		
		public abstract void Initialize(AppController appController, AppData appData);
		public abstract void Open();
		public abstract void Close();
		
		public abstract void AdvanceTime(float dt);
	}
}
