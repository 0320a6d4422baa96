/*
 * Starts the game: creates Game1, runs its loop until exit, then disposes it.
 */
namespace velvotra
{
	/// <summary>
	/// The main class.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (Game1 game = new Game1())
			{
				game.Run();
			}
            
		}
	}
}
