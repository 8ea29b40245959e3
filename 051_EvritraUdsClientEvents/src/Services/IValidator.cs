/*
 * A contract that checks a token string and answers only true or false.
 */
namespace Evritra.Uds.ClientEvents.Services
{
    public interface IValidator
    {
        bool ValidateToken(string token);
    }
}
