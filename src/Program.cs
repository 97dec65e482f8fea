/*
 * Creates the game, runs it, and disposes it when it ends.
 */
namespace fess
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new FessGame())
                game.Run();
        }
    }
}
