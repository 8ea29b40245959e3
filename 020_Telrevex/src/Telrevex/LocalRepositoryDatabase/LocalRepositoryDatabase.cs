/*
 * Progress callback carrying a total count and the current position.
 */
namespace Telrevex.LocalRepositoryDatabase
{
    public delegate void DatabaseEvent(int total, int current);
}
