/*
 * Maps a username to its database path and keeps the current username.
 */
namespace EllaDex.Services
{
    public interface IUserDatabaseService
    {
        string GetUserDbPath(string username);
        void SetCurrentUsername(string username);
        string GetCurrentUsername();
    }
}
