/*
 * Declares a contract of two parameterless void methods that implementers must supply.
 */
namespace Applicacion.Controls
{
    public interface ILoginManager
    {
        void ShowMainPage();
        void Logout();
    }
}
