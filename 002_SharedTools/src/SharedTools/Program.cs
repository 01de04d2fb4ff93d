/*
 * Provides an empty Main entry point, so running it does nothing.
 */
namespace SharedTools
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
